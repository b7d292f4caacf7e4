/*
 * Request rules for dialog browsers. Proxied URLs are rewritten with auth headers, and web-app
 * URLs get the signed-in session token as a query parameter. Navigation is never blocked, and a
 * custom-scheme URL with host done closes the dialog.
 */
using System;
using System.Web;
using System.Windows.Forms;
using CefSharp;

namespace Desktop {
  class WebDialogRequestHandler : RequestHandler {
    private readonly WebDialogWindow _webDialog;

    public WebDialogRequestHandler(MainWindow window, WebDialogWindow webDialog) : base(window) {
      _webDialog = webDialog;
    }

    public override CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback) {
      if (ProxyUrls.ShouldProxy(request.Url)) {
        UpdateProxyRequest(request);
        return CefReturnValue.Continue;
      }
      if (Host.IsWebUrl(request.Url)) {
        var uriBuilder = new UriBuilder(request.Url);
        // Example: the query a=1&b parses to a=1 plus a keyless b; adding the token and removing
        // the keyless entry gives a=1&_api_session=<token>.
        var query = HttpUtility.ParseQueryString(uriBuilder.Query);
        var syncer = _windowParent.Syncer;
        // No syncer means no one is signed in, so the query gets no token.
        if (syncer != null) {
          query["_api_session"] = syncer.User.AuthToken;
        }
        query.Remove(null);
        uriBuilder.Query = query.ToString();
        request.Url = uriBuilder.ToString();
      }
      return CefReturnValue.Continue;
    }
    
    /// <summary>
    /// Overrides the base allow-list, so every navigation in a dialog proceeds.
    /// </summary>
    public override bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect) {
      return false;
    }

    public override bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url) {
      var uriBuilder = new UriBuilder(url);
      // The page signals that it is done by launching this scheme, and the close runs on the
      // form's thread.
      if (uriBuilder.Scheme == "jaltetra-web-dialog" && uriBuilder.Host == "done") {
        _webDialog.BeginInvoke(new MethodInvoker(() => {
          _webDialog.Close();
        }));
      }
      // Returning false keeps the URL from being passed to an operating-system protocol handler.
      return false;
    }
  }
}
