/*
 * Tests of the blob and CDN file caches against loopback servers standing in for the API host and
 * the CDN.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Desktop.Tests
{
    /// <summary>
    /// All tests share the CdnDownloader singleton and its cache folder. Each test uses file names
    /// from UniqueName, so files cached by one test never answer another.
    /// </summary>
    public class DownloaderTests
    {
        private const int ApiPort = 10000;
        /// <summary>
        /// The CDN's local address uses port 10003, separate from the API listener on 10000.
        /// </summary>
        private const int CdnPort = 10003;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        public DownloaderTests()
        {
            TestHost.UseLocalServer();
            DeviceVersion.Init("1.0", 1, "10.0", "Test Machine");
        }

        private static string UniqueName()
        {
            return "file-" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Blocks until the downloader's callback fires. The "not called" value tells a callback
        /// that answered null apart from one that never ran.
        /// </summary>
        private static string Download(Downloader downloader, string url)
        {
            string path = "not called";
            using (var done = new ManualResetEventSlim())
            {
                downloader.DownloadFileAsync(url, (id, result) => { path = result; done.Set(); });
                Assert.True(done.Wait(Timeout));
            }
            return path;
        }

        // A cached file with content answers at once without a request; an empty one is downloaded
        // again.
        [Fact]
        public void CachedFileAnswersAtOnce()
        {
            var cdn = CdnDownloader.GetInstance();
            var cachedUrl = Host.CdnBaseUrl + "/" + UniqueName();
            var emptyUrl = Host.CdnBaseUrl + "/" + UniqueName();
            // Writing straight to GetFilePath puts the file in the cache as if an earlier download
            // had saved it.
            File.WriteAllText(cdn.GetFilePath(cachedUrl), "cached");
            File.WriteAllText(cdn.GetFilePath(emptyUrl), "");
            using (var server = new LocalServer(CdnPort, request => Encoding.UTF8.GetBytes("fresh")))
            {
                string answered = null;
                // There is no wait here: checking answered right after the call shows that the
                // callback ran before DownloadFileAsync returned.
                cdn.DownloadFileAsync(cachedUrl, (id, path) => answered = path);

                Assert.Equal(cdn.GetFilePath(cachedUrl), answered);
                Assert.Empty(server.Requests);

                // A zero-length cache file counts as missing, so it is fetched and overwritten
                // with fresh. The single request shows the non-empty file was not fetched.
                Assert.Equal(cdn.GetFilePath(emptyUrl), Download(cdn, emptyUrl));
                Assert.Equal("fresh", File.ReadAllText(cdn.GetFilePath(emptyUrl)));
                Assert.Single(server.Requests);
            }
        }

        // Two requests for one file while it downloads make one download, and both get the path.
        [Fact]
        public void ConcurrentRequestsShareOneDownload()
        {
            var cdn = CdnDownloader.GetInstance();
            var url = Host.CdnBaseUrl + "/" + UniqueName();
            // The server holds its answer until both calls have been made, so the second request
            // arrives while the first download is still in flight.
            using (var secondQueued = new ManualResetEventSlim())
            using (var server = new LocalServer(CdnPort, request =>
            {
                secondQueued.Wait(Timeout);
                return Encoding.UTF8.GetBytes("picture");
            }))
            using (var bothAnswered = new CountdownEvent(2))
            {
                // Each callback fills its own slot, so the final check shows both requesters
                // received the path.
                var paths = new string[2];
                cdn.DownloadFileAsync(url, (id, path) => { paths[0] = path; bothAnswered.Signal(); });
                cdn.DownloadFileAsync(url, (id, path) => { paths[1] = path; bothAnswered.Signal(); });
                secondQueued.Set();

                Assert.True(bothAnswered.Wait(Timeout));
                Assert.Equal(new[] { cdn.GetFilePath(url), cdn.GetFilePath(url) }, paths);
                Assert.Equal("picture", File.ReadAllText(paths[0]));
                // One recorded request shows the second call joined the first download instead of
                // starting its own.
                Assert.Single(server.Requests);
            }
        }

        // A failed download (an error answer, or a move that fails because the cache file
        // appeared meanwhile) answers null and leaves neither the cache nor the temp file.
        [Fact]
        public void FailedDownloadLeavesNoFile()
        {
            var cdn = CdnDownloader.GetInstance();
            var missing = UniqueName();
            var clashing = UniqueName();
            // The missing name gets a 404. For the clashing name, the server writes the cache file
            // itself before answering, so moving the downloaded temp file onto the cache path
            // finds it already taken.
            using (new LocalServer(CdnPort, request =>
            {
                if (!request.Url.AbsolutePath.EndsWith(clashing)) return null;
                File.WriteAllText(cdn.GetFilePath(Host.CdnBaseUrl + "/" + clashing), "other");
                return Encoding.UTF8.GetBytes("picture");
            }))
            {
                foreach (var name in new[] { missing, clashing })
                {
                    var url = Host.CdnBaseUrl + "/" + name;
                    // The first case fails on the 404. The second fails on the move, even though
                    // the server answered with bytes.
                    Assert.Null(Download(cdn, url));
                    Assert.False(File.Exists(cdn.GetFilePath(url)));
                    // The temp copy is named after the URL's last segment inside cdnTmp under the
                    // base directory, and must be gone as well.
                    Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cdnTmp", name)));
                }
            }
        }

        // A blob download sends the user's bearer token and the device version.
        [Fact]
        public void BlobDownloadSendsTheUsersHeaders()
        {
            // Only the id and the token are set. BlobDownloader gets the token for its
            // Authorization header through this Syncer.
            var syncer = new Syncer(new User("blob-user", "token2", null, null, null, false, false));
            var blobs = BlobDownloader.GetInstance(syncer);
            // Blob URLs point at the API host, which is why this server listens on ApiPort rather
            // than CdnPort.
            var url = BlobDownloader.GetApiBlobUrl("T1", null, UniqueName());
            using (var server = new LocalServer(ApiPort, request => Encoding.UTF8.GetBytes("blob")))
            {
                Assert.Equal(blobs.GetFilePath(url), Download(blobs, url));

                var request = Assert.Single(server.Requests);
                Assert.Equal("Bearer token2", request.Headers["Authorization"]);
                Assert.Equal(DeviceVersion.Instance().GetDeviceVersion(), request.Headers["X-Jaltetra-Device-Version"]);
            }
        }
    }
}
