/*
 * Hosts one popup browser for a dialog URL, with its own request rules and popup rules. A load
 * failure shows an error box and then closes the form, and closing the form disposes the browser.
 * Signed-in employee accounts get a right-click menu that opens developer tools.
 */
using CefSharp;
using CefSharp.WinForms;
using Desktop.Properties;
using System.Drawing;
using System.Windows.Forms;

namespace Desktop {
  class WebDialogWindow : Form {
    public ChromiumWebBrowser WebView { get; private set; }

    public WebDialogWindow(MainWindow window, string url) {
      WebView = new ChromiumWebBrowser(url) {
        RequestHandler = new WebDialogRequestHandler(window, this),
        LifeSpanHandler = new WebDialogLifeSpanHandler()
      };
      // CEF creates this browser as the popup returned from OnBeforePopup, so the control must not
      // create a browser of its own.
      WebView.SetAsPopup();
      WebView.LoadError += OnLoadError;
      // The menu handler is attached only for a signed-in employee account; otherwise CEF's
      // default menu applies.
      if (Accounts.IsLoggedIn() && Accounts.HasEmployeeAccount()) {
        WebView.MenuHandler = new MenuHandler(ShowContextMenu);
      }
      Controls.Add(WebView);
      if (Build.IsDevBuild()) {
        this.Icon = Resources.DevIcon;
      }
      FormClosing += (sender, e) => {
        WebView.Dispose();
      };
    }

    private void ShowContextMenu(IContextMenuParams parameters) {
      // Converts the CEF coordinates to this form's pixels to place the menu.
      var position = Scaling.Cef2Px(new Point(parameters.XCoord, parameters.YCoord), this);
      // The menu is built and shown on the form's thread.
      BeginInvoke(new MethodInvoker(() => {
        ContextMenu = new ContextMenu();
        ContextMenu.MenuItems.Add(new MenuItem(Localization._("Developer Tools"), (sender,e) => {
          WebView.ShowDevTools();
        }));
        ContextMenu.Show(this, position);
      }));
    }
    private void OnLoadError(object sender, LoadErrorEventArgs e) {
      string message = Localization._("We encountered an unexpected error. There may be a "
        + "problem with your network connection, or there may be a temporary error with the service.");
      // The browser raises the event off the UI thread, so the box is shown and the form closed on
      // the form's thread.
      BeginInvoke(new MethodInvoker(() => {
        MessageBox.Show(this, message, Localization._("Service Error"),
          MessageBoxButtons.OK, MessageBoxIcon.Error);
        // Any load error ends the dialog once the message box is dismissed.
        Close();
      }));
    }
  }
}
