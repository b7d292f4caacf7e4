/*
 * Tests of the address rules the request handlers rest on: Host's predicates and builders,
 * proxying, login-complete and illegal addresses, which links open the download window, and the
 * move of web blob addresses onto the API. Runs against the local-server addresses.
 */
using System;
using Xunit;

namespace Desktop.Tests
{
    public class UrlRulesTests
    {
        private const string Web = "http://docker.example:10000";
        private const string Cdn = "http://public.docker.example:10003";

        public UrlRulesTests()
        {
            TestHost.UseLocalServer();
        }

        // A base address counts only when followed by a slash, so another port on the same prefix is not it.
        [Fact]
        public void WebApiAndCdnPredicatesMatchTheirBaseAndSlash()
        {
            Assert.True(Host.IsWebUrl(Web + "/a"));
            Assert.False(Host.IsWebUrl(Web + "0/a"));
            Assert.True(Host.IsApiUrl(Web + "/2/a"));
            Assert.False(Host.IsApiUrl(Web));
            Assert.True(Host.IsCdnUrl(Cdn + "/f"));
            Assert.False(Host.IsCdnUrl(Web + "/f"));
        }

        // The API blob prefix is /2/blob/ only; the web blob check takes /blob/ and /2/blob/.
        [Fact]
        public void BlobPredicatesTakeTheirOwnPrefixes()
        {
            Assert.True(Host.IsApiBlobUrl(Web + "/2/blob/T1/H2"));
            Assert.False(Host.IsApiBlobUrl(Web + "/blob/T1/H2"));
            Assert.True(Host.IsWebBlobUrl(Web + "/blob/T1/H2"));
            Assert.True(Host.IsWebBlobUrl(Web + "/2/blob/T1/H2"));
            Assert.False(Host.IsWebBlobUrl(Web + "/x/blob/T1/H2"));
        }

        // Elements addresses need http(s), the elements host or a subdomain of it, and the scheme's port.
        [Fact]
        public void ElementsUrlNeedsSchemeHostAndPort()
        {
            Assert.Equal("elements.example", Host.ElementsBaseHost);
            Assert.True(Host.IsElementsUrl("https://elements.example/element/frame"));
            Assert.True(Host.IsElementsUrl("http://u1.elements.example/element/frame"));
            Assert.False(Host.IsElementsUrl("ftp://elements.example/element/frame"));
            Assert.False(Host.IsElementsUrl("http://badelements.example/element/frame"));
            Assert.False(Host.IsElementsUrl("http://elements.example:10000/element/frame"));
        }

        // Embedded component assets are served under the web host's element API path.
        [Fact]
        public void ElementAssetUrlsPointAtTheWebElementApi()
        {
            Assert.Equal(Web + "/-/element/api/elements_api.js", Host.ElementsJsUrl);
            Assert.Equal(Web + "/-/element/api/elements_api.css-win", Host.ElementsCssUrl);
            Assert.Equal(Web + "/-/element/api/elements_api.css-win-2x", Host.ElementsCssRetinaUrl);
        }

        // Proxying is asked for by the web host (with its port) and the parameter in the query.
        [Fact]
        public void ShouldProxyNeedsWebHostAndQueryParameter()
        {
            Assert.True(ProxyUrls.ShouldProxy(Web + "/a/b.js?proxy_request_in_native=1"));
            Assert.False(ProxyUrls.ShouldProxy(Web + "/a/b.js"));
            Assert.False(ProxyUrls.ShouldProxy(Web + "/proxy_request_in_native/b.js"));
            Assert.False(ProxyUrls.ShouldProxy(Cdn + "/a/b.js?proxy_request_in_native=1"));
            Assert.False(ProxyUrls.ShouldProxy("http://docker.example/a/b.js?proxy_request_in_native=1"));
        }

        // A proxied address keeps its path on the API host without the query; others come back unchanged.
        [Fact]
        public void ProxiedUrlMovesPathToApiAndDropsQuery()
        {
            Assert.Equal(Host.ApiBaseUrl + "/a/b.js",
                ProxyUrls.GetProxiedUrl(Web + "/a/b.js?proxy_request_in_native=1&v=2"));
            Assert.Equal(Cdn + "/a/b.js?v=2", ProxyUrls.GetProxiedUrl(Cdn + "/a/b.js?v=2"));
        }

        // Login completion and the disallowed messaging path are found anywhere in the address.
        [Fact]
        public void LoginCompleteAndIllegalUrlsAreFoundBySubstring()
        {
            Assert.True(Urls.IsLoginCompleteUrl(Web + "/account/desktop-login/complete?token=t"));
            Assert.False(Urls.IsLoginCompleteUrl(Web + "/account/desktop-login"));
            Assert.True(Urls.IsIllegalUrl("https://team.slack.com/messages"));
            Assert.False(Urls.IsIllegalUrl(Web + "/messages"));
        }

        // Only web /blob/<thread>/<hash> and single-segment CDN links open the download window, never #noloop.
        [Theory]
        [InlineData(Web + "/blob/T1/H2", true)]
        [InlineData(Web + "/blob/T1/H2#noloop", false)]
        [InlineData(Web + "/blob/T1", false)]
        [InlineData(Web + "/file/T1/H2", false)]
        [InlineData(Cdn + "/f.png", true)]
        [InlineData(Cdn + "/a/f.png", false)]
        [InlineData(Web + "/f.png", false)]
        [InlineData("http://docker.example:10003/blob/T1/H2", false)]
        public void ShouldDownloadUrlFollowsHostAndSegments(string url, bool expected)
        {
            Assert.Equal(expected, DownloadWindow.ShouldDownloadUrl(url));
        }

        // A web blob address becomes the API's /2/blob/ address of its last two segments, carrying s alone.
        [Fact]
        public void WebBlobUrlBecomesApiBlobUrl()
        {
            Assert.Equal(Host.ApiBaseUrl + "/2/blob/T1/H2?s=abc",
                BlobDownloader.WebUrlToApiUrl(Web + "/2/blob/T1/H2?x=1&s=abc"));
            Assert.Equal(Host.ApiBaseUrl + "/2/blob/T1/H2", BlobDownloader.WebUrlToApiUrl(Web + "/blob/T1/H2?x=1"));
            Assert.Equal(Host.ApiBaseUrl + "/2/blob/T1/H2", BlobDownloader.WebUrlToApiUrl(Web + "/blob/T1/H2"));
            Assert.Throws<Exception>(() => BlobDownloader.WebUrlToApiUrl(Cdn + "/blob/T1/H2"));
        }
    }
}
