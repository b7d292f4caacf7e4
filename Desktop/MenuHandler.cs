/*
 * Replaces CEF's context menu with a callback. The callback receives the menu parameters before
 * the menu is shown, and RunContextMenu returns true so CEF never shows its own menu; the callback
 * alone decides what appears.
 */
using System;
using CefSharp;

namespace Desktop {
  class MenuHandler : IContextMenuHandler {
    private readonly Action<IContextMenuParams> _callback;

    public MenuHandler(Action<IContextMenuParams> callback) {
      _callback = callback;
    }

    public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame,
        IContextMenuParams parameters, IMenuModel model) {
      _callback(parameters);
    }

    public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame,
        IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags) {
      // No custom commands are handled here, because menu items run their own click actions.
      return false;
    }

    public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame) {
    }

    public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame,
        IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback) {
      return true;
    }
  }
}
