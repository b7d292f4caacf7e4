/*
 * Blocks every popup that a dialog tries to open: OnBeforePopup returns true, which cancels the
 * popup, and hands back no browser. The other lifespan callbacks keep CEF's default behavior.
 */
namespace Desktop {
  using CefSharp;

  class WebDialogLifeSpanHandler : ILifeSpanHandler {
    public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IWindowInfo windowInfo, ref bool noJavascriptAccess, out IWebBrowser newBrowser) {
      newBrowser = null;
      return true;
    }

    public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser) {
    }

    public bool DoClose(IWebBrowser browserControl, IBrowser browser) {
      return false;
    }

    public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser) {
    }
  }
}
