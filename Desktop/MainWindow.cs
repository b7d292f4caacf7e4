/*
 * Hosts the service's web app in a Chromium browser control and connects it to native window
 * features through a JavaScript bridge object. The constructor registers keyboard shortcuts and
 * browser handlers. Once the browser reports it is initialized, LoadContent takes one of three
 * paths: it loads the sign-in page when there is no Syncer, runs a first inbox download when the
 * local database is empty, or otherwise creates a NativeBridge, attaches this window's methods as
 * its delegates and loads the app URL. Scripts sent before the page has run app.desktop.main are
 * queued and flushed once that call succeeds. Browser and bridge callbacks arrive off the UI
 * thread, so most handlers marshal through InvokeAsyncIfActive. Setters that call
 * RefreshSystemMenu keep the menu states built in CreateMenu in step with the web app.
 */
using System;
using CefSharp;
using CefSharp.WinForms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Forms.Integration;
using Desktop.Properties;
using Desktop.WebViewHandlers;
using MahApps.Metro.Controls;
using Application = System.Windows.Application;
using DockPanel = System.Windows.Controls.DockPanel;
using Exception = System.Exception;
using Menu = System.Windows.Forms.Menu;
using MenuItem = System.Windows.Forms.MenuItem;
using Timer = System.Windows.Forms.Timer;

namespace Desktop
{
    /// <summary>
    /// Implements IKeyboardHandler so that key events from the browser reach OnPreKeyEvent, which
    /// shares the shortcut table with ProcessCmdKey.
    /// </summary>
    public class MainWindow : CustomForm, IKeyboardHandler
    {
        /// <summary>
        /// Static, so it is shared by every window. It holds the time of the last shortcut
        /// OnPreKeyEvent handled and drives its 500 ms suppression window. Because it starts at the
        /// time the type is first used, OnPreKeyEvent ignores shortcuts during the first half
        /// second after that.
        /// </summary>
        private static DateTime _lastKeyboardShortcut = DateTime.Now;

        /// <summary>
        /// Static, so saved dictionary words are pushed to the browser by the first window that
        /// initializes and skipped by every later window in the process.
        /// </summary>
        private static bool _dictionaryUpdated = false;

        /// <summary>
        /// Zoom is kept in the browser's zoom-level steps and clamped to the range -4 to 4 by the
        /// zoom handlers. The View menu disables Zoom In at MaxZoom and Zoom Out at MinZoom.
        /// </summary>
        private const int MaxZoom = 4;
        private const int MinZoom = -MaxZoom;

        /// <summary>
        /// Payload for WindowStateChanged. It carries the form and the state it left; the new state
        /// is the form's current WindowState.
        /// </summary>
        public class WindowStateChangedEventArgs : EventArgs
        {
            public Form Form { get; set; }
            public FormWindowState PreviousState { get; set; }
        }

        private string _foregroundObjectId;
        /// <summary>
        /// Set from the web app through SetForegroundObject. The setter refreshes the menu because
        /// the Find item is enabled only for a foreground object whose id is of thread type.
        /// </summary>
        public string ForegroundObjectId
        {
            get { return _foregroundObjectId; }
            private set
            {
                _foregroundObjectId = value;
                RefreshSystemMenu();
            }
        }

        private string _editorDocumentId;
        /// <summary>
        /// A non-null value enables Print, Undo, Redo and Toggle Conversation in CreateMenu. The
        /// web app sets it through the SetEditorDocument bridge callback.
        /// </summary>
        private string EditorDocumentId
        {
            get { return _editorDocumentId; }
            set
            {
                _editorDocumentId = value;
                RefreshSystemMenu();
            }
        }

        private bool _canUndo;
        /// <summary>
        /// Undo is enabled only when this is true and EditorDocumentId is non-null; both values
        /// come from the web app's local history callback.
        /// </summary>
        private bool CanUndo
        {
            get { return _canUndo; }
            set
            {
                _canUndo = value;
                RefreshSystemMenu();
            }
        }

        private bool _canRedo;
        private bool CanRedo
        {
            get { return _canRedo; }
            set
            {
                _canRedo = value;
                RefreshSystemMenu();
            }
        }

        private bool _alwaysShowSidebar;
        /// <summary>
        /// Mirrors the web app's sidebar setting, so the View menu checkmark follows it. Clicking
        /// the item asks the web app to toggle the setting rather than setting this field.
        /// </summary>
        private bool AlwaysShowSidebar
        {
            get { return _alwaysShowSidebar; }
            set
            {
                _alwaysShowSidebar = value;
                RefreshSystemMenu();
            }
        }

        /// <summary>
        /// Null while no account is signed in. Login and InitialDownload can change it, and
        /// MainWindow_FormClosing clears it, so most methods check it before use.
        /// </summary>
        public Syncer Syncer { get; private set; }
        private readonly ChromiumWebBrowser _webView;
        // Operations waiting on the bridge to become available.
        private readonly List<string> _jsOperationQueue;
        /// <summary>
        /// True only after app.desktop.main has succeeded for the current bridge. While false,
        /// ExecuteScriptAsync queues scripts and ExecuteScriptBlocking drops them. ShutDownBridge
        /// resets it.
        /// </summary>
        private bool _jsExecutionReady;

        /// <summary>
        /// These three values are passed to InitOptions on every bridge initialization, so a reload
        /// reopens the object this window was created for.
        /// </summary>
        private readonly string _objectId;
        private readonly string _secretPath;
        private readonly bool _openSignalsOnLoad;

        /// <summary>
        /// The wrapper is registered with the browser only once, in the constructor. LoadContent
        /// swaps its Instance, so the page keeps the same JavaScript object while the native target
        /// changes.
        /// </summary>
        private readonly NativeBridgeWrapper _bridge;

        private int _webViewZoomLevel;
        /// <summary>
        /// Integer copy of the browser zoom that RefreshZoomLevel reads back. It drives the enabled
        /// state of Zoom In, Zoom Out and Actual Size.
        /// </summary>
        private int WebViewZoomLevel
        {
            get { return _webViewZoomLevel; }
            set
            {
                _webViewZoomLevel = value;
                RefreshSystemMenu();
            }
        }

        /// <summary>
        /// Set while the load-error dialog is pending. FrameLoadEnd keeps the loading overlay
        /// visible while it is true; choosing Retry clears it.
        /// </summary>
        private bool _loadError;
        // Email and company id used when force-logging in due to having no account logged in.
        private string _email;
        private string _companyId;

        /// <summary>
        /// The title reported by the web app for the foreground object. Other windows read it to
        /// label this window in their Window menu. When empty, UpdateText falls back to the default
        /// title.
        /// </summary>
        private string _windowTitle;
        private string _windowSubtitle;

        /// <summary>
        /// Starts as Normal, the enum's default. MainWindow_Resize compares against it so
        /// WindowStateChanged fires only on real state changes.
        /// </summary>
        private FormWindowState _previousWindowState;
        public event EventHandler<WindowStateChangedEventArgs> WindowStateChanged;

        /// <summary>
        /// Maps a key combination, always including Control, to its handler. ProcessCmdKey uses it
        /// while native controls have focus and OnPreKeyEvent uses it while the browser has focus,
        /// so each shortcut works in both places.
        /// </summary>
        private readonly Dictionary<Keys, KeyboardShortcutHandler> _keyboardShortcuts = new Dictionary<Keys, KeyboardShortcutHandler>();
        private delegate void KeyboardShortcutHandler();

        /// <summary>
        /// A null syncer starts the sign-in flow. A non-null syncer shares an existing account, as
        /// CreateNewWindow does. No page loads until WebViewInitialized calls LoadContent.
        /// </summary>
        public MainWindow(Syncer syncer, string objectId = null, string secretPath = null, bool openSignalsOnLoad = false)
        {
            Syncer = syncer;
            if (Syncer != null)
            {
                // With no account, the menu buttons stay disabled until Login succeeds and enables
                // them.
                EnableMenuButtons();
            }
            _objectId = objectId;
            _secretPath = secretPath;
            _openSignalsOnLoad = openSignalsOnLoad;

            InitializeComponent();
            // Lets the form see key presses before its child controls, so ProcessCmdKey can catch
            // shortcuts while a native control has focus.
            KeyPreview = true;

            // Ctrl+N and Ctrl+T both open a new window.
            _keyboardShortcuts[Keys.N | Keys.Control] = CreateNewWindowCommandHandler;
            _keyboardShortcuts[Keys.T | Keys.Control] = CreateNewWindowCommandHandler;
            _keyboardShortcuts[Keys.W | Keys.Control] = CloseWindowCommandHandler;
            _keyboardShortcuts[Keys.J | Keys.Control] = ShowDevToolsCommandHandler;
            _keyboardShortcuts[Keys.D6 | Keys.Control] = SendDiagnosticReportCommandHandler;
            _keyboardShortcuts[Keys.D9 | Keys.Control] = ToggleShowConsoleCommandHandler;
            // The help handler has an event-handler signature, so a lambda adapts it to the
            // parameterless delegate type with null arguments.
            _keyboardShortcuts[Keys.F1 | Keys.Control] = () => { HelpMenu_ViewHelpClick(null, null); };
            _keyboardShortcuts[Keys.F5 | Keys.Control] = HardReloadCommandHandler;
            _keyboardShortcuts[Keys.D0 | Keys.Control] = ZoomResetCommandHandler;
            _keyboardShortcuts[Keys.Oemplus | Keys.Control] = ZoomInCommandHandler;
            _keyboardShortcuts[Keys.OemMinus | Keys.Control] = ZoomOutCommandHandler;

            _jsOperationQueue = new List<string>();
            _jsExecutionReady = false;

            _bridge = new NativeBridgeWrapper();

            // Created with no address, so nothing loads until the browser is initialized and
            // LoadContent chooses a URL.
            _webView = new ChromiumWebBrowser(null);
            _webView.LoadError += OnLoadError;
            _webView.FrameLoadEnd += (sender, args) =>
            {
                // The browser raises FrameLoadEnd off the UI thread. The overlay is hidden after
                // every frame load unless a load error is pending.
                InvokeAsyncIfActive(() =>
                {
                    loading.Visible = _loadError;
                });
            };
            // The browse whitelist is enforced only when an account is already signed in. Login
            // replaces this handler with enforcement on once a user signs in. LoginDelegate
            // receives a User, or null on failure.
            _webView.RequestHandler = new RequestHandler(this)
            {
                LoginDelegate = Login,
                EnforceBrowseWhitelist = syncer != null,
            };
            // Popups are vetted and opened by the shared WebDialogManager rather than by this
            // window.
            _webView.LifeSpanHandler = new LifeSpanHandler(this)
            {
                OpenLinkDelegate = OpenLink,
                ShouldOpenPopupDelegate = WebDialogManager.Instance.ShouldOpenWebDialog,
                OpenPopupDelegate = WebDialogManager.Instance.OpenWebDialog,
            };
            _webView.IsBrowserInitializedChanged += WebViewInitialized;
            _webView.MenuHandler = new MenuHandler(ShowContextMenu);
            _webView.KeyboardHandler = this;
            _webView.Dock = DockStyle.Fill;
            // Exposes _bridge to the page as desktopNativeBridge. The page calls native code
            // through it, and its delegates route back into this window.
            _webView.RegisterAsyncJsObject("desktopNativeBridge", _bridge, true);

            panel.BackColor = Color.White;
            loading.BackColor = Color.White;
            // The loading overlay is a WPF ElementHost holding an active ProgressRing 64 units
            // wide. It is shown during the first download, during retries and while a load error
            // is pending.
            loading.Child = new DockPanel()
            {
                Children =
                {
                    new ProgressRing()
                    {
                        Width = 64,
                        Height = 64,
                        IsActive = true
                    }
                }
            };

            // The browser fills the panel. The overlay sits above the panel because
            // InitializeComponent adds it first.
            panel.Controls.Add(_webView);

            if (Build.IsDevBuild()) {
                Icon = Resources.DevIcon;
            }
            Resize += MainWindow_Resize;
        }

