/*
 * Decides whether a web-app URL asks to be fetched natively, and moves such URLs onto the API
 * host.
 */
using System;
using System.Linq;

namespace Desktop {
    class ProxyUrls {
        // This string is checked for to see if a URL should be proxied in the native UI.
        // It should be the first parameter in the URL always.
        private const string ProxyRequestInNativeParam = "proxy_request_in_native";

        /// <returns>true if the URL should be proxied in the native app. This means only that
        /// the URL specifies it should be proxied, not that it necessarily will be.</returns>
        public static bool ShouldProxy(String url) {
            Uri uri = new Uri(url);
            string host = uri.Scheme + "://" + uri.Host;
            if (uri.Port > -1 && !uri.IsDefaultPort) {
                host = host + ":" + uri.Port;
            }
            return host.Equals(Host.WebBaseUrl) &&
                   uri.Query.Contains(ProxyRequestInNativeParam);
        }

        /// <returns>The proxied url. The returned url should produce equivalent data to the
        /// assets, but the returned data should have CORS HTTP headers set to allow access.</returns>
        public static string GetProxiedUrl(string url) {
            if (!ShouldProxy(url)) {
                Logging.Error("Tried to proxy non-proxiable url: " + url);
                return url;
            }
            Uri uri = new Uri(url);
            Uri hostUri = new Uri(Host.ApiBaseUrl);
            // The absolute path replaces any path in ApiBaseUrl, and the query is dropped. For
            // example, /a/b.js on the web host becomes the API host's scheme and host followed by
            // /a/b.js.
            return new Uri(hostUri, uri.AbsolutePath).ToString();
        }
    }
}
