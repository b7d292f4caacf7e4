/*
 * Replaces the per-window half of the C++/CLI bridge to the native sync engine: a PLAIN STAND-IN,
 * not rebuilt. It holds only what the project's files call. The page calls jsInitialized and
 * handleMessagePbLiteWithCode (through NativeBridgeWrapper); the second takes a JSON array and an
 * op code from FromJsOp and calls the matching delegate with the array's fields:
 *   OPEN_LINK                    [url]
 *   SET_FOREGROUND_OBJECT        [id, title]
 *   SET_EDITOR_DOCUMENT          [id]
 *   LOCAL_HISTORY_STATE_CHANGE   [canUndo, canRedo]
 *   ALWAYS_SHOW_SIDEBAR_CHANGE   [alwaysShowSidebar]
 *   EXPORT_TO_FILE               [requestId, title, filetype, documentId, secretPath, tableId]
 *   PRINT_DOCUMENT               [requestId, title, documentId, secretPath]
 *   IMPORT_FILE                  [requestId, folderId]
 *   DOWNLOAD_FILE                [threadId, secretPath, hash, fileName]
 *   OPEN_WINDOW                  [objectId, secretPath]
 *   SWITCH_ACCOUNT               [userId, email, companyId, multiAccountIdToSet]
 *   SIGN_OUT                     [deleteDatabase]
 *   PASTE                        []
 *   UPDATE_WITH_HANDLER_CHANGES  [base64 of the UTF-8 script for the user's other windows]
 *   WEBSOCKET_SEND               [base64 of the bytes to send on the main socket]
 * Ids, titles and paths are strings (or null), request ids numbers, flags booleans; a missing
 * field counts as null, 0 or false.
 *
 * Everything for the page goes through ToJsMessageDelegate as base64 UTF-8 script text (the form
 * MainWindow.ToJsMessage decodes), run without blocking:
 *   app.desktop.invokeOp(name, code)
 *   app.desktop.invokeKeyboardShortcut(key, {"cmd": bool, "alt": bool, "shift": bool})
 *   app.desktop.printedDocument(requestId, success)
 *   app.desktop.exportedToFile(requestId, success)
 *   app.desktop.importedFile(requestId, base64 of the response bytes or null, failed)
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Desktop
{
    public class NativeBridge
    {
        [Flags]
        public enum Modifiers
        {
            Cmd = 1,
            Shift = 2,
            CmdAlt = 4,
        }

        /// <summary>
        /// Op codes of the messages from the page; the array layout of each is listed at the top
        /// of this file.
        /// </summary>
        public enum FromJsOp
        {
            OPEN_LINK = 1,
            SET_FOREGROUND_OBJECT = 2,
            SET_EDITOR_DOCUMENT = 3,
            LOCAL_HISTORY_STATE_CHANGE = 4,
            ALWAYS_SHOW_SIDEBAR_CHANGE = 5,
            EXPORT_TO_FILE = 6,
            PRINT_DOCUMENT = 7,
            IMPORT_FILE = 8,
            DOWNLOAD_FILE = 9,
            OPEN_WINDOW = 10,
            SWITCH_ACCOUNT = 11,
            SIGN_OUT = 12,
            PASTE = 13,
            UPDATE_WITH_HANDLER_CHANGES = 14,
            WEBSOCKET_SEND = 15,
        }

        public delegate void Initialize();
        public delegate void ToJsMessage(string pbliteBase64, bool blocking);
        public delegate void WebSocketMessage(byte[] message);
        public delegate void SignOut(bool deleteDatabase);
        public delegate void SetForegroundObject(string id, string title);
        public delegate void SetEditorDocument(string id);
        public delegate void LocalHistoryStateChange(bool canUndo, bool canRedo);
        public delegate void AlwaysShowSidebarChange(bool alwaysShowSidebar);
        public delegate void OpenLink(string url);
        public delegate void ExportToFile(int requestId, string title, string filetype, string documentId, string secretPath, string tableId);
        public delegate void PrintDocument(int requestId, string title, string documentId, string secretPath);
        public delegate void ImportFile(int requestId, string folderId);
        public delegate void DownloadFile(string threadId, string secretPath, string hash, string fileName);
        public delegate void OpenWindow(string objectId, string secretPath);
        public delegate string Translate(string message);
        public delegate void UpdateWithHandlerChanges(string js);
        public delegate void SwitchAccount(string userId, string email, string companyId, string multiAccountIdToSet);
        public delegate void Paste();
        public delegate void UpdateLinkedAccount(string messagePbLiteBase64, string userId);
        public delegate void WarnDatabaseWriteError();

        public Initialize InitializeDelegate { get; set; }
        public ToJsMessage ToJsMessageDelegate { get; set; }
        public WebSocketMessage WebSocketMessageDelegate { get; set; }
        public SignOut SignOutDelegate { get; set; }
        public SetForegroundObject SetForegroundObjectDelegate { get; set; }
        public SetEditorDocument SetEditorDocumentDelegate { get; set; }
        public LocalHistoryStateChange LocalHistoryStateChangeDelegate { get; set; }
        public AlwaysShowSidebarChange AlwaysShowSidebarChangeDelegate { get; set; }
        public OpenLink OpenLinkDelegate { get; set; }
        public ExportToFile ExportToFileDelegate { get; set; }
        public PrintDocument PrintDocumentDelegate { get; set; }
        public ImportFile ImportFileDelegate { get; set; }
        public DownloadFile DownloadFileDelegate { get; set; }
        public OpenWindow OpenWindowDelegate { get; set; }
        public Translate TranslateDelegate { get; set; }
        public UpdateWithHandlerChanges UpdateWithHandlerChangesDelegate { get; set; }
        public SwitchAccount SwitchAccountDelegate { get; set; }
        public Paste PasteDelegate { get; set; }
        public UpdateLinkedAccount UpdateLinkedAccountDelegate { get; set; }
        public WarnDatabaseWriteError WarnDatabaseWriteErrorDelegate { get; set; }

        private readonly string _userId;

        internal NativeBridge(string userId)
        {
            _userId = userId;
        }

        /// <summary>
        /// The op's name, e.g. "OPEN_LINK", or "UNKNOWN_<code>".
        /// </summary>
        public static string FromJsOpName(int code)
        {
            return Enum.IsDefined(typeof(FromJsOp), code) ? ((FromJsOp)code).ToString() : "UNKNOWN_" + code;
        }

        public void jsInitialized()
        {
            var d = InitializeDelegate;
            if (d != null)
            {
                d();
            }
        }

        /// <summary>
        /// Calls the delegate the op code names with the array's fields; an unknown code, a text
        /// that is not a JSON array or an unset delegate drops the message.
        /// </summary>
        public void handleMessagePbLiteWithCode(string pblite, int code)
        {
            var a = ApplicationBridge.ParseJson(pblite) as JArray;
            if (a == null)
            {
                Logging.Warn("Dropping " + FromJsOpName(code) + ": not a JSON array.");
                return;
            }
            Func<int, string> s = (i) => i < a.Count ? (string)a[i] : null;
            Func<int, int> n = (i) => i < a.Count ? ((int?)a[i] ?? 0) : 0;
            Func<int, bool> b = (i) => i < a.Count && ((bool?)a[i] ?? false);
            switch ((FromJsOp)code)
            {
                case FromJsOp.OPEN_LINK:
                    OpenLinkDelegate?.Invoke(s(0));
                    break;
                case FromJsOp.SET_FOREGROUND_OBJECT:
                    SetForegroundObjectDelegate?.Invoke(s(0), s(1));
                    break;
                case FromJsOp.SET_EDITOR_DOCUMENT:
                    SetEditorDocumentDelegate?.Invoke(s(0));
                    break;
                case FromJsOp.LOCAL_HISTORY_STATE_CHANGE:
                    LocalHistoryStateChangeDelegate?.Invoke(b(0), b(1));
                    break;
                case FromJsOp.ALWAYS_SHOW_SIDEBAR_CHANGE:
                    AlwaysShowSidebarChangeDelegate?.Invoke(b(0));
                    break;
                case FromJsOp.EXPORT_TO_FILE:
                    ExportToFileDelegate?.Invoke(n(0), s(1), s(2), s(3), s(4), s(5));
                    break;
                case FromJsOp.PRINT_DOCUMENT:
                    PrintDocumentDelegate?.Invoke(n(0), s(1), s(2), s(3));
                    break;
                case FromJsOp.IMPORT_FILE:
                    ImportFileDelegate?.Invoke(n(0), s(1));
                    break;
                case FromJsOp.DOWNLOAD_FILE:
                    DownloadFileDelegate?.Invoke(s(0), s(1), s(2), s(3));
                    break;
                case FromJsOp.OPEN_WINDOW:
                    OpenWindowDelegate?.Invoke(s(0), s(1));
                    break;
                case FromJsOp.SWITCH_ACCOUNT:
                    SwitchAccountDelegate?.Invoke(s(0), s(1), s(2), s(3));
                    break;
                case FromJsOp.SIGN_OUT:
                    SignOutDelegate?.Invoke(b(0));
                    break;
                case FromJsOp.PASTE:
                    PasteDelegate?.Invoke();
                    break;
                case FromJsOp.UPDATE_WITH_HANDLER_CHANGES:
                    UpdateWithHandlerChangesDelegate?.Invoke(s(0));
                    break;
                case FromJsOp.WEBSOCKET_SEND:
                    WebSocketMessageDelegate?.Invoke(Convert.FromBase64String(s(0) ?? ""));
                    break;
                default:
                    Logging.Warn("Dropping unknown op " + FromJsOpName(code) + ".");
                    break;
            }
        }

        /// <summary>
        /// The JSON object MainWindow passes to app.desktop.main.
        /// </summary>
        public string InitOptions(string objectId, string secretPath, bool openSignalsBell, string elementsBaseHost)
        {
            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "user_id", _userId },
                { "object_id", objectId },
                { "secret_path", secretPath },
                { "open_signals", openSignalsBell },
                { "elements_host", elementsBaseHost },
            });
        }

        /// <summary>
        /// True when the op was handed to ToJsMessageDelegate; with allowFailure also when it
        /// could not be.
        /// </summary>
        public bool InvokeOp(string opName, int opCode, bool allowFailure = false)
        {
            return SendToPage("invokeOp", opName, opCode) || allowFailure;
        }

        public bool InvokeJsKeyboardShortcut(string key, Modifiers modifiers)
        {
            var keys = new Dictionary<string, bool>
            {
                { "cmd", (modifiers & (Modifiers.Cmd | Modifiers.CmdAlt)) != 0 },
                { "alt", (modifiers & Modifiers.CmdAlt) != 0 },
                { "shift", (modifiers & Modifiers.Shift) != 0 },
            };
            return SendToPage("invokeKeyboardShortcut", key, keys);
        }

        public void PrintedDocument(int requestId, bool success)
        {
            SendToPage("printedDocument", requestId, success);
        }

        public void ExportedToFile(int requestId, bool success)
        {
            SendToPage("exportedToFile", requestId, success);
        }

        public void ImportedFile(int requestId, byte[] responseBytes, bool failed)
        {
            SendToPage("importedFile", requestId, responseBytes == null ? null : Convert.ToBase64String(responseBytes), failed);
        }

        /// <summary>
        /// Sends app.desktop.function(args as JSON) to the page; false when no delegate is set.
        /// </summary>
        private bool SendToPage(string function, params object[] args)
        {
            var d = ToJsMessageDelegate;
            if (d == null)
            {
                return false;
            }
            var script = "app.desktop." + function + "(" + String.Join(", ", args.Select(a => JsonConvert.SerializeObject(a))) + ")";
            d(ApplicationBridge.ToBase64Utf8(script), false);
            return true;
        }
    }
}
