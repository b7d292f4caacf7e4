/*
 * Shared helpers for file dialogs, disk cleanup, file names, icons, web downloads, links and the
 * clipboard. The only shared state is the remembered dialog directory. SetLastUserChosenDirectory
 * stores it as a local path, and GetLastUserChosenDirectory hands it back only while it still
 * exists. OpenLink and ClipboardSetText chain together: a link that cannot be opened is offered
 * for copying, and a failed copy can be retried from a prompt, with all text passed through
 * Localization.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MessageBox = System.Windows.Forms.MessageBox;
using Clipboard = System.Windows.Forms.Clipboard;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace Desktop {
    class IoUtils {
        /// <summary>
        /// Static, so one value is shared by every window; null means the user has made no usable
        /// choice yet.
        /// </summary>
        private static string lastUserChosenDirectory = null;

        /// <summary>
        /// Get a default path to show in file dialogs. The path will be the path of the
        /// last directory the user chose, or the desktop if the user has not chosen a
        /// directory yet or the directory no longer exists.
        /// </summary>
        public static string GetLastUserChosenDirectory() {
            // A directory that has since vanished is forgotten here, so the Desktop is offered
            // until the user picks a new one.
            if (lastUserChosenDirectory == null || !Directory.Exists(lastUserChosenDirectory)) {
                lastUserChosenDirectory = null;
                return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            return lastUserChosenDirectory;
        }

        /// <summary>
        /// Set the current "last user chosen directory". The next invocation of
        /// a file browser dialog will default to this directory. The newDirectory
        /// may be in file:/// format.
        /// </summary>
        public static void SetLastUserChosenDirectory(string newDirectory) {
            // Uri.LocalPath turns a file URI into a Windows path, and a plain absolute path passes
            // through the same way. A relative path makes the Uri constructor throw.
            lastUserChosenDirectory = new Uri(newDirectory).LocalPath;
        }

        /// <summary>
        /// Delete an entire directory tree and all its files and subdirectories.
        /// </summary>
        public static void DeleteDirectory(string path) {
            // Children are deleted first, each in its own try, so a locked file in one subtree is
            // logged while the rest is still removed. The path itself must exist, because it is
            // listed before any try.
            foreach (string directory in Directory.GetDirectories(path)) {
                DeleteDirectory(directory);
            }

            try {
                // Failures are logged rather than thrown, so callers cannot tell whether the tree
                // is actually gone.
                Directory.Delete(path, true);
            } catch (Exception) {
                Logging.Error("Failed to delete " + path);
            }
        } // DeleteDirectory

        /// <summary>
        /// Translate a filename into a valid filename by replacing all reserved characters.
        /// </summary>
        /// <returns>fileName with any reserved characters replaced with _</returns>
        public static string ValidFileName(string title) {
            string fileName = title;
            // Every reserved character becomes an underscore, so "Q1/Q2: plan" becomes "Q1_Q2_
            // plan".
            foreach (char invalidChar in Path.GetInvalidFileNameChars()) {
                if (fileName.Contains(invalidChar.ToString())) {
                    fileName = fileName.Replace(invalidChar, '_');
                }
            }
            return fileName;
        }

        /// <summary>
        /// Converts given Icon into System.Windows.Media.ImageSource type
        /// </summary>
        /// <returns>ImageSource</returns>
        public static ImageSource ToImageSource(System.Drawing.Icon icon) {
            // Int32Rect.Empty takes the whole icon at its own size.
            return Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
        }

        public static string GetTempFolderPath(string userId) {
            // The result is <app base dir>\tmp\<userId>; the folder is not created here.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp", userId);
        }

        public static WebClient CreateWebClient() {
            // Force .NET to use TLS 1.2. This is enabled by default on Windows 7+,
            // but users who've installed .NET manually can end up with only SSL
            // enabled.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            WebClient webClient = new WebClient();
            // The system proxy is given the signed-in Windows user's credentials so that
            // authenticating proxies let requests through. With no system proxy, the client keeps
            // its default.
            var defaultProxy = WebRequest.DefaultWebProxy;
            if (defaultProxy != null) {
                defaultProxy.Credentials = CredentialCache.DefaultCredentials;
                webClient.Proxy = defaultProxy;
            }
            return webClient;
        }

        /// <summary>
        /// Open the link in the default browser.
        /// </summary>
        /// <param name="url">The link.</param>
        public static void OpenLink(IWin32Window owner, string url) {
            try {
                // Process.Start hands the URL to the shell, which opens the program registered for
                // its scheme. Any failure leads to the copy offer instead of an error.
                Process.Start(url);
            } catch (Exception) {
                string message = Localization._("We couldn't find a suitable application to open this link: %(link)s");
                // The link is filled in after translation so the translated text still matches its
                // key.
                message = Localization.Format(message, new { link = url });
                message += "\n\n";
                message += Localization._("Would you like to copy the link to the clipboard?");
                DialogResult result = MessageBox.Show(owner, message, Localization._("Error"),
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
                if (result == DialogResult.OK) {
                    ClipboardSetText(owner, url);
                }
            }
        }

        /// <summary>
        /// Copies the given text to the user's clipboard. If the clipboard cannot be accessed,
        /// the user will be prompted to try again.
        /// </summary>
        /// <param name="text">Text.</param>
        public static void ClipboardSetText(IWin32Window owner, string text) {
            try {
                // Another program holding the clipboard raises ExternalException; other exceptions
                // are not caught here.
                Clipboard.SetText(text);
            } catch (System.Runtime.InteropServices.ExternalException) {
                string message = Localization._("We couldn't access the clipboard to save your text. This is probably because another program is currently using it.");
                message += "\n\n";
                message += Localization._("Would you like to try again?");
                DialogResult result = MessageBox.Show(owner, message, Localization._("Error"),
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
                if (result == DialogResult.OK) {
                    // The retry is queued on the dispatcher instead of being called directly, so
                    // this call returns first and each new failure shows a fresh prompt. The loop
                    // ends only when the copy succeeds or the user cancels.
                    ApplicationController.Instance.Dispatcher.InvokeAsync(() => {
                        ClipboardSetText(owner, text);
                    });
                }
            }
        }
    }
}
