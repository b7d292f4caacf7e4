/*
 * Classifies addresses by substring: one marks desktop login completion, the other flags a fixed
 * messaging path as disallowed.
 */
using System;
using System.Linq;
using CefSharp;
using Desktop.Properties;

namespace Desktop
{
    class Urls
    {
        public static bool IsLoginCompleteUrl(string url)
        {
            return url.Contains("/account/desktop-login/complete");
        }

        public static bool IsIllegalUrl(string url)
        {
            return url.Contains("slack.com/messages");
        }
    }
}
