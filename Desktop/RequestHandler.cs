/*
 * Main request policy for the app's browsers. Every outgoing request gets the app's user-agent
 * suffix and locale. OnBeforeResourceLoad then tries its rules in order: web blobs and proxied
 * URLs are rewritten with auth headers, CDN and local files pass, and web-app start pages are
 * redirected to desktop login. Illegal and login-complete URLs are cancelled and reported to
 * LoginDelegate on the application dispatcher. OnBeforeBrowse can also limit navigation to a fixed
 * allow-list, and the dialog handler subclasses this class to reuse the proxy rewrite.
 */
using CefSharp;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows.Threading;
using static Desktop.WebViewHandlers.ResourceHandlerFactory;

namespace Desktop {
  class RequestHandler : IRequestHandler {
    /// <summary>
    /// Receives the new account's syncer after a web sign-in, or null on failure, and is called
    /// only on the application dispatcher.
    /// </summary>
    public LoginDelegate LoginDelegate;
    /// <summary>
    /// When true, OnBeforeBrowse blocks any navigation that is not on its allow-list.
    /// </summary>
    public bool EnforceBrowseWhitelist;

    protected readonly MainWindow _windowParent;

    public RequestHandler(MainWindow mainWindow) {
      _windowParent = mainWindow;
    }

    private void UpdateHeaders(IRequest request) {
      var headers = request.Headers;
      // Appends to the browser's own user agent instead of replacing it.
      headers["User-Agent"] = String.Format("{0} {1}", headers["User-Agent"], Build.GetTinyUserAgent());
      headers["Accept-Language"] = Build.GetLocale();
      request.Headers = headers;
    }

    #region-- IRequestHandler Members ---

    public virtual CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser,
        IFrame frame, IRequest request, IRequestCallback callback) {
      // Headers are added before any rule runs, so requests that are later cancelled or redirected
      // still carry them.
      UpdateHeaders(request);
      // Each rule returns at once, so a URL that matches an earlier rule never reaches a later
      // one; the blob and proxy rewrites come first.
      if (Host.IsWebBlobUrl(request.Url)) {
        UpdateWebBlobRequest(request);
        return CefReturnValue.Continue;
      }
      if (ProxyUrls.ShouldProxy(request.Url)) {
        UpdateProxyRequest(request);
        return CefReturnValue.Continue;
      }
      if (request.Url.StartsWith(Host.CdnBaseUrl) ||
          request.Url.StartsWith("file:///")) {
        // CDN files and local files are always allowed to load.
        return CefReturnValue.Continue;
      }
      if (IsWebAppUrl(request.Method, request.Url)) {
        // A web-app start page is replaced in place by the desktop login page, without a redirect
        // round trip.
        request.Url = String.Format("{0}/account/desktop-login", Host.WebBaseUrl);
        return CefReturnValue.Continue;
      }
      if (Urls.IsIllegalUrl(request.Url)) {
        // The report is queued on the application dispatcher, and the request is cancelled at once
        // without waiting for it.
        ApplicationController.Instance.Dispatcher.InvokeAsync(() => {
          // We inform the login delegate about the failed login
          if (LoginDelegate != null)
            LoginDelegate(null);
        });
        return CefReturnValue.Cancel;
      }
      if (Urls.IsLoginCompleteUrl(request.Url)) {
        var uri = new Uri(request.Url);
        // The new account's credentials arrive as query parameters of the login-complete URL.
        var query = HttpUtility.ParseQueryString(uri.Query);
        string userId = query["user_id"];
        string oauthToken = query["oauth_token"];
        string desktopFolderId = query["desktop_folder_id"];
        string webSocketUrl = query["websocket_url"];
        string notifyWebSocketUrl = query["notify_websocket_url"];
        string multiAccountId = query["multi_account_id"];
        // Missing flags default to false.
        bool employee = bool.Parse(query["employee"] ?? "false");
        bool tester = bool.Parse(query["trusted_tester"] ?? "false");
        ApplicationController.Instance.Dispatcher.InvokeAsync(() => {
          if (LoginDelegate != null) {
            // The user id, token, folder id and both socket URLs are all required, and any missing
            // one reports failure with null. The multi-account id is optional.
            if (userId != null && oauthToken != null && desktopFolderId != null && webSocketUrl != null && notifyWebSocketUrl != null) {
              // Signing in to a different multi-account group first signs out the current one; a
              // null current id skips this step.
              if (Accounts.Instance.MultiAccountId != null && multiAccountId != Accounts.Instance.MultiAccountId) {
                // Sign out the previous account.
                ApplicationController.Instance.DoSignOut(true, false);
              }
              var syncer = Accounts.AddAccount(userId, oauthToken, desktopFolderId,
                  webSocketUrl, notifyWebSocketUrl, employee, tester, multiAccountId);
              LoginDelegate(syncer);
            } else {
              LoginDelegate(null);
            }
          }
        });
        // Cancelled so the login-complete page itself never loads.
        return CefReturnValue.Cancel;
      }
      return CefReturnValue.Continue;
    }

