/*
 * Replaces the C++/CLI bridge to the native sync engine (local database, sync protocol): a PLAIN
 * STAND-IN, not rebuilt; no engine, database or sync protocol is behind it. It holds only what the
 * project's files call. Each user gets a folder <data folder>\<userId>; a marker file there records
 * that the first inbox download has succeeded, and element resources are read from its "elements"
 * subfolder. Log lines go to the console and, once InitializeLogging has run, to desktop.log in
 * the data folder (Build.GetBaseDataPath()); NoCommit lines never reach the file.
 *
 * Messages from the main socket go to the page unchanged, as the script
 * app.desktop.websocketMessage("<base64 of the message bytes>"), through ToJsMessageDelegate as
 * base64 UTF-8 script text (the form MainWindow.ToJsMessage decodes). Messages from the notify
 * socket are UTF-8 JSON objects:
 *   {"object_id": "...", "message_id": "...", "title": "...", "text": "...",
 *    "picture_hash": "...", "recipient_id": "...", "timeout_ms": 0}
 * A missing string field counts as "", a missing recipient_id as this user and a missing
 * timeout_ms as 0; the string fields are handed to NotificationDelegate base64 UTF-8 encoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Desktop
{
    public class ApplicationBridge
    {
        public enum InitStatus
        {
            OK,
            DB_OPEN_FAILED,
            DB_INIT_FAILED,
            DB_RECOVERY_FAILED,
            DB_MIGRATE_FAILED,
        }

        public delegate void Notification(string objectId, string messageId, string title, string text, string pictureHash, string recipientId, int timeoutMs);
        public delegate void ToJsMessage(string messagePbLiteBase64, string userId);
        public delegate void SignOut(bool deleteDatabase);
        public delegate void UpdateLinkedAccount(string messagePbLiteBase64, string userId);
        public delegate void UpdateUnsavedChanges(string messagePbLiteBase64, string userId);
        public delegate void WarnDatabaseWriteError();

        public ToJsMessage ToJsMessageDelegate { get; set; }
        public SignOut SignOutDelegate { get; set; }
        public Notification NotificationDelegate { get; set; }
        public UpdateLinkedAccount UpdateLinkedAccountDelegate { get; set; }
        public UpdateUnsavedChanges UpdateUnsavedChangesDelegate { get; set; }
        public WarnDatabaseWriteError WarnDatabaseWriteErrorDelegate { get; set; }

        private const string InboxMarkerName = "inbox-downloaded";
        private const string LogFileName = "desktop.log";

        private static readonly object LogLock = new object();
        private static string _logFilePath;
        private static int _mainThreadId = -1;

        private string _dataPath;
        private string _apiBaseUrl;
        private string _userId;
        private string _authToken;
        private string _userAgent;
        private string _osVersion;
        private string _webBaseUrl;
        private string _cdnBaseUrl;
        private string _userPath;
        private bool _unseenSignals;
        private bool _destroyed;

        /// <summary>
        /// Writes "time [thread] LEVEL file:line function: message" to the console and, after
        /// InitializeLogging, appends it to the log file unless the level is NoCommit.
        /// </summary>
        internal static void Log(Logging.Level level, string filePath, int lineNumber, string functionName, string message)
        {
            var thread = Thread.CurrentThread.ManagedThreadId;
            var line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}:{4} {5}: {6}",
                DateTime.Now, thread == _mainThreadId ? "main" : thread.ToString(), level.ToString().ToUpperInvariant(),
                filePath, lineNumber, functionName, message);
            lock (LogLock)
            {
                Console.WriteLine(line);
                if (_logFilePath != null && level != Logging.Level.NoCommit)
                {
                    try
                    {
                        File.AppendAllText(_logFilePath, line + Environment.NewLine);
                    }
                    catch (Exception)
                    {
                        // A line that can't be written to disk stays on the console only.
                    }
                }
            }
        }

        /// <summary>
        /// Starts writing log lines to desktop.log in the data folder; calling it again changes
        /// nothing.
        /// </summary>
        public static void InitializeLogging()
        {
            lock (LogLock)
            {
                _logFilePath = Path.Combine(Build.GetBaseDataPath(), LogFileName);
            }
        }

        /// <summary>
        /// Marks the calling thread as the main thread in log lines.
        /// </summary>
        public static void SetMainThread()
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Deletes the user's folder under baseDataPath, with its inbox marker and element
        /// resources.
        /// </summary>
        public static void WipeDatabase(string userId, string baseDataPath)
        {
            if (String.IsNullOrEmpty(userId))
            {
                return;
            }
            var userPath = Path.Combine(baseDataPath, userId);
            if (Directory.Exists(userPath))
            {
                Directory.Delete(userPath, true);
            }
        }

        /// <summary>
        /// Writes the environment and the log file so far to a new file in the data folder and
        /// returns its path, or null when it can't be written.
        /// </summary>
        public static string GenerateDiagnostic()
        {
            try
            {
                var dataPath = Build.GetBaseDataPath();
                var text = new StringBuilder();
                text.AppendLine("Time: " + DateTime.Now.ToString("o"));
                text.AppendLine("Version: " + Build.GetVersion());
                text.AppendLine("OS: " + Environment.OSVersion);
                text.AppendLine("CLR: " + Environment.Version);
                text.AppendLine("64-bit process: " + Environment.Is64BitProcess);
                text.AppendLine();
                lock (LogLock)
                {
                    var logPath = Path.Combine(dataPath, LogFileName);
                    text.AppendLine(File.Exists(logPath) ? File.ReadAllText(logPath) : "(no log file)");
                }
                var path = Path.Combine(dataPath, "diagnostic-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt");
                File.WriteAllText(path, text.ToString());
                return path;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps the values and makes the user's folder; DB_INIT_FAILED when it can't be made.
        /// </summary>
        public InitStatus Initialize(string baseDataPath, string apiBaseUrl, string userId, string authToken, string userAgent, string osVersion, string webBaseUrl, string cdnBaseUrl)
        {
            if (String.IsNullOrEmpty(baseDataPath) || String.IsNullOrEmpty(userId))
            {
                return InitStatus.DB_INIT_FAILED;
            }
            try
            {
                var userPath = Path.GetFullPath(Path.Combine(baseDataPath, userId));
                Directory.CreateDirectory(userPath);
                _userPath = userPath;
            }
            catch (Exception)
            {
                return InitStatus.DB_INIT_FAILED;
            }
            _dataPath = baseDataPath;
            _apiBaseUrl = apiBaseUrl;
            _userId = userId;
            _authToken = authToken;
            _userAgent = userAgent;
            _osVersion = osVersion;
            _webBaseUrl = webBaseUrl;
            _cdnBaseUrl = cdnBaseUrl;
            return InitStatus.OK;
        }

        public NativeBridge CreateNativeBridge(IntPtr hWnd)
        {
            return new NativeBridge(_userId);
        }

        public bool DatabaseIsEmpty()
        {
            return !File.Exists(Path.Combine(_userPath, InboxMarkerName));
        }

        public string GetElementResourcesDirectory()
        {
            return Path.Combine(_userPath, "elements");
        }

        /// <summary>
        /// The path of elements\configId\version\path in the user's folder, or "" when that file
        /// doesn't exist.
        /// </summary>
        public string GetElementResourceFilePath(string elementConfigId, string version, string path)
        {
            var filePath = Path.Combine(GetElementResourcesDirectory(), elementConfigId, version, path);
            return File.Exists(filePath) ? filePath : "";
        }

        /// <summary>
        /// Item1 is the frame's HTML: a base element for base_href, the elements_css_url stylesheet
        /// and the elements_js_url script. Item2 is its Content-Security-Policy, allowing the
        /// frame's own origin, base_href, each of the comma-separated extra_domains and
        /// cdn_base_url.
        /// </summary>
        public Tuple<string, string> GetElementFrame(Dictionary<string, string> args)
        {
            Func<string, string> arg = (name) =>
            {
                string value;
                return args.TryGetValue(name, out value) && value != null ? value : "";
            };
            var html = String.Format(
                "<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<base href=\"{0}\">\n" +
                "<link rel=\"stylesheet\" href=\"{1}\">\n<script src=\"{2}\"></script>\n</head>\n<body></body>\n</html>\n",
                WebUtility.HtmlEncode(arg("base_href")),
                WebUtility.HtmlEncode(arg("elements_css_url")),
                WebUtility.HtmlEncode(arg("elements_js_url")));
            var sources = new List<string> { "'self'", arg("base_href") };
            sources.AddRange(arg("extra_domains").Split(','));
            sources.Add(arg("cdn_base_url"));
            var csp = "default-src " + String.Join(" ", sources.Where(s => s.Length > 0).Distinct());
            return Tuple.Create(html, csp);
        }

        /// <summary>
        /// The stand-in has nothing to update; updateInbox runs UpdateInbox. The app is in front
        /// now, so the signals that arrived meanwhile count as seen.
        /// </summary>
        public void StartUpdating(bool updateInbox)
        {
            _unseenSignals = false;
            if (updateInbox)
            {
                UpdateInbox();
            }
        }

        /// <summary>
        /// The stand-in has nothing to update in the background.
        /// </summary>
        public void StartBackgroundUpdating()
        {
        }

        /// <summary>
        /// Syncer passes (true, true) when entering background mode and (false, false) on network
        /// loss and shutdown; the stand-in has nothing to stop.
        /// </summary>
        public void StopUpdating(bool enteringBackground, bool keepBackgroundUpdating)
        {
        }

        /// <summary>
        /// Drops the delegates; later socket messages are ignored.
        /// </summary>
        public void Destroy()
        {
            _destroyed = true;
            ToJsMessageDelegate = null;
            SignOutDelegate = null;
            NotificationDelegate = null;
            UpdateLinkedAccountDelegate = null;
            UpdateUnsavedChangesDelegate = null;
            WarnDatabaseWriteErrorDelegate = null;
        }

        /// <summary>
        /// Hands a socket message on in the forms described at the top of this file; false when
        /// destroyed, when it's empty or when a notify message isn't a JSON object.
        /// </summary>
        public bool UpdateFromWebsocket(byte[] message, bool fromNotifySocket)
        {
            if (_destroyed || message == null || message.Length == 0)
            {
                return false;
            }
            if (!fromNotifySocket)
            {
                var script = "app.desktop.websocketMessage(" + JsonConvert.SerializeObject(Convert.ToBase64String(message)) + ")";
                var toJs = ToJsMessageDelegate;
                if (toJs != null)
                {
                    toJs(ToBase64Utf8(script), _userId);
                }
                return true;
            }
            var fields = ParseJson(Encoding.UTF8.GetString(message)) as JObject;
            if (fields == null)
            {
                return false;
            }
            Func<string, string> field = (name) => ToBase64Utf8((string)fields[name] ?? "");
            var recipientId = (string)fields["recipient_id"] ?? _userId;
            var timeoutMs = (int?)fields["timeout_ms"] ?? 0;
            _unseenSignals = true;
            var notify = NotificationDelegate;
            if (notify != null)
            {
                notify(field("object_id"), field("message_id"), field("title"), field("text"), field("picture_hash"), ToBase64Utf8(recipientId), timeoutMs);
            }
            return true;
        }

        /// <summary>
        /// The stand-in holds no linked-account data: an empty script, base64 encoded.
        /// </summary>
        public string GetLinkedAccountInitializationData(bool clear)
        {
            return ToBase64Utf8("");
        }

        /// <summary>
        /// The stand-in knows no company: "".
        /// </summary>
        public string GetCompanyName()
        {
            return "";
        }

        /// <summary>
        /// True once a notification has arrived, until updating next starts in the foreground.
        /// </summary>
        public bool HasUnseenSignals()
        {
            return _unseenSignals;
        }

        /// <summary>
        /// The stand-in has no indexes to build: true once initialized.
        /// </summary>
        public bool InitializeIndexes()
        {
            return _userPath != null;
        }

        /// <summary>
        /// The stand-in downloads nothing; it records on disk that the inbox has been fetched, so
        /// DatabaseIsEmpty turns false. A failed write warns through WarnDatabaseWriteErrorDelegate.
        /// </summary>
        public bool UpdateInbox()
        {
            try
            {
                File.WriteAllText(Path.Combine(_userPath, InboxMarkerName), DateTime.Now.ToString("o"));
                return true;
            }
            catch (Exception)
            {
                var warn = WarnDatabaseWriteErrorDelegate;
                if (warn != null)
                {
                    warn();
                }
                return false;
            }
        }

        public void WebsocketDisconnected()
        {
            Logging.Info("BRIDGE (" + _userId + ") main websocket disconnected");
        }

        /// <summary>
        /// Parses JSON text keeping date-like strings as strings; null when it isn't JSON.
        /// </summary>
        internal static JToken ParseJson(string text)
        {
            try
            {
                return JToken.ReadFrom(new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None });
            }
            catch (JsonException)
            {
                return null;
            }
        }

        internal static string ToBase64Utf8(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
