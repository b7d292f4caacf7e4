/*
 * Opens chosen links from the web app in a separate dialog window centered over the main window,
 * and hands the dialog's browser back to CEF as the popup's browser. A URL qualifies only if it is
 * a web-app URL that contains the marker text, and the dialog is built on the browser's UI thread.
 */
using System;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

namespace Desktop {
  public class WebDialogManager {
    public static readonly WebDialogManager Instance = new WebDialogManager();
    /// <summary>
    /// The marker is matched anywhere in the URL, not only as a query key.
    /// </summary>
    public static string OpenWebDialogQueryParam = "_open_web_dialog_on_windows";

    public bool ShouldOpenWebDialog(string url) {
      return Host.IsWebUrl(url) && url.Contains(OpenWebDialogQueryParam);
    }

    public void OpenWebDialog(MainWindow mainWindow, IWebBrowser browserControl, string targetUrl,
        IWindowInfo windowInfo, out IWebBrowser newBrowser) {
      var browser = (ChromiumWebBrowser) browserControl;
      ChromiumWebBrowser newBrowserRef = null;
      // int.MinValue marks a size the page left unset, so the defaults of 600 by 800 apply.
      int width = windowInfo.Width == int.MinValue ? 600 : windowInfo.Width;
      int height = windowInfo.Height == int.MinValue ? 800 : windowInfo.Height;
      // Centers the dialog on the main window: with the main window at X 100 and width 1200, a
      // dialog 600 wide gets left 100 + 600 - 300 = 400.
      int left = mainWindow.Location.X + mainWindow.Width / 2 - width / 2;
      int top = mainWindow.Location.Y + mainWindow.Height / 2 - height / 2;
      // Invoke blocks until the form exists, so newBrowserRef is set before it is copied to the
      // out parameter, which a lambda cannot capture.
      browser.Invoke(new Action(() => {
        var form = browser.FindForm();
        var dialog = new WebDialogWindow(mainWindow, targetUrl) {
          Left = left,
          Top = top,
          StartPosition = FormStartPosition.Manual,
          Width = width,
          Height = height
        };
        // Owned by the browser's form, so the dialog stays above it.
        form.AddOwnedForm(dialog);
        newBrowserRef = dialog.WebView;
        dialog.Show();
      }));
      newBrowser = newBrowserRef;
    }
  }
}