    /// <summary>
    /// Matches GET requests to the web host or any of its subdomains when the path is the root, or
    /// the login page without desktop_user_id. A GET to / on a subdomain matches; a POST, or
    /// /account/login?desktop_user_id=1, does not.
    /// </summary>
    private static bool IsWebAppUrl(string method, string url) {
      var requestUri = new Uri(url);
      var webBaseUri = new Uri(Host.WebBaseUrl);
      if (method == "GET" &&
          (requestUri.Host == webBaseUri.Host || requestUri.Host.EndsWith("." + webBaseUri.Host))) {
        return (requestUri.AbsolutePath == "/" ||
          (requestUri.AbsolutePath == "/account/login" &&
          requestUri.Query.Contains("desktop_user_id=") == false));
      }
      return false;
    }

    public virtual bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser,
        IFrame frame, IRequest request, bool isRedirect) {
      if (request.Url.StartsWith("chrome-devtools://devtools/")) {
        // Allow devtools console.
        return false;
      }
      if (EnforceBrowseWhitelist) {
        var uri = new Uri(request.Url);
        // The only file URL allowed is the localized HTML page from Localization.GetHtmlPath.
        if (uri.IsFile) {
          var path = new Uri(Localization.GetHtmlPath());
          if (uri.Equals(path)) {
            return false;
          }
        } else {
          if (request.Url.StartsWith("https://checkout.stripe.com")) {
            // Stripe checkout flow.
            return false;
          }
          // A downloadable URL is handed to the main window, and the navigation is cancelled.
          if (DownloadWindow.ShouldDownloadUrl(request.Url)) {
            _windowParent.DownloadFileUri(request.Url);
            return true;
          }
          if (request.Url.StartsWith("http://test-box.example:") || 
            request.Url.StartsWith("https://preview-host.example")
            ) {
            // QA Host Override - see: Host.cs
            return false;
          }
          if (request.Url.StartsWith("blob:")) {
            return false;
          }
          if (IsElementFrameRequest(request)) {
            // Element frame.
            return false;
          }
        }
        // Blocking Strict Browsing!
        Logging.Warn("Blocking navigation to URL: " + request.Url);
        // Returning true cancels the navigation.
        return true;
      }
      // Without the allow-list, every navigation proceeds.
      return false;
    }

    public bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame, bool isProxy, string host, int port,
        string realm, string scheme, IAuthCallback callback) {
      // Returning false cancels the authentication request, so no credentials are supplied.
      return false;
    }

    public bool OnBeforePluginLoad(IWebBrowser browser, string url, string policyUrl, WebPluginInfo info) {
      return false;
    }

    public bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl,
        ISslInfo sslInfo, IRequestCallback callback) {
      // Returning false cancels the request when its certificate has an error.
      return false;
    }

    public void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath) {
    }

    public void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status) {
    }
    #endregion

    /// <summary>
    /// The bearer token is added only when a syncer exists, while the device-version header is
    /// always set. Set replaces any earlier value.
    /// </summary>
    private void AddAuthorizationAndDeviceHeaders(IRequest request) {
      var headers = request.Headers;
      var syncer = _windowParent.Syncer;
      if (syncer != null) {
        headers.Set("Authorization", String.Format("Bearer {0}", syncer.User.AuthToken));
      }
      headers.Set("X-Jaltetra-Device-Version", DeviceVersion.Instance().GetDeviceVersion());
      request.Headers = headers;
    }

    protected void UpdateProxyRequest(IRequest request) {
      // The URL is rewritten first, then the auth headers are added for the proxied target.
      request.Url = ProxyUrls.GetProxiedUrl(request.Url);
      AddAuthorizationAndDeviceHeaders(request);
    }

    private void UpdateWebBlobRequest(IRequest request) {
      string apiUrl = BlobDownloader.WebUrlToApiUrl(request.Url);
      // A null mapping leaves the request unchanged, so it loads its original URL.
      if (apiUrl != null) {
        request.Url = apiUrl;
        AddAuthorizationAndDeviceHeaders(request);
      }
    }
    public bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame,
        string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture) {
      return false;
    }

    public bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize,
        IRequestCallback callback) {
      return false;
    }

    public void OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request,
        ref string newUrl) {
    }

    /// <summary>
    /// Virtual so the dialog handler can react to its custom scheme; here no external protocol is
    /// launched.
    /// </summary>
    public virtual bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url) {
      return false;
    }

    public void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser) {
    }

    public bool OnResourceResponse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response) {
      return false;
    }
  }
}