        /// <summary>
        /// Resize also fires for plain size changes, so this raises WindowStateChanged only when
        /// WindowState differs from the last state seen. Example: maximizing a normal window
        /// reports PreviousState as Normal, and later resizes of the maximized window raise
        /// nothing.
        /// </summary>
        private void MainWindow_Resize(object sender, EventArgs e)
        {
            if (_previousWindowState == WindowState)
                return;

            var args = new WindowStateChangedEventArgs
            {
                Form = this,
                PreviousState = _previousWindowState,
            };

            // Recorded before the handler runs, so a handler that changes the window state
            // triggers a nested Resize that compares against the new state and does not report the
            // same change twice.
            _previousWindowState = WindowState;

            // Create a copy (in case during the call), and then pass it along
            var handler = WindowStateChanged;
            if (handler != null)
                handler(this, args);
        }

        public string UserId
        {
            // Null when no account is attached to this window.
            get
            {
                if (Syncer == null)
                {
                    return null;
                }

                return Syncer.User.UserId;
            }
        }

        /// <summary>
        /// Used only by LoadContent's sign-in branch, which turns the values into email and
        /// company_id query parameters. They stay set for later sign-in loads.
        /// </summary>
        public void SetLoginParams(string email, string companyId)
        {
            _email = email;
            _companyId = companyId;
        }

