/*
 * Tests of what ResourceHandlerFactory serves to the browser, with a real Syncer on the bridge
 * stand-in: the element frame built from the request's query with its Content-Security-Policy,
 * element resources kept inside the resources folder, and cached CDN files served from disk.
 */
using System;
using System.IO;
using CefSharp;
using Desktop.WebViewHandlers;
using Xunit;

namespace Desktop.Tests
{
    public class ResourceHandlerFactoryTests : IDisposable
    {
        private readonly Syncer _syncer;
        private readonly ResourceHandlerFactory _factory;

        public ResourceHandlerFactoryTests()
        {
            TestHost.UseLocalServer();
            DeviceVersion.Init("1.0.0.0", 1000000, "10.0", "test machine");
            _syncer = new Syncer(new User("rhf-user", "token", "folder", "ws://docker.example:10000/ws",
                "ws://docker.example:10000/notify", false, false));
            Assert.Equal(ApplicationBridge.InitStatus.OK, _syncer.Initialize());
            _factory = new ResourceHandlerFactory(_syncer);
        }

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(_syncer.GetElementResourcesDirectory()), true);
        }

        private ResourceHandler Get(string url)
        {
            return (ResourceHandler)_factory.GetResourceHandler(null, null, null,
                new Request { Url = url, Method = "GET" });
        }

        private static byte[] Content(ResourceHandler handler)
        {
            var bytes = new MemoryStream();
            handler.Stream.CopyTo(bytes);
            return bytes.ToArray();
        }

        private static string Text(ResourceHandler handler)
        {
            return System.Text.Encoding.UTF8.GetString(Content(handler));
        }

        // The frame's base href is the request's origin, retina=True picks the 2x stylesheet, and
        // the frame's policy admits that origin, the web, API and CDN bases.
        [Fact]
        public void ElementFrameIsBuiltFromTheQuery()
        {
            var retina = Get("http://frame-1.elements.example/x/element/frame?element_config_id=cfg-1&retina=True");
            var html = Text(retina);
            Assert.Contains("<base href=\"http://frame-1.elements.example\">", html);
            Assert.Contains("\"" + Host.ElementsCssRetinaUrl + "\"", html);
            Assert.Contains("\"" + Host.ElementsJsUrl + "\"", html);
            var policy = retina.Headers["Content-Security-Policy"];
            Assert.Contains("http://frame-1.elements.example", policy);
            Assert.Contains(Host.WebBaseUrl, policy);
            Assert.Contains(Host.ApiBaseUrl, policy);
            Assert.Contains(Host.CdnBaseUrl, policy);

            var plain = Text(Get("http://frame-1.elements.example/x/element/frame?element_config_id=cfg-1&retina=true"));
            Assert.Contains("\"" + Host.ElementsCssUrl + "\"", plain);
        }

        // Element resources are served as CSS from the resources folder; a path resolving outside
        // it is refused.
        [Fact]
        public void ElementResourcesAreServedOnlyFromTheResourcesFolder()
        {
            var dir = Path.Combine(_syncer.GetElementResourcesDirectory(), "cfg-1", "v1", "sub");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "a.txt"), "body{}");
            var outside = Path.Combine(Path.GetDirectoryName(_syncer.GetElementResourcesDirectory()), "outside.css");
            File.WriteAllText(outside, "secret");

            var handler = Get("http://elements.example/x/element/resource/cfg-1/v1/sub/a.txt");
            Assert.Equal("text/css", handler.MimeType);
            Assert.Equal("body{}", Text(handler));

            Assert.Throws<Exception>(() => Get("http://elements.example/x/element/resource/cfg-1/v1/" + outside));
        }

        // A CDN file already in the cache is served from disk.
        [Fact]
        public void CachedCdnFileIsServedFromDisk()
        {
            var url = Host.CdnBaseUrl + "/static/" + Guid.NewGuid() + ".png";
            var path = CdnDownloader.GetInstance().GetFilePath(url);
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            try
            {
                Assert.Equal(new byte[] { 1, 2, 3 }, Content(Get(url)));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
