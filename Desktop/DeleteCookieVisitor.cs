/*
 * Marks every visited cookie for deletion and keeps visiting, so a full visit clears all cookies.
 */
using CefSharp;

namespace Desktop {
  class DeleteCookieVisitor : ICookieVisitor {
    public bool Visit(Cookie cookie, int count, int total, ref bool deleteCookie) {
      deleteCookie = true;
      return true; // Keep visiting
    }
  }
}
