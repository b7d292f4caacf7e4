/*
 * Replaces the CefSharp library (namespace CefSharp): a PLAIN STAND-IN, not rebuilt; there is no
 * browser engine behind it. It holds only what the project's files call: the handler interfaces
 * in the shape the project's classes implement, the request, event-argument and enum types they
 * read, the settings, Cef.Initialize/Shutdown, a global cookie manager that keeps its cookies in
 * memory, and ResourceHandler, which keeps a file's or string's content as a stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;

namespace CefSharp
{
    // Browser-side objects handed to the project's handlers; the project uses none of their members.
    public interface IWebBrowser { }
    public interface IBrowser { }
    public interface IFrame { }
    public interface IRequestCallback { }
    public interface IAuthCallback { }
    public interface ISslInfo { }
    public interface IResponse { }
    public interface IMenuModel { }
    public interface IRunContextMenuCallback { }
    public interface IResourceHandler { }
    public class WebPluginInfo { }
    /// <summary>
    /// Cookie has no members here, unlike CefSharp's Cookie, which carries a name, a value, a
    /// domain and a path.
    /// </summary>
    public class Cookie { }

    /// <summary>
    /// These four enums have no named values in this stub, unlike the CefSharp enums of the same
    /// names.
    /// </summary>
    public enum WindowOpenDisposition { }
    public enum CefTerminationStatus { }
    public enum CefMenuCommand { }
    public enum KeyType { }
    /// <summary>
    /// Only two values here; CefSharp's CefReturnValue also has ContinueAsync.
    /// </summary>
    public enum CefReturnValue { Cancel = 0, Continue = 1 }
    public enum CefErrorCode { Aborted = -3 }
    [Flags] public enum CefEventFlags { ControlDown = 1 << 2 }
    public enum LogSeverity { Error }

    public interface IRequest
    {
        string Url { get; set; }
        string Method { get; }
        NameValueCollection Headers { get; set; }
    }

    /// <summary>
    /// The request ChromiumWebBrowser.Load hands to the handlers.
    /// </summary>
    internal class Request : IRequest
    {
        public string Url { get; set; }
        public string Method { get; set; }
        public NameValueCollection Headers { get; set; }
    }

    public interface IWindowInfo
    {
        int Width { get; }
        int Height { get; }
    }

    public interface IContextMenuParams
    {
        int XCoord { get; }
        int YCoord { get; }
        List<string> DictionarySuggestions { get; }
        string MisspelledWord { get; }
        string SelectionText { get; }
        string LinkUrl { get; }
        string UnfilteredLinkUrl { get; }
        bool IsEditable { get; }
    }

    public interface IRequestHandler
    {
        CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);
        bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect);
        bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);
        bool OnBeforePluginLoad(IWebBrowser browser, string url, string policyUrl, WebPluginInfo info);
        bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback);
        void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath);
        void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status);
        bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture);
        bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback);
        void OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, ref string newUrl);
        bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url);
        void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser);
        bool OnResourceResponse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response);
    }

    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IWindowInfo windowInfo, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
        void OnAfterCreated(IWebBrowser browserControl, IBrowser browser);
        bool DoClose(IWebBrowser browserControl, IBrowser browser);
        void OnBeforeClose(IWebBrowser browserControl, IBrowser browser);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IKeyboardHandler
    {
        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
        bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
    }

    public interface IResourceHandlerFactory
    {
        bool HasHandlers { get; }
        IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request);
    }

    public interface ICookieVisitor
    {
        bool Visit(Cookie cookie, int count, int total, ref bool deleteCookie);
    }

    public interface ICookieManager
    {
        bool VisitAllCookies(ICookieVisitor visitor);
    }

    /// <summary>
    /// Keeps its cookies in memory. A visit hands each cookie to the visitor, deletes those the
    /// visitor marks, and stops early when the visitor returns false.
    /// </summary>
    internal class CookieManager : ICookieManager
    {
        internal readonly List<Cookie> Cookies = new List<Cookie>();

        /// <summary>
        /// Visits synchronously on the caller's thread and always returns true; in CefSharp the
        /// visitor is called asynchronously on a CEF thread, and the method returns false when
        /// cookies can't be accessed.
        /// </summary>
        public bool VisitAllCookies(ICookieVisitor visitor)
        {
            var cookies = Cookies.ToArray();
            for (int i = 0; i < cookies.Length; i++)
            {
                bool deleteCookie = false;
                bool keepVisiting = visitor.Visit(cookies[i], i, cookies.Length, ref deleteCookie);
                if (deleteCookie)
                {
                    Cookies.Remove(cookies[i]);
                }
                if (!keepVisiting)
                {
                    break;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A response served to the browser: its content as a stream, its MIME type and its headers.
    /// </summary>
    public class ResourceHandler : IResourceHandler
    {
        public Stream Stream { get; set; }
        public string MimeType { get; set; }
        public NameValueCollection Headers { get; set; } = new NameValueCollection();

        public static ResourceHandler FromFileName(string fileName)
        {
            return new ResourceHandler
            {
                Stream = new MemoryStream(File.ReadAllBytes(fileName)),
                MimeType = MimeMapping.GetMimeMapping(fileName),
            };
        }

        public static ResourceHandler FromString(string text)
        {
            return new ResourceHandler
            {
                Stream = new MemoryStream(Encoding.UTF8.GetBytes(text)),
                MimeType = "text/html",
            };
        }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(CefErrorCode errorCode, string errorText, string failedUrl)
        {
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }

        public string FailedUrl { get; }
        public CefErrorCode ErrorCode { get; }
        public string ErrorText { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs { }
    public class IsBrowserInitializedChangedEventArgs : EventArgs { }

    public class CefSettings
    {
        public LogSeverity LogSeverity { get; set; }
        public string LogFile { get; set; }
        public string CachePath { get; set; }
        public string Locale { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public string LocalesDirPath { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public static class CefSharpSettings
    {
        public static TimeSpan WcfTimeout { get; set; }
    }

    /// <summary>
    /// There is no engine to start or stop: Initialize succeeds and Shutdown does nothing.
    /// </summary>
    public static class Cef
    {
        private static readonly CookieManager GlobalCookieManager = new CookieManager();

        /// <summary>
        /// Returns true and ignores the settings; CefSharp's Cef.Initialize starts the Chromium
        /// engine with them.
        /// </summary>
        public static bool Initialize(CefSettings settings)
        {
            return true;
        }

        /// <summary>
        /// Does nothing in this stub; CefSharp's Cef.Shutdown shuts down the Chromium engine and
        /// its processes.
        /// </summary>
        public static void Shutdown()
        {
        }

        public static ICookieManager GetGlobalCookieManager()
        {
            return GlobalCookieManager;
        }
    }
}
