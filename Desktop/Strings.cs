/*
 * The program's own string helpers: appending query arguments to a URL path, and decoding base64
 * text that holds UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Desktop
{
    internal static class Strings
    {
        /// <summary>
        /// Appends the arguments as escaped name=value pairs, after "?" or, when the path already
        /// has a query, after "&amp;"; arguments whose value is null are left out. Null or empty
        /// arguments leave the path as it is. Example:
        /// "pdf/D1?s=abc" with {a: "x y"} gives "pdf/D1?s=abc&amp;a=x%20y".
        /// </summary>
        public static string AddQueryString(string path, IDictionary<string, string> args)
        {
            if (args == null || args.Count == 0)
            {
                return path;
            }

            var query = string.Join("&", args.Where(arg => arg.Value != null).Select(arg => Uri.EscapeDataString(arg.Key) + "=" + Uri.EscapeDataString(arg.Value)));
            return query.Length == 0 ? path : path + (path.Contains("?") ? "&" : "?") + query;
        }

        public static string FromBase64Utf8(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
