/*
 * Translates interface strings and picks the localized web page for the current culture. The
 * language code from Language drives both lookups. It names the embedded Strings_ resource, which
 * LoadTranslations parses into a source-to-translated map the first time Translations is read. It
 * also names the desktop.<code>.html page that GetHtmlPath prefers. Callers run _ first and Format
 * second, because formatting first would produce a string that no longer matches any key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using Desktop.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Desktop {
    class Localization {
        /// <summary>
        /// Built on the first read of Value and then cached for the process. A null result, meaning
        /// no translations, is cached the same way, so every later lookup falls through to the
        /// untranslated text.
        /// </summary>
        internal static readonly Lazy<Dictionary<string, string>> Translations =
            new Lazy<Dictionary<string, string>>(LoadTranslations);

        public static string _(string message) {
            string translatedMessage;
            Dictionary<string, string> translations = Translations.Value;
            // If there is no translation dictionary or we don't have a translation for this string,
            // strip off any untranslated post-translatable string markers ([PTS xxxxx]) before returning.
            if (translations == null || !translations.TryGetValue(message, out translatedMessage)) {
                // Without a translation, text from the character before the last [ onward is
                // dropped. For "Save [PTS 12]" the [ is at 5, so 4 characters remain, "Save", and
                // the space goes too. With no [ at all, LastIndexOf gives -1, the value becomes
                // -2, and the message is returned whole.
                int lastIndexOfSquare = message.LastIndexOf("[", StringComparison.InvariantCulture) - 1;
                if (lastIndexOfSquare >= 0)
                    translatedMessage = message.Substring(0, lastIndexOfSquare);
                else
                    translatedMessage = message;
            }
            return translatedMessage;
        }

        public static string Format(string message, object fields) {
            // Each public property of fields, usually an anonymous object, replaces every %(name)s
            // with its ToString text, and null becomes empty. For example, Format("Open %(link)s",
            // new { link = url }) yields "Open " followed by url. Placeholders with no matching
            // property are left unchanged.
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(fields)) {
                string name = descriptor.Name;
                object value = descriptor.GetValue(fields);
                message = message.Replace("%(" + name + ")s", value == null ? "" : value.ToString());
            }
            return message;
        }

        /// <returns>What HTML page to open to show the web app for this computer's language.</returns>
        public static string GetHtmlPath() {
            string englishPath = Path.Combine(Host.EmbeddedWebDir, "desktop.html");
            // For a French culture this is desktop.fr.html under the embedded web directory; any
            // language without such a file falls back to desktop.html.
            string localizedPath = Path.Combine(Host.EmbeddedWebDir, string.Format("desktop.{0}.html", Language()));
            if (!File.Exists(localizedPath)) {
                return englishPath;
            }
            return localizedPath;
        }

        /// <summary>
        /// Load the strings file for the user's current language, as set by language negotiation.
        /// </summary>
        /// <returns>A dictionary mapping untranslated strings to translated strings.</returns>
        private static Dictionary<string, string> LoadTranslations() {
            // The resource name reuses the same code, so a Chinese culture looks for
            // Strings_zh_CN.
            object resource = Resources.ResourceManager.GetObject(string.Format("Strings_{0}", Language()));
            if (resource == null) {
                // The user's language must be English, or there is no translation embedded
                // so we can not provide a translation dictionary.
                return null;
            }
            byte[] serializedTranslations = (byte[])resource;
            string serializedTranslationsString = Encoding.UTF8.GetString(serializedTranslations);
            // The resource must be UTF-8 JSON whose top level is an object; the cast to JObject
            // fails on anything else.
            JObject root = (JObject)JsonConvert.DeserializeObject(serializedTranslationsString);
            Dictionary<string, string> translations = new Dictionary<string, string>();
            foreach (JProperty prop in root.Properties()) {
                translations[prop.Name] = (string)prop.Value;
            }

            return translations;
        }

        /// <returns>The user's language (i.e.: "en" for English).</returns>
        private static string Language() {
            string language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            // .NET always uses zh to represent traditional and simplified chinese.
            // Since we only have simplified chinese translations, always assume zh_CN.
            // While simplified chinese is also served as zh_SG, zh_SG is a distinct locale
            // and should not be considered "backup" to zh_CN.
            if (language == "zh") {
                language = "zh_CN";
            }
            return language;
        }
    }
}