        /// <summary>
        /// Queues the action on the application's dispatcher and returns at once, so it can be
        /// called from CEF and thread-pool threads. The disposed check runs when the action
        /// executes, so anything queued before the window closed is silently dropped, and callers
        /// cannot tell whether it ran.
        /// </summary>
        private void InvokeAsyncIfActive(Action action)
        {
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                if (Disposing || IsDisposed)
                {
                    Logging.Info("Dropping action, window is being disposed.");
                    return;
                }
                action();
            });
        }

        /// <summary>
        /// The company name is fetched on the thread pool, and the result is applied on the
        /// dispatcher, which may happen after the window has closed.
        /// </summary>
        private async void SetWindowSubtitle()
        {
            await Task.Run(() =>
            {
                var companyName = Syncer.GetCompanyName();
                InvokeAsyncIfActive(() =>
                {
                    _windowSubtitle = companyName;
                    UpdateText();
                });
            });
        }

        private void UpdateText()
        {
            // An empty title falls back to the app's default name, with a Dev variant on dev builds.
            var title = string.IsNullOrEmpty(this._windowTitle) ? (Build.IsDevBuild() ? "Quip - Dev" : "Quip") : this._windowTitle;
            // The company subtitle appears only when more than one account is signed in. Example:
            // title "Plan", subtitle "Sales" and two accounts give "Plan - Sales"; with one
            // account the text is just "Plan".
            var subtitle = Accounts.Instance.Users.Count > 1 ? this._windowSubtitle : "";
            Text = string.IsNullOrEmpty(subtitle) ?
               title :
               string.Format("{0} - {1}", title, subtitle);
        }

        /// <summary>
        /// IsBrowserInitializedChanged arrives off the UI thread, so the work runs on the
        /// dispatcher. The page is loaded only if the browser really reports itself initialized.
        /// </summary>
        private void WebViewInitialized(object sender, IsBrowserInitializedChangedEventArgs e)
        {
            InvokeAsyncIfActive(() =>
            {
                UpdateDictionary();

                // Shrinks the control by one pixel and restores it, causing two size changes on
                // the browser control after it initializes.
                var width = _webView.Width;
                _webView.Width = width - 1;
                _webView.Width = width;

                if (_webView.IsBrowserInitialized)
                {
                    LoadContent(true);
                }
                else
                {
                    Logging.Warn("WebViewInitialized received, but view is still not initialized");
                }
            });
        }

        /// <summary>
        /// Must run on the main thread. The words list is created and saved even when the words
        /// were already pushed, because AddWordToDictionary appends to it and needs it to be
        /// non-null.
        /// </summary>
        private void UpdateDictionary()
        {
            Check.MainThread();

            if (Settings.Default.DictionaryWords == null)
            {
                Settings.Default.DictionaryWords = new List<String>();
                Settings.Default.Save();
            }

            if (_dictionaryUpdated)
            {
                return;
            }

            // Set before the loop, so only the first initialized window in the process pushes the
            // saved words to the browser.
            _dictionaryUpdated = true;
            foreach (var word in Settings.Default.DictionaryWords)
            {
                _webView.AddWordToDictionary(word);
            }
        }

        /// <summary>
        /// Adds the word to the live browser and also persists it, so UpdateDictionary loads it
        /// again in later runs. It relies on UpdateDictionary having created the list first.
        /// </summary>
        private void AddWordToDictionary(string word)
        {
            Check.MainThread();
            _webView.AddWordToDictionary(word);
            Settings.Default.DictionaryWords.Add(word);
            Settings.Default.Save();
        }

        /// <summary>
        /// Detaches this window's delegates from the current bridge so it can no longer call back
        /// into this window. It then marks script execution as not ready, so new scripts queue, and
        /// clears Instance. LoadContent calls it before creating a new bridge, and closing calls it
        /// as well.
        /// </summary>
        private void ShutDownBridge()
        {
            Check.MainThread();
            if (_bridge.Instance != null)
            {
                _bridge.Instance.InitializeDelegate = null;
                _bridge.Instance.ToJsMessageDelegate = null;
                _bridge.Instance.WebSocketMessageDelegate = null;
                _bridge.Instance.SignOutDelegate = null;
                _bridge.Instance.SetForegroundObjectDelegate = null;
                _bridge.Instance.SetEditorDocumentDelegate = null;
                _bridge.Instance.LocalHistoryStateChangeDelegate = null;
                _bridge.Instance.AlwaysShowSidebarChangeDelegate = null;
                _bridge.Instance.OpenLinkDelegate = null;
                _bridge.Instance.ExportToFileDelegate = null;
                _bridge.Instance.PrintDocumentDelegate = null;
                _bridge.Instance.ImportFileDelegate = null;
                _bridge.Instance.DownloadFileDelegate = null;
                _bridge.Instance.OpenWindowDelegate = null;
                _bridge.Instance.TranslateDelegate = null;
                _bridge.Instance.UpdateWithHandlerChangesDelegate = null;
                _bridge.Instance.SwitchAccountDelegate = null;
                _bridge.Instance.PasteDelegate = null;
                _bridge.Instance.UpdateLinkedAccountDelegate = null;

                _jsExecutionReady = false;
                _bridge.Instance = null;
            }
        }

        /// <summary>
        /// Called by the request handler with the signed-in user, or with null when sign-in failed.
        /// A non-OK status from InitializeSyncer is handed to the controller, and the window is
        /// left as it is.
        /// </summary>
        private void Login(User user)
        {
            Check.MainThread();

            if (user != null)
            {
                var initStatus = ApplicationController.Instance.InitializeSyncer(user);
                if (initStatus != ApplicationBridge.InitStatus.OK)
                {
                    ApplicationController.Instance.HandleSyncerInitError(user, initStatus);
                    return;
                }
                // Once a user is signed in, navigation is restricted by the browse whitelist,
                // replacing the unrestricted handler used on the sign-in page.
                _webView.RequestHandler = new RequestHandler(this)
                {
                    LoginDelegate = Login,
                    EnforceBrowseWhitelist = true,
                };
                // The Syncer is fetched from the controller rather than created here, so windows
                // for the same user share it. LoadContent(true) then runs the first-download or
                // app branch.
                Syncer = ApplicationController.Instance.GetSyncerForUserId(user.UserId);
                EnableMenuButtons();
                LoadContent(true);
            }
            else
            {
                // Failure clears the Syncer and returns to the sign-in page before the error
                // dialog is shown.
                Syncer = null;
                _webView.Load(String.Format("{0}/account/desktop-login", Host.WebBaseUrl));
                var message = Localization._("We encountered an error signing you in to Quip. There may be a problem with your network connection, or there may be a temporary problem with with the Quip service.");
                MessageBox.Show(this, message, Localization._("Service Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void SetWebSocketMessageDelegate(NativeBridge bridge)
        {
            // Page messages go out over the socket of the Syncer that was current when LoadContent
            // ran.
            bridge.WebSocketMessageDelegate = Syncer.WebSocket.Send;
        }

        private void LoadContent(bool firstLoad)
        {
            // Queued scripts were meant for the page that is about to be replaced, so they are
            // discarded before any new load starts.
            Check.MainThread();

            _jsOperationQueue.Clear();
            if (Syncer != null)
            {
                if (Syncer.DatabaseIsEmpty())
                {
                    // With no local data, InitialDownload fetches the inbox first and then calls
                    // LoadContent again.
                    InitialDownload();
                }
                else
                {
                    // The old bridge is detached before its replacement is created, so stale
                    // callbacks cannot reach this window and _jsExecutionReady is false until the
                    // new page runs app.desktop.main.
                    ShutDownBridge();
                    // Set before Load so the app's resources are served through this Syncer.
                    _webView.ResourceHandlerFactory = new ResourceHandlerFactory(Syncer);
                    // Reading Handle creates the window handle if it does not exist yet. The new
                    // bridge receives it along with this window's delegates below.
                    _bridge.Instance = Syncer.CreateNativeBridge(Handle);
                    _bridge.Instance.InitializeDelegate = NativeBridgeInitialized;
                    _bridge.Instance.ToJsMessageDelegate = ToJsMessage;
                    SetWebSocketMessageDelegate(_bridge.Instance);
                    _bridge.Instance.SignOutDelegate = SignOut;
                    _bridge.Instance.SetForegroundObjectDelegate = SetForegroundObject;
                    _bridge.Instance.SetEditorDocumentDelegate = SetEditorDocument;
                    _bridge.Instance.LocalHistoryStateChangeDelegate = LocalHistoryStateChange;
                    _bridge.Instance.AlwaysShowSidebarChangeDelegate = AlwaysShowSidebarChange;
                    _bridge.Instance.OpenLinkDelegate = OpenLink;
                    _bridge.Instance.ExportToFileDelegate = ExportToFile;
                    _bridge.Instance.PrintDocumentDelegate = PrintDocument;
                    _bridge.Instance.ImportFileDelegate = ImportFile;
                    _bridge.Instance.DownloadFileDelegate = DownloadFile;
                    _bridge.Instance.OpenWindowDelegate = OpenNewWindow;
                    _bridge.Instance.TranslateDelegate = Localization._;
                    _bridge.Instance.UpdateWithHandlerChangesDelegate = UpdateWithHandlerChanges;
                    _bridge.Instance.SwitchAccountDelegate = ApplicationController.Instance.SwitchAccount;
                    _bridge.Instance.PasteDelegate = Paste;
                    _bridge.Instance.UpdateLinkedAccountDelegate = ApplicationController.Instance.SyncerUpdateLinkedAccount;
                    _bridge.Instance.WarnDatabaseWriteErrorDelegate = ApplicationController.Instance.HandleSyncerDatabaseWriteError;
                    
                    SetWindowSubtitle();
                    // The app is loaded only after every delegate is attached, so the page's first
                    // bridge calls reach a fully wired window.
                    _webView.Load(Host.ReactAppUrl);
                    // An inactive Syncer is activated. One already active, for example one shared
                    // with another window, only enters the foreground, and firstLoad is passed
                    // along.
                    if (!Syncer.Active)
                    {
                        Syncer.BecomeActive();
                    }
                    else
                    {
                        Syncer.EnterForeground(firstLoad);
                    }
                }
            }
            else
            {
                // Sign-in page, carrying the email and company_id from SetLoginParams when they
                // are set. For example, with only an email set, only that one parameter is added.
                var parameters = new Dictionary<string, string>();
                
                if (_email != null)
                {
                    parameters["email"] = _email;
                }
                if (_companyId != null)
                {
                   parameters["company_id"] = _companyId;
                }
                
                var relativeUrl = Strings.AddQueryString("/account/desktop-login", parameters);
                _webView.Load(String.Format("{0}{1}", Host.WebBaseUrl, relativeUrl));
            }
        }

        /// <summary>
        /// A bridge callback from a non-UI thread. BeginInvoke posts the window creation to this
        /// form's thread and returns at once.
        /// </summary>
        private void OpenNewWindow(string objectId, string secretPath)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                CreateNewWindow(objectId, secretPath);
            }));
        }

        private void Paste()
        {
            InvokeAsyncIfActive(() =>
            {
                _webView.Paste();
            });
        }

        /// <summary>
        /// Replays the Syncer's last unsaved-changes message to the page as a non-blocking script.
        /// It is called only after the bridge has become ready.
        /// </summary>
        private void InitializeUnsavedChangesData()
        {
            if (Syncer.LastUnsavedChangesData != null)
            {
                ToJsMessage(Syncer.LastUnsavedChangesData, false);
            }
        }

        /// <summary>
        /// The bridge calls this once the page side is ready. Init options are computed on the
        /// thread pool. app.desktop.main then runs on the dispatcher inside executeClosure; the
        /// doubled braces in the format string produce literal braces, and the options text
        /// replaces {0}. Only a successful result marks execution ready. On failure, scripts keep
        /// queueing.
        /// </summary>
        private async void NativeBridgeInitialized()
        {
            await Task.Run(() =>
            {
                if (Disposing || IsDisposed)
                {
                    return;
                }

                // Reads _bridge.Instance on a pool thread; the disposed check above only guards
                // against a closed window.
                var initOptions = _bridge.Instance.InitOptions(_objectId, _secretPath, _openSignalsOnLoad, Host.ElementsBaseHost);

                InvokeAsyncIfActive(() =>
                {
                    Logging.Info("DesktopBridgeInitialized: " + _jsOperationQueue.Count + " queued JavaScript updates");

                    var script = string.Format("platform.native.bridge.executeClosure(function() {{app.desktop.main({0})}})", initOptions);
                    _webView.EvaluateScriptAsync(script).ContinueWith((t) =>
                    {
                        InvokeAsyncIfActive(() =>
                        {
                            if (!t.IsFaulted && t.Result.Success)
                            {
                                // Set before the flush so that later ExecuteScriptAsync calls go
                                // straight to the browser instead of the queue. The queued scripts
                                // then run in the order they were added.
                                _jsExecutionReady = true;
                                foreach (var js in _jsOperationQueue)
                                {
                                    _webView.ExecuteScriptAsync(js);
                                }
                                _jsOperationQueue.Clear();
                                // Linked-account data and unsaved changes are sent only after the
                                // app has started, so the page can receive them.
                                ApplicationController.Instance.InitializeLinkedAccountData(this);
                                InitializeUnsavedChangesData();
                            }
                            else
                            {
                                Logging.Exception(new Exception("Failed to execute app.desktop.main! This is really bad."));
                            }
                        });
                    });
                });
            });
        }

        /// <summary>
        /// The controller prompts for sign-out of this window's user and decides whether the
        /// database is deleted.
        /// </summary>
        private void SignOut(bool deleteDatabase)
        {
            ApplicationController.Instance.SignOutPrompt(UserId, deleteDatabase);
        }

        private void SetForegroundObject(string id, string title)
        {
            InvokeAsyncIfActive(() =>
            {
                // Computed before the property changes. Notifications are dismissed only when the
                // object actually changes to a non-null id, so repeated reports of the same object
                // leave notifications alone.
                bool switchedObject = ForegroundObjectId != id;
                ForegroundObjectId = id;
                _windowTitle = title;
                UpdateText();

                if (id != null)
                {
                    if (switchedObject)
                    {
                        ApplicationController.Instance.DismissNotificationsFor(id);
                    }
                }

                // Runs for null ids as well, so the controller and saved window state always
                // follow the web app's current object.
                ApplicationController.Instance.SetForegroundObject(id, title);
                ApplicationController.Instance.SaveWindowState();
            });
        }

        private void SetEditorDocument(string id)
        {
            InvokeAsyncIfActive(() =>
            {
                // Bridge callbacks arrive off the UI thread, so the setter and its menu refresh
                // run on the dispatcher.
                EditorDocumentId = id;
            });
        }

        private void LocalHistoryStateChange(bool canUndo, bool canRedo)
        {
            InvokeAsyncIfActive(() =>
            {
                // Both values are updated together on the dispatcher, so the menu refreshes twice
                // but ends up consistent.
                CanUndo = canUndo;
                CanRedo = canRedo;
            });
        }

        private void AlwaysShowSidebarChange(bool alwaysShowSidebar)
        {
            InvokeAsyncIfActive(() =>
            {
                AlwaysShowSidebar = alwaysShowSidebar;
            });
        }

        /// <summary>
        /// Shows the overlay and awaits the inbox update. Because the method starts on the main
        /// thread, it resumes there. The Syncer checks guard against it being cleared while the
        /// download runs.
        /// </summary>
        private async void InitialDownload()
        {
            Check.MainThread();
            loading.Visible = true;
            
            var success = await Syncer.UpdateInbox();
            if (success)
            {
                if (Syncer != null)
                {
                    Syncer.EnterForeground(false);
                    // After a successful download, LoadContent(false) takes the app branch when
                    // the database is no longer empty.
                    LoadContent(false);
                }
            }
            else if (Syncer != null && Syncer.DatabaseIsEmpty())
            {
                var message = Localization._("We could not download your Quip documents at this time. There may be an issue with your internet connection, or there may be a temporary problem with the Quip service.");
                var result = MessageBox.Show(this, message, Localization._("Service Error"), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                if (result == DialogResult.Retry)
                {
                    // Retry calls this method again, showing the overlay and starting a new
                    // download. Cancel signs the account out.
                    InitialDownload();
                }
                else
                {
                    ApplicationController.Instance.SignOut(false);
                }
            }
            else
            {
                // The download failed but local data exists, so the app loads from that data.
                LoadContent(false);
            }
        }

        private void OnLoadError(object sender, LoadErrorEventArgs e)
        {
            InvokeAsyncIfActive(() =>
            {
                // For the login-complete URL, everything after the first question mark is replaced
                // before logging, so its query is never written to the log. Example: "path?a=b" is
                // logged as "path?REDACTED".
                var url = e.FailedUrl;
                if (Urls.IsLoginCompleteUrl(e.FailedUrl))
                {
                    url = url.Split('?')[0] + "?REDACTED";
                }
                Logging.Error(string.Format("MainWindow.OnLoadError('{0}', {1}, '{2}')", url, e.ErrorCode, e.ErrorText));

                loading.Visible = true;
                // Aborted: This error appears to be triggered by failed
                // login.
                if (e.ErrorCode == CefErrorCode.Aborted)
                {
                    // An aborted load of the login-complete URL keeps the overlay up, since Login
                    // will load content next. Any other aborted load hides the overlay and shows
                    // no dialog.
                    if (!Urls.IsLoginCompleteUrl(e.FailedUrl))
                    {
                        loading.Visible = false;
                    }
                    return;
                }

                _loadError = true;

                var message = Localization._("We encountered an error signing you in to Quip. There may be a problem with your network connection, or there may be a temporary error with the service.");
                var result = MessageBox.Show(this, message, Localization._("Service Error"), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                // Retry clears the error flag and reloads as a first load. Cancel closes only this
                // window when any account exists, and otherwise exits the application.
                if (result == DialogResult.Retry)
                {
                    _loadError = false;
                    loading.Visible = true;
                    LoadContent(true);
                }
                else
                {
                    if (Accounts.Instance.Users.Count > 0)
                    {
                        Close();
                    }
                    else
                    {
                        ApplicationController.Instance.Exit();
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing without a signed-in account. The new window shares this Syncer, takes this
        /// window's normal size (RestoreBounds when maximized or minimized), and is placed 30 by 30
        /// device-independent units down and right, converted to pixels for this window's screen.
        /// </summary>
        public void CreateNewWindow(string objectId = null, string secretPath = null)
        {
            if (Syncer == null)
            {
                return;
            }

            var offset = Scaling.Dp2Px(new Size(30, 30), this);

            var window = new MainWindow(Syncer, objectId, secretPath, false)
            {
                Size = WindowState == FormWindowState.Normal ? Size : RestoreBounds.Size,
                StartPosition = FormStartPosition.Manual,
                Location = new Point(Location.X + offset.Width, Location.Y + offset.Height),
            };
            ApplicationController.Instance.NewWindow(window);
        }

        private void UpdateWithHandlerChanges(string js)
        {
            // The bridge calls this off the UI thread. The script goes to the controller with this
            // window as its source.
            BeginInvoke((MethodInvoker)(() =>
            {
                ApplicationController.Instance.UpdateFromHandler(js, this);
            }));
        }

        /// <summary>
        /// Goes through ToJsMessageDelegate, which LoadContent points at ToJsMessage, so js is
        /// base64 text that is decoded and run without blocking. It is dropped when the bridge has
        /// been shut down.
        /// </summary>
        public void UpdateFromHandler(string js)
        {
            if (_bridge.Instance != null)
            {
                _bridge.Instance.ToJsMessageDelegate(js, false);
            }
        }

        /// <summary>
        /// Called by the browser's menu handler. Every value is copied out of parameters before
        /// work is posted to the UI thread, so the posted code does not touch the parameters
        /// object.
        /// </summary>
        private void ShowContextMenu(IContextMenuParams parameters)
        {
            var position = Scaling.Cef2Px(new Point(parameters.XCoord, parameters.YCoord), this);
            var dictionarySuggestions = parameters.DictionarySuggestions;
            var misspelledWord = parameters.MisspelledWord;

            var hasSelection = !string.IsNullOrEmpty(parameters.SelectionText);

            var linkUrl = parameters.LinkUrl;
            var unfilteredLinkUrl = parameters.UnfilteredLinkUrl;
            var isEditable = parameters.IsEditable;
            Action<ContextMenu> addLinkButtons = null;
            if (!string.IsNullOrEmpty(linkUrl))
            {
                addLinkButtons = menu =>
                {
                    menu.MenuItems.Add(new MenuItem(Localization._("Open Link"), ((sender, args) => OpenLink(linkUrl))));
                    menu.MenuItems.Add(new MenuItem(Localization._("Copy Link Address"), (sender, args) => IoUtils.ClipboardSetText(this, unfilteredLinkUrl ?? linkUrl)));
                };
            }

            // No menu is shown when the click is on read-only content with no link and no
            // selection.
            if (!isEditable && addLinkButtons == null && !hasSelection)
            {
                return;
            }

            BeginInvoke((MethodInvoker)(() =>
            {
                var menu = new ContextMenu();

                if (addLinkButtons != null)
                {
                    addLinkButtons(menu);
                }

                if (isEditable || hasSelection)
                {
                    // A separator is added only if the link items are already present.
                    if (menu.MenuItems.Count > 0)
                    {
                        menu.MenuItems.Add("-");
                    }
                    // Cut needs both a selection and an editable target, Copy needs only a
                    // selection, and Paste and Select All need only an editable target.
                    menu.MenuItems.Add(new MenuItem(Localization._("Cut [menu bar item]"), (sender, args) => _webView.Cut(), Shortcut.CtrlX)
                    {
                        Enabled = hasSelection && isEditable
                    });
                    menu.MenuItems.Add(new MenuItem(Localization._("Copy [menu bar item]"), (sender, args) => _webView.Copy(), Shortcut.CtrlC)
                    {
                        Enabled = hasSelection
                    });
                    menu.MenuItems.Add(new MenuItem(Localization._("Paste [menu bar item]"), (sender, args) => _webView.Paste(), Shortcut.CtrlV)
                    {
                        Enabled = isEditable
                    });
                    menu.MenuItems.Add("-");
                    menu.MenuItems.Add(new MenuItem(Localization._("Select All [menu bar item]"), (sender, args) => _webView.SelectAll(), Shortcut.CtrlA)
                    {
                        Enabled = isEditable
                    });

                // This block sits inside the editable-or-selection check, so spelling suggestions
                // appear only in that case.
                if (!string.IsNullOrEmpty(misspelledWord))
                {
                    menu.MenuItems.Add("-");

                    // A separate handler is built for each suggestion, so each menu item replaces
                    // the misspelling with its own text.
                    Func<string, EventHandler> createHandler = suggestion => (sender, args) => _webView.ReplaceMisspelling(suggestion);
                    foreach (var suggestion in dictionarySuggestions)
                    {
                        menu.MenuItems.Add(new MenuItem(suggestion, createHandler(suggestion)));
                    }
                    // The separator after the suggestions is skipped when there are none, so "Add
                    // To Dictionary" follows the first separator directly.
                    if (dictionarySuggestions.Count > 0)
                    {
                        menu.MenuItems.Add("-");
                    }
                    menu.MenuItems.Add(new MenuItem(Localization._("Add To Dictionary [menu bar item]"),
                                                    (sender, args) => AddWordToDictionary(misspelledWord)));
                }
                }

                // The menu is assigned to the form and shown at the click position, converted from
                // browser coordinates to pixels for this window.
                ContextMenu = menu;
                ContextMenu.Show(this, position);
            }));
        }

        /// <summary>
        /// Builds one top-level menu on request. Enabled and Checked values are computed from the
        /// state fields at build time, which is why their setters call RefreshSystemMenu. The text
        /// after a tab is the shortcut label shown at the right of the item.
        /// </summary>
        protected override ContextMenu CreateMenu(Menus menu)
        {
            var contextMenu = new ContextMenu();
            switch (menu)
            {
                case Menus.File:
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("New Document [menu bar item]") + "\tCtrl+Alt+N", FileMenu_NewDocumentClick));
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("New Message [menu bar item]") + "\tCtrl+Alt+M", FileMenu_NewMessageClick));
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Import… [menu bar item]"), FileMenu_ImportClick));
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Print [menu bar item]") + "\tCtrl+P", FileMenu_PrintClick)
                    {
                        Enabled = (EditorDocumentId != null),
                    });
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Exit [menu bar item]"), FileMenu_ExitClick));
                    break;
                case Menus.Edit:
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Undo [menu bar item]") + "\tCtrl+Z", EditMenu_UndoClick)
                    {
                        Enabled = (EditorDocumentId != null) && CanUndo,
                    });
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Redo [menu bar item]") + "\tCtrl+Y", EditMenu_RedoClick)
                    {
                        Enabled = (EditorDocumentId != null) && CanRedo,
                    });
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Cut [menu bar item]") + "\tCtrl+X", EditMenu_CutClick));
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Copy [menu bar item]") + "\tCtrl+C", EditMenu_CopyClick));
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Paste [menu bar item]") + "\tCtrl+V", EditMenu_PasteClick));
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Select All [menu bar item]") + "\tCtrl+A", EditMenu_SelectAllClick));
                    contextMenu.MenuItems.Add("-");
                    // Find and its submenu are enabled only when the foreground object's id is of
                    // thread type.
                    var findItem = new MenuItem(Localization._("Find [menu bar item]"))
                    {
                        Enabled = (ForegroundObjectId != null) && (Ids.GetType(ForegroundObjectId) == Ids.THREAD),
                    };
                    contextMenu.MenuItems.Add(findItem);
                    findItem.MenuItems.Add(new MenuItem(Localization._("Find… [menu bar item]") + "\tCtrl+F", EditMenu_FindClick));
                    findItem.MenuItems.Add(new MenuItem(Localization._("Find Next [menu bar item]") + "\tCtrl+G", EditMenu_FindNextClick));
                    findItem.MenuItems.Add(new MenuItem(Localization._("Find Previous [menu bar item]") + "\tCtrl+Shift+G", EditMenu_FindPreviousClick));
                    findItem.MenuItems.Add(new MenuItem(Localization._("Use Selection for Find [menu bar item]") + "\tCtrl+E", EditMenu_FindSelectionClick));
                    contextMenu.MenuItems.Add("-");
                    // Checked reflects the saved setting; the change takes effect only after a
                    // restart, as MenuSpellCheckCommandHandler explains to the user.
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Spell Check [menu bar item]"), EditMenu_SpellCheckClick)
                    {
                        Checked = !Settings.Default.DisableSpellcheck,
                    });
                    break;
                case Menus.View:
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Refresh [menu bar item]") + "\tCtrl+R", ViewMenu_RefreshClick));
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Zoom In [menu bar item]") + "\tCtrl +", ViewMenu_ZoomInClick)
                    {
                        Enabled = (WebViewZoomLevel != MaxZoom),
                    });
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Zoom Out [menu bar item]") + "\tCtrl -", ViewMenu_ZoomOutClick)
                    {
                        Enabled = (WebViewZoomLevel != MinZoom),
                    });
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Actual Size [menu bar item]") + "\tCtrl+0", ViewMenu_ActualSizeClick)
                    {
                        Enabled = (WebViewZoomLevel != 0),
                    });
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Toggle Conversation [menu bar item]") + "\tCtrl+Alt+C", ViewMenu_ToggleConversationClick)
                    {
                        Enabled = (EditorDocumentId != null),
                    });
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Always Show Sidebar [menu bar item]"), ViewMenu_AlwaysShowSidebarClick)
                    {
                        Checked = AlwaysShowSidebar,
                    });
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Back [menu bar item]") + "\tCtrl+[", ViewMenu_BackClick));
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Updates [menu bar item]") + "\tCtrl+Shift+D", ViewMenu_UpdatesClick));
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Folders [menu bar item]") + "\tCtrl+Shift+A", ViewMenu_FoldersClick));
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Search… [menu bar item]") + "\tCtrl+Alt+O", ViewMenu_SearchClick));
                    break;
                case Menus.Window:
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("New Window [menu bar item]") + "\tCtrl+N", WindowMenu_NewWindowClick));
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Close [menu bar item]") + "\tAlt+F4", WindowMenu_CloseClick));
                    contextMenu.MenuItems.Add(new MenuItem("-")
                    {
                        Tag = DisableSystemMenuTag,
                    });
                    // Lists every open window and checks this one. A window with no title is shown
                    // with the Updates label, matching the fallback used for the empty title.
                    foreach (var window in ApplicationController.OpenWindows)
                    {
                        var title = string.IsNullOrEmpty(window._windowTitle) ? Localization._("Updates [menu bar item]") : window._windowTitle;
                        contextMenu.MenuItems.Add(new MenuItem(title, (sender, e) => window.Activate())
                        {
                            Checked = (window == this),
                            Tag = DisableSystemMenuTag,
                        });
                    }
                    break;
                case Menus.Help:
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("View Help [menu bar item]") + "\tCtrl+F1", HelpMenu_ViewHelpClick));
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Keyboard Shortcuts [menu bar item]") + "\tCtrl+/", HelpMenu_KeyboardShortcutsClick));
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Check for Updates… [menu bar item]"), HelpMenu_CheckForUpdatesClick));
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("Compatibility Mode [menu bar item]"), HelpMenu_CompatibilityModeClick)
                    {
                        Checked = Settings.Default.CompatibilityMode,
                    });
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem(Localization._("About Quip [menu bar item]"), HelpMenu_AboutQuipClick));
                    break;
                case Menus.Debug:
                    // Debug items are not localized. Several of them return early for end users in
                    // their handlers.
                    contextMenu.MenuItems.Add(new MenuItem("CSS Reload", DebugMenu_CssReloadClick));
                    contextMenu.MenuItems.Add(new MenuItem("Hard Reload\tCtrl+F5", DebugMenu_HardReloadClick));
                    contextMenu.MenuItems.Add(new MenuItem("Developer Tools\tCtrl+J", DebugMenu_DeveloperToolsClick));
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem("New Model Browser", DebugMenu_NewModelBrowserClick));
                    contextMenu.MenuItems.Add(new MenuItem("Component Lab", DebugMenu_ComponentLabClick));
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem("Use Local Server", DebugMenu_UseLocalServerClick)
                    {
                        Checked = Settings.Default.UseLocalServer,
                    });
                    contextMenu.MenuItems.Add(new MenuItem("Use Embedded Editor", DebugMenu_UseEmbeddedEditorClick)
                    {
                        Checked = Settings.Default.UseEmbeddedEditor,
                    });
                    contextMenu.MenuItems.Add(new MenuItem("Show Console\tCtrl+9", DebugMenu_ShowConsoleClick)
                    {
                        Checked = Settings.Default.ShowConsole,
                    });
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem("Send Diagnostic Report\tCtrl+6", DebugMenu_SendDiagnosticReportClick));
                    contextMenu.MenuItems.Add("-");
                    contextMenu.MenuItems.Add(new MenuItem("Crash Application", DebugMenu_CrashApplicationClick));
                    break;
            }
            return contextMenu;
        }

        private void FileMenu_NewDocumentClick(object sender, EventArgs e)
        {
            // Menu items that call InvokeJsKeyboardShortcut replay the key combination in the web
            // app, so the page performs the action as if the user had pressed the keys.
            InvokeJsKeyboardShortcut("n", NativeBridge.Modifiers.CmdAlt);
        }

        private void FileMenu_NewMessageClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("m", NativeBridge.Modifiers.CmdAlt);
        }

        private void FileMenu_ImportClick(object sender, EventArgs e)
        {
            // Passes the sentinel request id, so the import result is not reported back through
            // ImportedFile, and no folder is given.
            ImportFile(kKeepDownloaderAlive, null);
        }

        private void FileMenu_PrintClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("p", NativeBridge.Modifiers.Cmd);
        }

        private void FileMenu_ExitClick(object sender, EventArgs e)
        {
            ApplicationController.Instance.Exit();
        }

        private void EditMenu_UndoClick(object sender, EventArgs e)
        {
            // Sends a named operation with its numeric code to the web app and asserts that the
            // bridge accepted it.
            Check.True(_bridge.Instance.InvokeOp("UNDO", 63));
        }

        private void EditMenu_RedoClick(object sender, EventArgs e)
        {
            Check.True(_bridge.Instance.InvokeOp("REDO", 64));
        }

        private void EditMenu_CutClick(object sender, EventArgs e)
        {
            _webView.Cut();
        }

        private void EditMenu_CopyClick(object sender, EventArgs e)
        {
            _webView.Copy();
        }

        private void EditMenu_PasteClick(object sender, EventArgs e)
        {
            _webView.Paste();
        }

        private void EditMenu_SelectAllClick(object sender, EventArgs e)
        {
            _webView.SelectAll();
        }

        private void EditMenu_FindClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("f", NativeBridge.Modifiers.Cmd);
        }

        private void EditMenu_FindNextClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("g", NativeBridge.Modifiers.Cmd);
        }

        private void EditMenu_FindPreviousClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("g", NativeBridge.Modifiers.Cmd | NativeBridge.Modifiers.Shift);
        }

        private void EditMenu_FindSelectionClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("e", NativeBridge.Modifiers.Cmd);
        }

        private void EditMenu_SpellCheckClick(object sender, EventArgs e)
        {
            MenuSpellCheckCommandHandler();
        }

        private void ViewMenu_RefreshClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("r", NativeBridge.Modifiers.Cmd);
        }

        private void ViewMenu_ZoomInClick(object sender, EventArgs e)
        {
            ZoomInCommandHandler();
        }

        private void ViewMenu_ZoomOutClick(object sender, EventArgs e)
        {
            ZoomOutCommandHandler();
        }

        private void ViewMenu_ActualSizeClick(object sender, EventArgs e)
        {
            ZoomResetCommandHandler();
        }

        private void ViewMenu_ToggleConversationClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("c", NativeBridge.Modifiers.CmdAlt);
        }

        private void ViewMenu_AlwaysShowSidebarClick(object sender, EventArgs e)
        {
            // Asks the web app to toggle the sidebar setting; the new value returns through
            // AlwaysShowSidebarChange.
            Check.True(_bridge.Instance.InvokeOp("TOGGLE_ALWAYS_SHOW_SIDEBAR", 82));
        }

        private void ViewMenu_BackClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("[", NativeBridge.Modifiers.Cmd);
        }

        private void ViewMenu_UpdatesClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("d", NativeBridge.Modifiers.Cmd | NativeBridge.Modifiers.Shift);
        }

        private void ViewMenu_FoldersClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("a", NativeBridge.Modifiers.Cmd | NativeBridge.Modifiers.Shift);
        }

        private void ViewMenu_SearchClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("o", NativeBridge.Modifiers.CmdAlt);
        }

        private void WindowMenu_NewWindowClick(object sender, EventArgs e)
        {
            CreateNewWindow();
        }

        private void WindowMenu_CloseClick(object sender, EventArgs e)
        {
            Close();
        }

        private void HelpMenu_ViewHelpClick(object sender, EventArgs e)
        {
            OpenLink("http://www.support.example");
        }

        private void HelpMenu_KeyboardShortcutsClick(object sender, EventArgs e)
        {
            InvokeJsKeyboardShortcut("/", NativeBridge.Modifiers.Cmd);
        }

        private void HelpMenu_CheckForUpdatesClick(object sender, EventArgs e)
        {
            ApplicationController.Instance.CheckForUpdates(this);
        }

        private void HelpMenu_CompatibilityModeClick(object sender, EventArgs e)
        {
            CompatibilityModeCommandHandler();
        }

        private void HelpMenu_AboutQuipClick(object sender, EventArgs e)
        {
            // Opens the About dialog modally, owned by this window.
            new About(this).ShowDialog();
        }

        private void DebugMenu_CssReloadClick(object sender, EventArgs e)
        {
            // Runs directly in the browser, bypassing the executeClosure wrapper and the readiness
            // queue.
            _webView.ExecuteScriptAsync("css.reload()");
        }

        private void DebugMenu_HardReloadClick(object sender, EventArgs e)
        {
            HardReloadCommandHandler();
        }

        private void DebugMenu_DeveloperToolsClick(object sender, EventArgs e)
        {
            ShowDevToolsCommandHandler();
        }

        private void DebugMenu_NewModelBrowserClick(object sender, EventArgs e)
        {
            MessageBox.Show(this, "You're gonna wanna go ahead and implement this.", "Ya Burnt!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void DebugMenu_ComponentLabClick(object sender, EventArgs e)
        {
            MessageBox.Show(this, "You're gonna wanna go ahead and implement this.", "Ya Burnt!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void DebugMenu_UseLocalServerClick(object sender, EventArgs e)
        {
            ToggleLocalServerCommandHandler();
        }

        private void DebugMenu_UseEmbeddedEditorClick(object sender, EventArgs e)
        {
            ToggleEmbeddedEditorCommandHandler();
        }

        private void DebugMenu_ShowConsoleClick(object sender, EventArgs e)
        {
            ToggleShowConsoleCommandHandler();
        }

        private void DebugMenu_SendDiagnosticReportClick(object sender, EventArgs e)
        {
            SendDiagnosticReportCommandHandler();
        }

        private void DebugMenu_CrashApplicationClick(object sender, EventArgs e)
        {
            new CrashDialog().Show();
        }

        /// <summary>
        /// Needs a live bridge: _bridge.Instance is null before LoadContent takes its app branch
        /// and after ShutDownBridge.
        /// </summary>
        private void InvokeJsKeyboardShortcut(string key, NativeBridge.Modifiers modifiers)
        {
            _bridge.Instance.InvokeJsKeyboardShortcut(key, modifiers);
        }

        /// <summary>
        /// Requests a PDF conversion with auto_print set, writes the PDF to the user's temp folder,
        /// and loads it in a second browser control added to the form. The result is reported back
        /// to the bridge by request id.
        /// </summary>
        private void PrintDocument(int requestId, string title, string documentId, string secretPath)
        {
            Logging.Info("Print: Starting printing of " + documentId);
            var authToken = Syncer == null ? null : Syncer.User.AuthToken;
            // Reports the outcome to the page when the bridge is still alive. It is also passed to
            // Api.ConvertToFileType along with the completed handler.
            Action<bool, string> printCallback = (success, errorMessage) =>
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Logging.Error(errorMessage);
                }

                if (_bridge.Instance != null)
                {
                    _bridge.Instance.PrintedDocument(requestId, success);
                }
            };

            if (authToken == null)
            {
                printCallback(false, "Invalid token");
                return;
            }

            var userId = Syncer.User.UserId;
            DownloadDataCompletedEventHandler completedCallback = (sender, e) =>
            {
                if (e.Cancelled || e.Error != null)
                {
                    printCallback(false, "Fetch error.");
                    return;
                }

                var result = e.Result;
                // The file is named after the document id, so printing the same document again
                // overwrites the earlier PDF.
                var tempPath = Path.Combine(IoUtils.GetTempFolderPath(userId), documentId + ".pdf");
                Logging.Data("Print: Pdf fetched successfully. Downloading to " + tempPath);
                File.WriteAllBytes(tempPath, result);
                InvokeAsyncIfActive(() =>
                {
                    var printView = new ChromiumWebBrowser(tempPath);
                    // The browser raises these events off the UI thread, so the print view is
                    // removed from the form through BeginInvoke after the result is reported; a
                    // view that failed to load has nothing to print and is disposed too.
                    printView.LoadError += (loadSender, loadArgs) =>
                    {
                        printCallback(false, "Print view load error");
                        BeginInvoke((MethodInvoker)(() =>
                        {
                            Controls.Remove(printView);
                            printView.Dispose();
                        }));
                    };
                    printView.FrameLoadEnd += (printSender, printArgs) =>
                    {
                        printCallback(true, null);
                        BeginInvoke((MethodInvoker)(() =>
                        {
                            Controls.Remove(printView);
                        }));
                    };
                    Controls.Add(printView);
                });
            };


            var parameters = new Dictionary<string, string> { { "auto_print", "1" } };
            Api.ConvertToFileType(authToken, "pdf", documentId, secretPath, parameters, completedCallback, printCallback);
        }

        private void OpenLink(string url)
        {
            InvokeAsyncIfActive(() =>
            {
                IoUtils.OpenLink(this, url);
            });
        }

        /// <summary>
        /// Checks the requested type, fetches the converted file, then asks where to save it. The
        /// result goes back to the page by request id through ExportedToFile when the bridge is
        /// still alive.
        /// </summary>
        private void ExportToFile(int requestId, string title, string filetype, string documentId, string secretPath, string tableId)
        {
            Action<bool, string> exportCallback = (success, errorMessage) =>
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Logging.Error("Export failed: " + errorMessage);
                }

                if (_bridge.Instance != null)
                {
                    _bridge.Instance.ExportedToFile(requestId, success);
                }
            };

            // Only these six types are exported; a null or other type is reported as a failure
            // with no network request.
            var validExportTypes = new List<string> { "docx", "pdf", "xlsx", "csv", "html", "tex" };
            if (filetype == null ||
                !validExportTypes.Contains(filetype))
            {
                exportCallback(false, "Export to file failed, invalid filetype.");
                return;
            }
            Logging.Info("Starting export " + documentId + " into " + filetype);
            var authToken = Syncer == null ? null : Syncer.User.AuthToken;

            if (authToken == null)
            {
                exportCallback(false, "Export failed, invalid token.");
                return;
            }
            
            DownloadDataCompletedEventHandler completedCallback = (sender, e) =>
            {
                InvokeAsyncIfActive(() =>
                {
                    if (e.Cancelled || e.Error != null)
                    {
                        exportCallback(false, "Fetch error.");
                        return;
                    }

                    Logging.Data("Export fetched successfully");
                    var fileContents = e.Result;
                    // PDF is the default filter and also covers "pdf". Example: "csv" selects "CSV
                    // Files (*.csv)|*.csv" and makes csv the default extension.
                    var filter = "PDF Files (*.pdf)|*.pdf";
                    if (filetype.Equals("docx"))
                        filter = "Word Files (*.docx)|*.docx";
                    else if (filetype.Equals("xlsx"))
                        filter = "Excel Files (*.xlsx)|*.xlsx";
                    else if (filetype.Equals("csv"))
                        filter = "CSV Files (*.csv)|*.csv";
                    else if (filetype.Equals("html"))
                        filter = "HTML Files (*.html)|*.html";
                    else if (filetype.Equals("tex"))
                        filter = "LaTeX Files (*.tex)|*.tex";

                    using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog
                    {
                        Title = Localization._("Save the file"),
                        Filter = filter,
                        DefaultExt = filetype,
                        FileName = IoUtils.ValidFileName(title),
                        InitialDirectory = IoUtils.GetLastUserChosenDirectory(),
                    })
                    {
                        // The chosen folder is remembered for the next open or save dialog.
                        if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                        {
                            IoUtils.SetLastUserChosenDirectory(Path.GetDirectoryName(saveFileDialog.FileName));
                            Dialogs.SaveFile(this, saveFileDialog, fileContents);
                        }
                    }

                    // Reported as success once the dialog closes, whether or not a file was saved.
                    exportCallback(true, null);
                });
            };

            // The table id is passed through as given and may be null.
            var parameters = new Dictionary<string, string> { { "table_id", tableId } };
            Api.ConvertToFileType(authToken, filetype, documentId, secretPath, parameters, completedCallback, exportCallback);
        }

        /// <summary>
        /// Sentinel request id. The private ImportFile skips ImportedFile for it, while the public
        /// ImportFile sends it to the bridge.
        /// </summary>
        private const int kKeepDownloaderAlive = -1;
        /// <summary>
        /// Imports a file whose path is already known, with no target folder, showing the overlay
        /// until the callback runs. It reads Syncer.User directly, so it needs a signed-in account.
        /// </summary>
        public void ImportFile(string filePath)
        {
            if (Disposing || IsDisposed)
            {
                return;
            }
            loading.Visible = true;
            Action<byte[], string> importCallback = (responseBytes, errorMessage) =>
            {
                loading.Visible = false;
                // Any non-empty error message counts as a failure; the bridge still receives the
                // response bytes, which may be null.
                var importFailed = !string.IsNullOrEmpty(errorMessage);
                if (importFailed)
                {
                    Logging.Error("Import failure: " + errorMessage);
                }
                if (_bridge.Instance != null)
                {
                    _bridge.Instance.ImportedFile(kKeepDownloaderAlive, responseBytes, importFailed);
                }
            };

            Api.ImportFile(Syncer.User.AuthToken, filePath, null, importCallback);
        }

        /// <summary>
        /// Reached from the bridge and from the File menu. It checks for a token, then shows an
        /// open dialog on the form's thread and imports the chosen file into folderId. The outcome
        /// is reported to the page unless requestId is the sentinel.
        /// </summary>
        private void ImportFile(int requestId, string folderId)
        {
            if (Disposing || IsDisposed)
            {
                return;
            }
            Action<byte[], string> importCallback = (responseBytes, errorMessage) =>
            {
                var importFailed = !string.IsNullOrEmpty(errorMessage);
                if (importFailed)
                {
                    Logging.Error("Import failure: " + errorMessage);
                }
                if (_bridge.Instance != null && requestId != kKeepDownloaderAlive)
                {
                    _bridge.Instance.ImportedFile(requestId, responseBytes, importFailed);
                }
            };

            var authToken = Syncer == null ? null : Syncer.User.AuthToken;
            if (authToken == null)
            {
                importCallback(null, "Invalid auth token");
                return;
            }

            // Invoke runs the dialog synchronously on the form's thread, because bridge callbacks
            // arrive on other threads.
            Invoke((MethodInvoker)(() =>
            {
                // Example: extensions ".docx" and ".txt" give "*.docx; *.txt" as the pattern for
                // the Supported Files filter entry.
                var extensionPatterns = string.Join("; ", ApplicationController.ImportFileExtensions.Select(e => "*" + e));

                var filter = String.Format("Supported Files (Quip)|{0}|All files (*.*)|*.*", extensionPatterns);

                using (var openFileDialog = new OpenFileDialog
                {
                    Title = Localization._("Choose a file"),
                    CheckFileExists = true,
                    Filter = filter,
                    InitialDirectory = IoUtils.GetLastUserChosenDirectory(),
                })
                {
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        var filePath = openFileDialog.FileName;
                        IoUtils.SetLastUserChosenDirectory(Path.GetDirectoryName(filePath));
                        Api.ImportFile(authToken, filePath, folderId, importCallback);
                    }
                    else
                    {
                        // Cancelling reports null bytes with no error, so the page sees a
                        // non-failed import with no data.
                        importCallback(null, null); // Not really an error 
                    }
                }
            }));
        }

        public void OpenSignals()
        {
            // Sends a named operation with its numeric code to the web app; it needs a live bridge
            // and asserts success.
            Check.True(_bridge.Instance.InvokeOp("OPEN_SIGNALS_BELL", 78));
        }

        public void ToJsMessage(string pbliteBase64, bool blocking)
        {
            // The payload is base64-encoded UTF-8 script text. Blocking execution must be
            // requested from the UI thread.
            var script = Strings.FromBase64Utf8(pbliteBase64);
            if (blocking)
            {
                ExecuteScriptBlocking(script);
            }
            else
            {
                ExecuteScriptAsync(script);
            }
        }

        /// <summary>
        /// Test switch: when true, every blocking script gets a 10-second busy wait appended.
        /// </summary>
        public bool SlowBlocking = false;

        /// <summary>
        /// Must run on the UI thread and waits for the page to finish the script. Unlike
        /// ExecuteScriptAsync, it drops the script instead of queueing it when the bridge is not
        /// ready.
        /// </summary>
        private void ExecuteScriptBlocking(string script)
        {
            Check.True(!InvokeRequired);
            if (SlowBlocking)
            {
                const int delayMs = 10000;
                Logging.Info("Artificially increasing JS execution time by " + delayMs + "ms.");
                // Defines p, which spins until m milliseconds have passed. With p(10000) and the
                // five-second wait below, such scripts always take the timeout branch.
                script += "; function p(m) { " +
                          "var d = new Date(); " +
                          "var c = null; " +
                          "do { c = new Date(); } while (c - d < m); " +
                          "};";
                script += String.Format("p({0});", delayMs);
            }
            script = "platform.native.bridge.executeClosureBlocking(function() { " + script + " })";

            if (_webView.IsDisposed || _webView.Disposing)
            {
                return;
            }
            if (_bridge.Instance == null || !_jsExecutionReady)
            {
                Logging.Warn("Skipping blocking JS execution, bridge is not operational.");
                return;
            }
            
            var start = DateTime.Now;
            try
            {
                var task = _webView.EvaluateScriptAsync(script);
                const int timeoutS = 5;
                var timeout = TimeSpan.FromSeconds(timeoutS);
                try
                {
                    // On timeout the script keeps running in the page; this only stops waiting and
                    // logs.
                    if (!task.Wait(timeout))
                    {
                        // Raising an alert in CEF may cause problems if we don't control the behavior of the window.
                        Logging.Warn("Blocking JS took more than " + timeout.TotalSeconds + "s, bailing.");
                    }
                    else if (!task.Result.Success)
                    {
                        Logging.Error("Error executing blocking JS");
                    }
                }
                catch (AggregateException e)
                {
                    Logging.Error("Blocking JS threw: " + e.InnerExceptions);
                }
            }
            catch (Exception)
            {
                // This can happen due to races with stopping the Cef event loop.
                Logging.Warn("CEF is shutting down. Dropping update.");
            }
            Logging.Info("Blocking JS took " + (DateTime.Now - start).TotalSeconds + "s.");
        }

        /// <summary>
        /// Wraps the script in executeClosure and runs it on the dispatcher. Before the bridge is
        /// ready it is queued, to be flushed in order by NativeBridgeInitialized or discarded by
        /// the next LoadContent.
        /// </summary>
        private void ExecuteScriptAsync(string script)
        {
            script = "platform.native.bridge.executeClosure(function() { " + script + " })";
            InvokeAsyncIfActive(() =>
            {
                if (_webView.IsDisposed || _webView.Disposing)
                {
                    return;
                }
                if (_bridge.Instance == null || !_jsExecutionReady)
                {
                    _jsOperationQueue.Add(script);
                    return;
                }
                try
                {
                    _webView.ExecuteScriptAsync(script);
                }
                catch (Exception)
                {
                    // This can happen due to races with stopping the Cef event loop.
                    Logging.Warn("CEF is shutting down. Dropping update.");
                }
            });
        }

        /// <returns>A window handle to the dev tools window.</returns>
        private IntPtr GetDevToolsHwnd()
        {
            IntPtr hDevTools = IntPtr.Zero;
            // Walks every top-level window, keeping those owned by this process whose title
            // exactly equals the dev tools inspector title. It asserts that at most one matches
            // and returns zero when none exists yet.
            Win32.User32.EnumWindows((hWnd, lParam) =>
            {
                uint pid;
                Win32.User32.GetWindowThreadProcessId(hWnd, out pid);
                if (pid == System.Diagnostics.Process.GetCurrentProcess().Id)
                {
                    var title = Win32.User32.GetWindowText(hWnd);
                    if (title == "chrome-devtools://devtools/inspector.html")
                    {
                        Check.True(hDevTools == IntPtr.Zero);
                        hDevTools = hWnd;
                    }
                }
                return true;
            }, IntPtr.Zero);
            return hDevTools;
        }

        private void ShowDevToolsCommandHandler()
        {
            // Not available to end users.
            Check.MainThread();

            if (Accounts.IsEndUser())
            {
                return;
            }

            // https://code.google.com/p/chromiumembedded/issues/detail?id=797

            // - To position the dev tools window, we need to know its HWND. We can't get its HWND immediately since it
            //   is created asynchronously by CEF.

            // - To get its HWND, we need to use EnumWindows. All windows, though, have the same class name.

            // - The dev tools window should have a consistent title, though, so we can check for that specifically.
            //   Hackishly.

            // - If we were using Chromium 43.* (2.0.x Cef) we could use SetAsChild so that the two windows were paired
            //   properly.

            var hDevTools = GetDevToolsHwnd();
            _webView.ShowDevTools();
            // The window is positioned only when dev tools were not already open, so an existing
            // dev tools window keeps its current place.
            if (hDevTools == IntPtr.Zero)
            {
                ResizeDevTools();
            }
        }

        /// <summary>
        /// Places dev tools over the lower half of the app window. Example: bounds at (100, 50)
        /// sized 1200 by 800 give x 92, y 450, width 1217 and height 408. SWP_NOZORDER leaves the
        /// stacking order unchanged.
        /// </summary>
        private void ResizeDevTools()
        {
            var hDevTools = GetDevToolsHwnd();
            if (hDevTools != IntPtr.Zero)
            {
                // SetWindowPos is used to position the DevTools window relative to the app window.
                Win32.User32.SetWindowPos(hDevTools,
                                          IntPtr.Zero,
                                          Bounds.X - 8,
                                          Bounds.Y + Bounds.Height / 2,
                                          Bounds.Width + 17,
                                          Bounds.Height / 2 + 8,
                                          Win32.User32.SWP_NOZORDER
                    );
            }
            else
            {
                // The dev tools window is created asynchronously, so this checks again every 100
                // ms with a one-shot timer until the window appears.
                var dt = new DispatcherTimer(DispatcherPriority.Send);
                dt.Tick += (s, e) =>
                {
                    dt.Stop();
                    ResizeDevTools();
                };
                dt.Interval = TimeSpan.FromMilliseconds(100);
                dt.Start();
            }
        }

        private void CreateNewWindowCommandHandler()
        {
            CreateNewWindow();
        }

        private void CloseWindowCommandHandler()
        {
            // Shortcut handlers are posted through BeginInvoke; Invoke makes sure Close runs on
            // the form's thread.
            Invoke((MethodInvoker)(Close));
        }

        /// <summary>
        /// Static, so the dialogs have no owner window. The callback reuses the captured message
        /// variable for the result text.
        /// </summary>
        private static void SendDiagnosticReportCommandHandler()
        {
            var message = "Would you like to send a diagnostic report to Quip to help us diagnose your application's problems?";
            var result = MessageBox.Show(Localization._(message), Localization._("Upload"), MessageBoxButtons.OKCancel,
                                         MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                Action<string> callback = (error) =>
                {
                    if (string.IsNullOrEmpty(error))
                    {
                        message = "Your diagnostic report has been uploaded.";
                        MessageBox.Show(Localization._(message), Localization._("Quip"), MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                    }
                    else
                    {
                        message = "We could not upload your diagnostic report at this time. There may be a problem " +
                            "with your network connection, or there may be a temporary error with the Quip service. " +
                            "Please try again later.";
                        MessageBox.Show(Localization._(message), Localization._("Error"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                };
                ApplicationController.UploadDiagnostic(callback);
            }
        }

        private static void ToggleLocalServerCommandHandler()
        {
            if (Accounts.IsEndUser())
            {
                return;
            }
            // The list is reversed when the local server is off, so the prompt reads from the
            // current choice to the new one. Example: with the setting off, it says production to
            // local.
            var choices = new List<string> {"local", "production"};
            if (!Settings.Default.UseLocalServer)
            {
                choices.Reverse();
            }
            var message = "Switch servers from " + choices[0] + " to " + choices[1] + "?";
            message += "\n\nYou'll need to restart the app for changes to take effect. Retart now?";
            var dialogResult = MessageBox.Show(message, "Switch Servers", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (dialogResult == DialogResult.Cancel)
            {
                return;
            }
            // Cancel changes nothing. No saves the change for the next launch, and Yes saves it
            // and exits, leaving the user to start the app again.
            Settings.Default.UseLocalServer = !Settings.Default.UseLocalServer;
            Settings.Default.Save();
            if (dialogResult == DialogResult.No)
            {
                return;
            }
            ApplicationController.Instance.Exit();
        }

        private static void ToggleEmbeddedEditorCommandHandler()
        {
            if (Accounts.IsEndUser())
            {
                return;
            }
            // Same flow as the server toggle: choices are ordered from the current editor to the
            // other one, the setting is saved unless the user cancels, and Yes exits the app.
            var choices = new List<string> {"embedded", "server"};
            if (!Settings.Default.UseEmbeddedEditor)
            {
                choices.Reverse();
            }
            var message = "Switch editor from " + choices[0] + " to " + choices[1] + "?";
            message += "\n\nYou'll need to restart the app for changes to take effect. Retart now?";
            var dialogResult = MessageBox.Show(message, "Switch Resources", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (dialogResult == DialogResult.Cancel)
            {
                return;
            }
            Settings.Default.UseEmbeddedEditor = !Settings.Default.UseEmbeddedEditor;
            Settings.Default.Save();
            if (dialogResult == DialogResult.No)
            {
                return;
            }
            ApplicationController.Instance.Exit();
        }

        private static void ToggleShowConsoleCommandHandler()
        {
            if (Accounts.IsEndUser())
            {
                return;
            }
            // The prompt shows the current and new values as booleans; the setting is saved unless
            // the user cancels, and Yes exits the app.
            var message = "Switch console display from " + Settings.Default.ShowConsole + " to " + !Settings.Default.ShowConsole + "?";
            message += "\n\nYou'll need to restart the app for changes to take effect. Retart now?";
            var dialogResult = MessageBox.Show(message, "Console", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (dialogResult == DialogResult.Cancel)
            {
                return;
            }
            Settings.Default.ShowConsole = !Settings.Default.ShowConsole;
            Settings.Default.Save();
            if (dialogResult == DialogResult.No)
            {
                return;
            }
            ApplicationController.Instance.Exit();
        }

        private void CompatibilityModeCommandHandler()
        {
            // The setting is flipped and saved before asking, so answering No still applies it on
            // the next start.
            Settings.Default.CompatibilityMode = !Settings.Default.CompatibilityMode;
            Settings.Default.Save();
            var message = Localization._("You must restart Quip in order to change the compatibility mode settings.");
            message += "\n\n";
            message += Localization._("Would you like to restart now?");
            var dialogResult = MessageBox.Show(this, message, Localization._("Quip"), MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (dialogResult == DialogResult.Yes)
            {
                ApplicationController.Instance.RestartForAutoUpdate();
            }
        }

        private void HardReloadCommandHandler()
        {
            if (Accounts.IsEndUser())
            {
                return;
            }

            // Navigating to the same URL results in a soft reload, which excludes downloading
            // resources such as templates and such.
            Logging.Info("Reloading....");
            // Reload(true) bypasses the cache, so templates and other resources are fetched again.
            _webView.Reload(true);
        }

        /// <summary>
        /// Resets the browser to zoom level 0, then reads the level back so the menu reflects it.
        /// </summary>
        private async void ZoomResetCommandHandler()
        {
            _webView.SetZoomLevel(0);
            await RefreshZoomLevel();
        }

        private async void ZoomInCommandHandler()
        {
            var currentZoomLevel = await _webView.GetZoomLevelAsync();
            // Steps by one and clamps. Example: at level 4, Min(5, 4) keeps 4, and Zoom In stays
            // disabled.
            _webView.SetZoomLevel(Math.Min(currentZoomLevel + 1, MaxZoom));
            await RefreshZoomLevel();
        }

        private async void ZoomOutCommandHandler()
        {
            var currentZoomLevel = await _webView.GetZoomLevelAsync();
            _webView.SetZoomLevel(Math.Max(currentZoomLevel - 1, MinZoom));
            await RefreshZoomLevel();
        }

        private async Task RefreshZoomLevel()
        {
            // Reads the level back from the browser instead of trusting the value just set; the
            // cast to int drops any fraction.
            WebViewZoomLevel = (int) (await _webView.GetZoomLevelAsync());
        }


        private void MenuSpellCheckCommandHandler()
        {
            // The setting is flipped and saved before asking; a restart is needed for it to take
            // effect.
            Settings.Default.DisableSpellcheck = !Settings.Default.DisableSpellcheck;
            Settings.Default.Save();
            var message = Localization._("You must restart Quip in order to change the spell check settings.");
            message += "\n\n";
            message += Localization._("Would you like to restart now?");
            var dialogResult = MessageBox.Show(this, message, Localization._("Quip"), MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (dialogResult == DialogResult.Yes)
            {
                ApplicationController.Instance.RestartForAutoUpdate();
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Check for input mode keyboard shortcuts
            KeyboardShortcutHandler commandHandler;
            // Matches the exact key combination, so Ctrl+Shift+N does not match Ctrl+N. The
            // handler is posted to run after key processing, and the key is reported as handled.
            if (_keyboardShortcuts.TryGetValue(keyData, out commandHandler))
            {
                BeginInvoke((MethodInvoker)(() =>
                {
                    commandHandler();
                }));

                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            // Returning false leaves all key handling after the pre-key stage to the browser.
            return false;
        }

        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // Short circuit key handling. If JavaScript takes too long to process the previous key event by invoking
            // OnPreKeyEvent, we want to cancel the keyboard shortcuts to avoid processing them twice.
            var elapsed = DateTime.Now.Subtract(_lastKeyboardShortcut).TotalMilliseconds;
            // Within 500 ms of the last handled shortcut, every key is passed to the browser
            // unhandled, so a shortcut repeated during slow page handling is not run twice.
            if (elapsed < 500)
                return false;

            // Only Control on its own qualifies. The Windows key code is cast to Keys; for example
            // Ctrl+0 gives Keys.D0 with Control, which maps to ZoomResetCommandHandler.
            if (modifiers == CefEventFlags.ControlDown)
            {
                KeyboardShortcutHandler commandHandler;
                var keyData = Keys.Control | (Keys)windowsKeyCode;
                if (_keyboardShortcuts.TryGetValue(keyData, out commandHandler))
                {
                    _lastKeyboardShortcut = DateTime.Now;

                    BeginInvoke((MethodInvoker)(() =>
                    {
                        commandHandler();
                    }));
                    // Returning true stops the browser from also handling the shortcut key.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows a modal download window, centered on this window, for the blob URL built from the
        /// thread, secret path and hash. It needs a signed-in account.
        /// </summary>
        private void DownloadFile(string threadId, string secretPath, string hash, string fileName)
        {
            InvokeAsyncIfActive(() =>
            {
                var url = BlobDownloader.GetApiBlobUrl(threadId, secretPath, hash);
                using (var downloadWindow = new DownloadWindow(Syncer.User,
                                                               DeviceVersion.Instance().GetDeviceVersion(),
                                                               url,
                                                               fileName))
                {
                    downloadWindow.StartPosition = FormStartPosition.CenterParent;
                    downloadWindow.ShowDialog(this);
                }
            });
        }

        public void DownloadFileUri(string url)
        {
            InvokeAsyncIfActive(() =>
            {
                var uri = new Uri(url);
                // The file name comes from the "name" query parameter. The path is placed under
                // "/2" on the API host, and the rest of the query is dropped. Example: a path
                // "/blob/x" with query "name=a.pdf" becomes "/2/blob/x" on the API host, saved as
                // "a.pdf".
                var filename = HttpUtility.ParseQueryString(uri.Query).Get("name");
                var apiHost = new Uri(Host.ApiBaseUrl);
                var confirmUrl = new Uri(apiHost, "/2" + uri.AbsolutePath).ToString();
                using (var downloadWindow = new DownloadWindow(Syncer.User,
                                                               DeviceVersion.Instance().GetDeviceVersion(),
                                                               confirmUrl,
                                                               filename))
                {
                    downloadWindow.StartPosition = FormStartPosition.CenterParent;
                    downloadWindow.ShowDialog(this);
                }
            });
        }

        /// <summary>
        /// Disposes the browser only if MainWindow_FormClosing has not already done so.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !_webView.IsDisposed)
            {
                _webView.Dispose();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the panel and loading overlay to fill the form. The overlay is added first, so
        /// it is drawn above the panel when visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel = new System.Windows.Forms.Panel();
            this.loading = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            //
            // panel
            //
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(1534, 1475);
            this.panel.TabIndex = 0;
            //
            // loading
            //
            this.loading.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(247)))), ((int)(((byte)(249)))));
            this.loading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.loading.Location = new System.Drawing.Point(0, 0);
            this.loading.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.loading.Name = "loading";
            this.loading.Size = new System.Drawing.Size(1534, 1475);
            this.loading.TabIndex = 1;
            this.loading.Text = "elementHost1";
            this.loading.Child = null;
            //
            // MainWindow
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1534, 1475);
            this.Controls.Add(this.loading);
            this.Controls.Add(this.panel);
            Icon = global::Desktop.Properties.Resources.Icon;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "MainWindow";
            this.Text = "Quip";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainWindow_FormClosing);
            this.Load += new System.EventHandler(this.MainWindow_Load);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// A window restored to a position that is no longer visible is centered. If it is still
        /// off screen, it moves to the top-left corner and takes the full working area of that
        /// screen.
        /// </summary>
        private void MainWindow_Load(object sender, EventArgs e)
        {
            if (Scaling.IsOffscreen(this))
            {
                // The window was last on a secondary monitor that is now disconnected.
                CenterToScreen();
                if (Scaling.IsOffscreen(this))
                {
                    // The pixel density of the desired screen is different. Use a ~generic size.
                    Location = new Point(0, 0);
                    var bounds = Screen.GetWorkingArea(Location);
                    Size = new Size(bounds.Width, bounds.Height);
                }
            }
        }

        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs before ShutDownBridge, which clears Instance, so the page hears of the close
            // while the bridge is still attached.
            if (_bridge.Instance != null)
            {
                // We allow this invoke to fail if the JS context does not work.
                Check.True(_bridge.Instance.InvokeOp("WINDOW_WILL_CLOSE", 86, true));
            }

            // Detaches the bridge, disposes the browser and tells the controller, in that order.
            // Syncer is cleared afterwards, so later callbacks see no account.
            ShutDownBridge();

            _webView.Dispose();
            ApplicationController.Instance.WindowWillClose(this);

            Syncer = null;

            // The controller gets an extra notice only when the user closed the window, not when
            // Windows or the app did.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                ApplicationController.Instance.UserClosingWindow();
            }
        }

        /// <summary>
        /// Container for designer components, disposed in Dispose when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Panel panel;
        private ElementHost loading;
    }
}
