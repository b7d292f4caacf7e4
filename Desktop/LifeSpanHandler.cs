/*
 * Decides what happens when a page in the main browser opens a new window. URLs accepted by the
 * should-open delegate are opened as dialog popups through the open delegate, and CEF hosts each
 * popup in the browser that delegate returns. Every other URL goes to the open-link delegate, and
 * its popup is cancelled. All three delegates are set after construction.
 */
using CefSharp;
using System.Windows;

namespace Desktop {
  internal class LifeSpanHandler : ILifeSpanHandler {
    public delegate bool ShouldOpenPopup(string url);
    public delegate void OpenPopup(MainWindow mainWindow, IWebBrowser browserControl, string targetUrl,
      IWindowInfo windowInfo, out IWebBrowser newBrowser);

    private readonly MainWindow _windowParent;
    public NativeBridge.OpenLink OpenLinkDelegate { private get; set; }

    public ShouldOpenPopup ShouldOpenPopupDelegate { private get; set; }
    public OpenPopup OpenPopupDelegate { private get; set; }

    public LifeSpanHandler(MainWindow mainWindow) {
      _windowParent = mainWindow;
    }

    public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IWindowInfo windowInfo, ref bool noJavascriptAccess, out IWebBrowser newBrowser) {
      if (ShouldOpenPopupDelegate != null && ShouldOpenPopupDelegate(targetUrl) && OpenPopupDelegate != null) {
        OpenPopupDelegate(_windowParent, browserControl, targetUrl, windowInfo, out newBrowser);
        // Returning false lets CEF create the popup inside newBrowser.
        return false;
      }
      // OpenLinkDelegate must be set before any other popup reaches this line.
      OpenLinkDelegate(targetUrl);
      newBrowser = null;
      // Returning true cancels CEF's own popup window.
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
