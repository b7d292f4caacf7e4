/*
 * Builds the service's base addresses and tests whether a given address belongs to each of them.
 * Two settings, read once when the type is first used, choose the server (production or a local
 * development host) and whether component scripts and styles come from the web server or from a
 * local development server. Every address is derived from those two choices, so each predicate
 * always agrees with the builder beside it.
 */
using System;
using Desktop.Properties;

namespace Desktop
{
    enum HostType
    {
        HostProduction,
        HostStaging,
        HostLocal
    }

    enum ResourcesType
    {
        ResourcesEmbedded,
        ResourcesServer
    }

    class Host
    {
        public const String Localhost = "http://docker.example";
        public const String LocalS3Host = "http://public.docker.example";
        public const String LocalElementsHost = "elements.docker.example";
        /// <summary>
        /// Static readonly, so a change to the setting after first use takes effect only on the
        /// next start.
        /// </summary>
        private static readonly HostType ServerType = Settings.Default.UseLocalServer ? HostType.HostLocal : HostType.HostProduction;
        private static readonly ResourcesType EditorType = Settings.Default.UseEmbeddedEditor ? ResourcesType.ResourcesEmbedded : ResourcesType.ResourcesServer;
        public static readonly String EmbeddedWebDir = System.IO.Path.Combine(System.IO.Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory), "Web");

        public static String ReactAppUrl
        {
            get
            {
                if (EditorType == ResourcesType.ResourcesEmbedded)
                {
                    return String.Format("file:///{0}", Localization.GetHtmlPath().Replace("\\", "/"));
                }
                else
                {
                    return String.Format("{0}:10000/native", Localhost);
                }
            }
        }

        /// <summary>
        /// Shared by the three component asset properties: embedded mode serves the named asset
        /// under the web server's element API path, the other mode serves the given path from the
        /// local host on port 10000.
        /// </summary>
        private static String ElementsUrl(String embeddedName, String serverPath)
        {
            if (EditorType == ResourcesType.ResourcesEmbedded)
            {
                return String.Format("{0}/-/element/api/{1}", Host.WebBaseUrl, embeddedName);
            }
            else
            {
                return String.Format("{0}:10000/{1}", Host.Localhost, serverPath);
            }
        }

        public static String ElementsJsUrl
        {
            get
            {
                return ElementsUrl("elements_api.js", "-/static-combined/elements_api.js");
            }
        }

        public static String ElementsCssUrl
        {
            get
            {
                return ElementsUrl("elements_api.css-win",
                    "-/static/less/stylesheet/-?less=elements/elements.less&retina=False&mode=normal");
            }
        }

        public static String ElementsCssRetinaUrl
        {
            get
            {
                return ElementsUrl("elements_api.css-win-2x",
                    "-/static/less/stylesheet/-?less=elements/elements.less&retina=True&mode=normal");
            }
        }

        public static bool IsElementsUrl(string url)
        {
            // Throws UriFormatException for a relative or malformed address, so callers must pass
            // absolute addresses.
            var uri = new Uri(url);

            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                return false;
            }

            // Building a URI from the base host resolves its port, either explicit (10000) or the
            // scheme default, e.g. 443 for https.
            var baseUri = new Uri(String.Format("{0}://{1}/", uri.Scheme, ElementsBaseHost));
            var elementsHost = baseUri.Host;
            var elementsPort = baseUri.Port;

            return (uri.Host.Equals(elementsHost) || uri.Host.EndsWith("." + elementsHost)) && uri.Port == elementsPort;
        }

        public static string ElementsBaseHost
        {
            get
            {
                if (EditorType == ResourcesType.ResourcesEmbedded)
                {
                    return "elements.example";
                }
                else
                {
                    return String.Format("{0}:10000", LocalElementsHost);
                }
            }
        }

        public static bool IsWebUrl(string url)
        {
            return url.StartsWith(WebBaseUrl + "/");
        }

        public static String WebBaseUrl
        {
            get
            {
                switch (ServerType)
                {
                    case HostType.HostProduction:
                        return "https://app.example";
                    case HostType.HostStaging:
                        return "https://staging.app.example";
                    case HostType.HostLocal:
                        return String.Format("{0}:10000", Localhost);
                    default:
                        throw new InvalidOperationException("Invalid host type");
                }
            }
        }

        public static bool IsApiUrl(string url)
        {
            return url.StartsWith(ApiBaseUrl + "/");
        }

        public static String ApiBaseUrl
        {
            get
            {
                switch (ServerType)
                {
                    case HostType.HostProduction:
                        return "https://api.app.example";
                    case HostType.HostStaging:
                        return "https://api-staging.app.example";
                    case HostType.HostLocal:
                        return String.Format("{0}:10000", Localhost);
                    default:
                        throw new InvalidOperationException("Invalid host type");
                }
            }
        }

        public static bool IsCdnUrl(string url)
        {
            return url.StartsWith(CdnBaseUrl + "/");
        }

        /// <summary>
        /// Production and staging share one CDN host; the local setup uses a separate host on port
        /// 10003.
        /// </summary>
        public static String CdnBaseUrl
        {
            get
            {
                switch (ServerType)
                {
                    case HostType.HostProduction:
                    case HostType.HostStaging:
                        return "https://cdn.example";
                    case HostType.HostLocal:
                        return String.Format("{0}:10003", LocalS3Host);
                    default:
                        throw new InvalidOperationException("Invalid host type");
                }
            }
        }

        public static bool IsApiBlobUrl(string url)
        {
            // Only the API's /2/blob/ prefix counts here; the web check below accepts both /blob/
            // and /2/blob/.
            return url.StartsWith(ApiBaseUrl + @"/2/blob/");
        }

        public static bool IsWebBlobUrl(string url)
        {
            return url.StartsWith(WebBaseUrl + @"/blob/")
                 || url.StartsWith(WebBaseUrl + @"/2/blob/");
        }
    }
}
