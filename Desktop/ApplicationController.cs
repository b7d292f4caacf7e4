/*
 * Runs the desktop app as one WinForms application context. Main claims a per-user named mutex,
 * stores any command-line files in a shared list, and builds the single ApplicationController.
 * That controller owns CEF, the tray icon, the jump list and one Syncer per signed-in account,
 * keyed by user ID. Windows are MainWindow forms whose close, resize, state and activation events
 * are wired back here, so their placement is saved to settings and restored on the next start.
 * Syncer callbacks and timer ticks are posted to the captured Dispatcher before windows are
 * touched. A 5-second tick moves syncers between foreground and background, and a randomly delayed
 * recurring Squirrel check can restart the app after an update.
 */
using CefSharp;
using HockeyApp;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using Squirrel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Threading;
using static Desktop.Win32;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Shell;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using Size = System.Drawing.Size;

namespace Desktop
{
    internal class ApplicationController : ApplicationContext
    {
        /// <summary>
        /// Time between automatic update checks: 60,000 ms (one minute) in dev builds and 1,800,000
        /// ms (30 minutes) otherwise. It also bounds the random delay before the first check.
        /// </summary>
        private readonly int _updateCheckIntervalMs = AppUpdateDisabled ? 60000 : 1800000; // ms
        /// <summary>
        /// How long the foreground window must belong to another process before the syncers are
        /// sent to the background by UpdateBackgroundState.
        /// </summary>
        private const double BackgroundGracePeriodMinutes = 5;
        /// <summary>
        /// Cap on stored recent threads; SetForegroundObject keeps only the newest five entries for
        /// the jump list.
        /// </summary>
        private const int MaxRecentItems = 5;
        private const bool MultiThreadedMessageLoop = true;
        /// <summary>
        /// Command value passed to User32.ShowWindow in Activate to restore minimized windows.
        /// </summary>
        private const uint SwRestore = 9;

        /// <summary>
        /// Wraps a Squirrel failure so it is logged through Logging.Exception as non-fatal instead
        /// of ending the app.
        /// </summary>
        public class NonFatalSquirrelException : Logging.NonFatalException
        {
            public NonFatalSquirrelException(Exception inner) : base(inner)
            {
            }
        }

        /// <summary>
        /// Wraps any failure while building the jump list so InitJumpList can log it and startup
        /// continues.
        /// </summary>
        public class NonFatalJumpListException : Logging.NonFatalException
        {
            public NonFatalJumpListException(Exception inner) : base(inner)
            {
            }
        }

        /// <summary>
        /// Tray icon left-click command; it only forwards to Activate on the shared instance.
        /// </summary>
        private class ActivateCommand : ICommand
        {
            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                Instance.Activate();
            }

            /// <summary>
            /// CanExecute is constant, so the event never needs subscribers and its accessors
            /// discard handlers.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }
        }

        /// <summary>
        /// Tray context-menu command that quits the app.
        /// </summary>
        private class ExitCommand : ICommand
        {
            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                // The menu is collapsed first so it doesn't stay on screen while Exit is posted to
                // the dispatcher.
                Instance._taskbarIcon.ContextMenu.Visibility = System.Windows.Visibility.Collapsed;
                Instance.Exit();
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }
        }

        /// <summary>
        /// Set once in Main before Application.Run; the commands and other types reach the
        /// controller through it.
        /// </summary>
        public static ApplicationController Instance { get; private set; }

        /// <summary>
        /// Held from Main until OnApplicationExit releases it, so it is what keeps a second process
        /// from starting.
        /// </summary>
        private readonly Mutex _singleInstanceMutex;
        /// <summary>
        /// One Syncer per signed-in user ID. It is filled by InitializeSyncer and emptied by
        /// ShutDownSyncers or DoSignOutAccount, and is touched on the dispatcher thread.
        /// </summary>
        private readonly Dictionary<string, Syncer> _syncers;
        /// <summary>
        /// Captured in the constructor on the main thread; background timers and syncer callbacks
        /// post work here.
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }
        /// <summary>
        /// Last moment one of our windows was active. UpdateBackgroundState compares it with now to
        /// decide when to enter background.
        /// </summary>
        private DateTime _lastForegroundTime;
        /// <summary>
        /// Becomes true once an update has been downloaded and never resets in this process. It
        /// makes later checks return Success without a network call and triggers restart prompts.
        /// </summary>
        private bool _autoUpdateSuccess;
        /// <summary>
        /// Guards against overlapping update checks; DoCheckForUpdates sets it and clears it in a
        /// finally block.
        /// </summary>
        private bool _autoUpdateRunning;
        private TaskbarIcon _taskbarIcon;
        /// <summary>
        /// Read in OnApplicationExit to decide whether to relaunch through Squirrel after shutdown.
        /// </summary>
        private bool _restarting = false;
        /// <summary>
        /// User of the last window that closed, remembered by WindowWillClose. InitialWindow
        /// reopens that account and then clears it.
        /// </summary>
        private string _lastWindowUserId = null;
        /// <summary>
        /// Latches after the first database write error, so later errors neither show another
        /// dialog nor call Exit again.
        /// </summary>
        private bool _hasShownWriteErrorDialog = false;

        private static bool AppUpdateDisabled => Build.IsDevBuild();

        /// <summary>
        /// Runs on the main thread from Main, before Application.Run starts the message loop.
        /// </summary>
        private ApplicationController(Mutex singleInstanceMutex)
        {
            _singleInstanceMutex = singleInstanceMutex;
            _syncers = new Dictionary<string, Syncer>();

            Dispatcher = Dispatcher.CurrentDispatcher;

            // The WPF Application must exist before InitJumpList, because JumpList.SetJumpList
            // attaches to System.Windows.Application.Current.
            InitWpfApplication();
            InitHockeyApp();
            UpgradeSettings();
            InitJumpList();

            CefSharpSettings.WcfTimeout = TimeSpan.Zero;
            // CEF can be initialized once per process, so these settings, including the spellcheck
            // setting below, take effect only at startup.
            var settings = new CefSettings
            {
                LogSeverity = LogSeverity.Error,
                LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cef.log"),
                CachePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache"),
                Locale = Build.GetLocale(),
                MultiThreadedMessageLoop = MultiThreadedMessageLoop,
            };
            if (global::Desktop.Properties.Settings.Default.DisableSpellcheck)
            {
                settings.LocalesDirPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NO_SUCH_FILE");
            }
            settings.CefCommandLineArgs["touch-events"] = "enabled";
            settings.CefCommandLineArgs["disable-web-security"] = "1"; // see htmlui/getting-started/csrf-and-cors
            // Initialization failure throws out of the constructor, so Main never reaches
            // Application.Run.
            if (!Cef.Initialize(settings)) throw new Exception("Failed to initialze CEF");

            Application.ApplicationExit += OnApplicationExit;

            Accounts.Instance.Load();
            new ApplicationHiddenWindow().Show();
            // Window restoration only runs if every account's syncer started; otherwise
            // InitializeSyncers has already reported the error.
            if (InitializeSyncers())
            {
                // Posted rather than called, so restoring windows happens after Application.Run
                // has started the message loop.
                Dispatcher.InvokeAsync(RestoreWindowState);
            }
            _lastForegroundTime = DateTime.Now;

            // Ticks every 5 seconds on a thread-pool thread; the handler posts to the dispatcher
            // before reading window or syncer state.
            System.Timers.Timer backgroundTimer = new System.Timers.Timer(5000);
            backgroundTimer.Elapsed += UpdateBackgroundState;
            backgroundTimer.Enabled = true;


            Logging.Info(String.Format("UPDATE Update check interval is {0}s", _updateCheckIntervalMs / 1000.0));
            // Random delay in [0, interval) ms, so the first check lands anywhere from immediately
            // up to one full interval after launch. For example, a draw of 900,000 gives the first
            // check after 900 s.
            double updateCheckDelayMs = new Random().Next(_updateCheckIntervalMs);
            Logging.Info(String.Format("UPDATE Checking for update in {0}s", updateCheckDelayMs / 1000.0));
            System.Timers.Timer updateCheckDelayTimer = new System.Timers.Timer(updateCheckDelayMs);
            updateCheckDelayTimer.Elapsed += StartBackgroundCheckForUpdates;
            // One-shot timer: its handler starts the recurring timer and runs the first check
            // itself.
            updateCheckDelayTimer.AutoReset = false;
            updateCheckDelayTimer.Enabled = true;
        }

        private static void InitWpfApplication()
        {
            new WpfApplication();
        }

        private static void InitHockeyApp()
        {
            // Dev builds skip crash reporting and the exception-mode change below entirely.
            if (Build.IsDevBuild())
            {
                return;
            }

            HockeyClient.Current.Configure("YOUR_HOCKEYAPP_APP_ID")
                .RegisterCustomUnhandledExceptionLogic(args => {
                    Logging.Error("HockeyClient: UnhandledException: " + args.ExceptionObject);
                })
                .RegisterCustomDispatcherUnhandledExceptionLogic(args => {
                    Logging.Error("HockeyClient: DispatcherUnhandledException: " + args.Exception);
                }).RegisterCustomUnobserveredTaskExceptionLogic(args => {
                    Logging.Error("HockeyClient: UnobservedTaskException: " + args.Exception);
                });
#pragma warning disable CS0618 // Suppress obsolete warning.
            // Sends exceptions on WinForms UI threads to ThreadException instead of letting them
            // end the process; the handler below only logs them.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
#pragma warning restore CS0618
            Application.ThreadException += Application_ThreadException;
            SendCrashReports();
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logging.Exception(e.Exception);
        }

        /// <summary>
        /// Builds a fresh list on each read, so closing windows while looping over it does not
        /// change the list being enumerated.
        /// </summary>
        public static List<MainWindow> OpenWindows => Application.OpenForms.OfType<MainWindow>().ToList();

        /// <summary>
        /// Runs once when the message loop ends. The tray icon and CEF go first, then the syncers
        /// are told the app is exiting.
        /// </summary>
        private void OnApplicationExit(object sender, EventArgs e)
        {
            if (_taskbarIcon != null)
            {
                _taskbarIcon.Dispose();
                _taskbarIcon = null;
            }

            Cef.Shutdown();

            if (_syncers.Count > 0)
            {
                // A single try covers the whole loop, so an exception from one syncer skips the
                // rest. It is logged rather than rethrown so the mutex below is still released.
                try
                {
                    foreach (var syncer in _syncers.Values)
                    {
                        syncer.ApplicationExiting();
                    }
                }
                catch (Exception ex)
                {
                    Logging.Warn("Error shutting down syncer: " + ex);
                }
            }

            // Released before restarting, so a process launched by RestartApp can own it. If it
            // were still held, Main in that process would only broadcast an activate message and
            // return.
            _singleInstanceMutex.ReleaseMutex();

            if (_restarting)
            {
                UpdateManager.RestartApp();
            }
        }

        private static string ExtractQuipId(string file)
        {
            foreach (var prefix in new string[] { "jaltetra:", "jaltetradev:" })
            {
                if (file.StartsWith(prefix))
                {
                    string candidate = file.Substring(prefix.Length).Trim('/');
                    if (candidate.Length == 11 || candidate.Length == 12)
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when the paths were handled, so callers skip opening a default window. With
        /// no paths or no syncers it opens nothing and returns false.
        /// </summary>
        private bool NewImportWindows(String[] filePaths)
        {
            if (filePaths.Any() && _syncers.Count > 0)
            {
                foreach (var file in filePaths)
                {
                    string quipId = ExtractQuipId(file);
                    if (quipId != null)
                    {
                        // Length decides the role: 11 characters is passed as a thread ID, 12 as a
                        // folder ID. Both go through the same objectId parameter.
                        string threadId = quipId.Length == 11 ? quipId : null;
                        string folderId = quipId.Length == 12 ? quipId : null;
                        // NewWindowUser is evaluated again for each path, so later paths go to the
                        // user of the newest open window, which is usually the window just opened.
                        NewWindowForSyncer(_syncers[NewWindowUser()], threadId ?? folderId);
                    }
                    else
                    {
                        NewWindowForSyncer(_syncers[NewWindowUser()]).ImportFile(file);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the user ID of the last window in OpenWindows that has one, falling back to
        /// Accounts.ArbitraryUser when no window is tied to a user.
        /// </summary>
        private static string NewWindowUser()
        {
            return OpenWindows.Where(w => w != null && w.UserId != null).Select(w => w.UserId).DefaultIfEmpty(Accounts.ArbitraryUser.UserId).Last();
        }

        /// <summary>
        /// Creates a window with no syncer, which the windows code treats as a login window.
        /// </summary>
        public MainWindow ShowLogin(string email = null, string companyId = null)
        {
            Check.MainThread();

            // NOTE: On Windows, you cannot have one cookie jar for multiple accounts. So if
            // you're not an existing user, we have to create an empty window aka a Login window.
            // Cef.Initialize is configured MultiThreadedMessageLoop = true, so the login cookie
            // request must specify a unique cache path.
            var win = new MainWindow(null);
            win.SetLoginParams(email, companyId);

            // 1024x700 is in device-independent units and is converted to pixels for this window's
            // DPI.
            win.Size = Scaling.Dp2Px(new Size(1024, 700), win);
            NewWindow(win);

            return win;
        }

        /// <summary>
        /// A null syncer gives a window without an account, as InitialWindow uses when nobody is
        /// signed in.
        /// </summary>
        public MainWindow NewWindowForSyncer(Syncer syncer, string objectId = null, string secretPath = null, bool openSignalsBell = false)
        {
            Check.MainThread();
            var win = new MainWindow(syncer, objectId, secretPath, openSignalsBell);
            win.Size = Scaling.Dp2Px(new Size(1024, 700), win);
            NewWindow(win);
            return win;
        }

        /// <summary>
        /// Every window must pass through here: these handlers are what save placement, end the
        /// app, show update prompts and track foreground time.
        /// </summary>
        public void NewWindow(MainWindow window)
        {
            Check.MainThread();
            window.FormClosed += OnWindowClosed;
            window.ResizeEnd += SaveWindowState;
            window.WindowStateChanged += SaveWindowState;
            window.WindowStateChanged += ShowAppUpdate;
            window.Activated += OnWindowActivated;
            window.Show();
            // Called after Show so the newly shown window takes focus even when the request came
            // from the tray or another process.
            User32.SetForegroundWindow(window.Handle);
        }

        /// <summary>
        /// Posted to the dispatcher, so it may be called from any thread; the windows and _syncers
        /// it reads are then accessed on the main thread.
        /// </summary>
        public void SwitchAccount(string userId, String email, String companyId, string multiAccountIdToSet)
        {
            Instance.Dispatcher.InvokeAsync(delegate
            {
                // For an account that is already running, the most recent window of that user is
                // focused, or a new one is opened. Unseen signals open the signals panel either
                // way.
                if (_syncers.ContainsKey(userId))
                {
                    var syncer = _syncers[userId];
                    var win = OpenWindows.LastOrDefault(w => w.UserId == userId);
                    if (win == null)
                    {
                        NewWindowForSyncer(syncer, null, null, syncer.HasUnseenSignals());
                    }
                    else
                    {
                        User32.SetForegroundWindow(win.Handle);
                        if (syncer.HasUnseenSignals())
                        {
                            win.OpenSignals();
                        }
                    }
                }
                else
                {
                    // A multi-account ID is adopted only if none is set yet, so an existing one is
                    // never overwritten before the login window opens.
                    if (multiAccountIdToSet != null && Accounts.Instance.MultiAccountId == null)
                    {
                        Accounts.Instance.SetMultiAccountId(multiAccountIdToSet);
                    }
                    ShowLogin(email, companyId);
                }
            });
        }

        /// <summary>
        /// Ends every session. Windows are closed before the account list and syncers are cleared,
        /// because closing can still need the window's syncer.
        /// </summary>
        public void DoSignOut(bool deleteDatabase, bool closeLoginWindows)
        {
            Check.MainThread();
            foreach (var window in OpenWindows)
            {
                if (window.Syncer != null || closeLoginWindows)
                {// HACK: We want to prevent writing back the ID of the window as the
                 // active one. But since we currently have no syncers for login windows we need
                 // that context.
                    window.Close();
                }
            }

            // null out last window user so that the sign out agent doesn't open a window
            _lastWindowUserId = null;

            Accounts.Instance.Clear();
            Accounts.DeleteLoginFile();
            ShutDownSyncers();
            // Cookies are kept in dev builds and cleared in all others.
            if (!Build.IsDevBuild())
            {
                Cef.GetGlobalCookieManager().VisitAllCookies(new DeleteCookieVisitor());
            }
            if (deleteDatabase)
            {
                // With deleteDatabase, the whole base data directory goes, covering every
                // account's data.
                IoUtils.DeleteDirectory(Build.GetBaseDataPath());
            }

        }

        /// <summary>
        /// With several accounts, a dialog asks whether to sign out one account or all of them; a
        /// cancelled dialog does nothing. With a single account it signs out everything without
        /// asking.
        /// </summary>
        public void SignOutPrompt(string userId, bool deleteDatabase)
        {
            if (Accounts.Instance.Users.Count > 1)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    var signOutDialog = new SignOut();
                    var result = signOutDialog.ShowDialog();

                    if (result.GetValueOrDefault() && result != null)
                    {
                        if (signOutDialog.AllAccounts)
                        {
                            DoSignOut(deleteDatabase, true);
                            ShowLogin();
                        }
                        else
                        {
                            DoSignOutAccount(userId, deleteDatabase);
                        }
                    }
                });
            }
            else
            {
                SignOut(deleteDatabase);
            }
        }

        /// <summary>
        /// Signs out one account while the others stay active.
        /// </summary>
        public void DoSignOutAccount(string userId, bool deleteDatabase)
        {
            Check.MainThread();
            foreach (var window in OpenWindows)
            {
                if (window.Syncer != null && window.Syncer.User.UserId == userId)
                {
                    window.Close();
                }
            }
            Accounts.RemoveAccount(userId);

            // Both values are read from the syncer before it is shut down and removed. The queued
            // messages are broadcast to the remaining windows at the end.
            var queuedMessages = _syncers[userId].GetLinkedAccountInitializationData(true);
            var resourcesDir = _syncers[userId].GetElementResourcesDirectory();

            ShutDownSyncer(_syncers[userId]);
            _syncers.Remove(userId);

            if (_lastWindowUserId == userId)
            {
                _lastWindowUserId = null;
            }
            // Unlike DoSignOut, cookies are cleared here in every build.
            Cef.GetGlobalCookieManager().VisitAllCookies(new DeleteCookieVisitor());
            if (deleteDatabase)
            {
                // Only this user's database is wiped; its resource directory is deleted
                // separately, and a failure there is logged without stopping sign-out.
                ApplicationBridge.WipeDatabase(userId, Build.GetBaseDataPath());
                try
                {
                    if (Directory.Exists(resourcesDir))
                    {
                        Directory.Delete(resourcesDir, true);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Exception(ex);
                }

            }
            // Goes through the same path as syncer events, so it reaches only windows of other
            // users that are still open.
            SyncerUpdateLinkedAccount(queuedMessages, userId);
        }

        /// <summary>
        /// Posted to the dispatcher so it can serve as a syncer's SignOutDelegate and be called
        /// from HandleSyncerInitError.
        /// </summary>
        public void SignOut(bool deleteDatabase)
        {
            Dispatcher.InvokeAsync(() =>
            {
                DoSignOut(deleteDatabase, true);
                ShowLogin();
            });
        }

        /// <summary>
        /// Manual check started from a window's menu. If a background check is already running, the
        /// dialog opens and waits for that check's result to be delivered to AppUpdate.Instance.
        /// </summary>
        public void CheckForUpdates(Form fromWindow)
        {
            Check.MainThread();
            AppUpdate appUpdateWindow = new AppUpdate(fromWindow);

            if (_autoUpdateRunning)
            {
                appUpdateWindow.ShowDialog();
            }
            else
            {
                // The check is queued before the modal ShowDialog below. Its result is passed on
                // only if an AppUpdate dialog is open when it finishes.
                Dispatcher.InvokeAsync(async () =>
                {
                    var result = await CheckForUpdates();
                    if (AppUpdate.Instance != null)
                    {
                        AppUpdate.Instance.Result = result;
                    }
                });
                appUpdateWindow.ShowDialog();
            }
        }

        public void Exit()
        {
            // Posted so ExitThread runs on the main thread; ending the message loop then fires
            // OnApplicationExit.
            Dispatcher.InvokeAsync(ExitThread);
        }

        public void RestartForAutoUpdate()
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Set on the dispatcher before Exit, so OnApplicationExit sees it when the loop
                // ends and relaunches the app.
                _restarting = true;
                Exit();
            });
        }

        /// <summary>
        /// When the last window closes after an update has downloaded, the app restarts right away.
        /// SilentRestart is saved first, so the next start skips restoring windows.
        /// </summary>
        public void UserClosingWindow()
        {
            Check.MainThread();
            if (OpenWindows.Count == 1 && _autoUpdateSuccess)
            {
                // Restart app with update when user closes last window
                global::Desktop.Properties.Settings.Default.SilentRestart = true;
                global::Desktop.Properties.Settings.Default.Save();
                RestartForAutoUpdate();
            }
        }

        /// <summary>
        /// Called before a window goes away. It decides whether the account still has a window and
        /// remembers the last account for InitialWindow.
        /// </summary>
        public void WindowWillClose(MainWindow window)
        {
            if (window != null && window.Syncer != null)
            {
                bool lastWindowForUser = true;
                foreach (var w in OpenWindows)
                {
                    // DANGER: This is not the window list as it was before the window was closed, so
                    // we have to ignore our own 
                    if (w != window && w.UserId == window.UserId)
                    {
                        lastWindowForUser = false;
                    }
                }

                // No other window shows this user, so that syncer is told it has no visible
                // window.
                if (lastWindowForUser )
                {
                    window.Syncer.BecomeInactive();
                }

                // Only the final open window records its user, so a later Activate or restart
                // reopens that account.
                if (OpenWindows.Count == 1)
                {
                    _lastWindowUserId = window.UserId;
                }
            }
        }

        /// <summary>
        /// Posted because it is reached from the tray command and may be reached from other
        /// threads.
        /// </summary>
        public void Activate()
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Restore minimized windows, then bring zoomed windows to front
                var windows = OpenWindows;

                // We do this in two steps so that we don't leave later windows behind
                // earlier maximized windows.
                var minimized = windows.Where(w => w.WindowState == FormWindowState.Minimized).ToList();
                var others = windows.Except(minimized).ToList();
                var nothingToShow = false;

                // Already visible windows win. Minimized windows are restored only when no window
                // is visible.
                if (others.Any())
                {
                    others.ForEach(w => User32.SetForegroundWindow(w.Handle));
                }
                else if (minimized.Any())
                {
                    minimized.ForEach(w => User32.ShowWindow(w.Handle, SwRestore));
                }
                else
                {
                    nothingToShow = true;
                }

                // Pending file imports are taken here, so a second launch that stored files opens
                // them when this instance is activated. A default window appears only if there
                // were no imports and nothing was shown.
                if (!NewImportWindows(ClearFileImports()))
                {
                    if (nothingToShow)
                    {
                        InitialWindow();
                    }
                }
            });
        }

        /// <summary>
        /// Preference order: the account of the last closed window, then any running syncer, then a
        /// window with no account. The remembered user is cleared either way.
        /// </summary>
        private void InitialWindow()
        {
            if (_lastWindowUserId != null && _syncers.ContainsKey(_lastWindowUserId))
            {
                NewWindowForSyncer(_syncers[_lastWindowUserId]);
            }
            else if (_syncers.Any())
            {
                NewWindowForSyncer(_syncers.Values.First());
            }
            else
            {
                NewWindowForSyncer(null);
            }
            _lastWindowUserId = null;
        }

        /// <summary>
        /// Indexer lookup, so an unknown user ID throws KeyNotFoundException instead of returning
        /// null.
        /// </summary>
        public Syncer GetSyncerForUserId(string userId)
        {
            return _syncers[userId];
        }

        /// <summary>
        /// Does nothing for a user that already has a syncer. A failed Initialize uploads a
        /// diagnostic, leaves the syncer unregistered and returns the failure status.
        /// </summary>
        public ApplicationBridge.InitStatus InitializeSyncer(User user)
        {
            if (_syncers.ContainsKey(user.UserId))
            {
                return ApplicationBridge.InitStatus.OK;
            }

            var syncer = new Syncer(user);
            var initStatus = syncer.Initialize();
            if (initStatus != ApplicationBridge.InitStatus.OK)
            {
                UploadDiagnostic(delegate (string error) { });
                return initStatus;
            }

            // Every subscription here is undone in ShutDownSyncer; the two lists must stay in
            // step.
            syncer.ToJsMessageDelegate += SyncerToJsMessage;
            syncer.NotificationDelegate += SyncerShowNotification;
            syncer.SignOutDelegate += SignOut;
            syncer.UpdateLinkedAccountDelegate += SyncerUpdateLinkedAccount;
            syncer.UpdateUnsavedChangesDelegate += SyncerUpdateUnsavedChanges;
            syncer.WarnDatabaseWriteErrorDelegate += HandleSyncerDatabaseWriteError;

            _syncers[user.UserId] = syncer;
            // The tray icon is created once and then only re-shown, since ShutDownSyncers hides it
            // instead of disposing it.
            if (Accounts.Instance.Users.Any())
            {
                if (_taskbarIcon == null)
                {
                    var menu = new ContextMenu();
                    menu.Items.Add(new MenuItem { Header = Localization._("Exit Quip"), Command = new ExitCommand() });
                    // Create a notification icon.
                   _taskbarIcon = new TaskbarIcon
                   {
                        Icon = Build.IsDevBuild() ? global::Desktop.Properties.Resources.DevIcon :
                                                   global::Desktop.Properties.Resources.Icon,
                        ToolTipText = "Quip",
                        ContextMenu = menu,
                        LeftClickCommand = new ActivateCommand()
                    };
                }
                else
                {
                    _taskbarIcon.Visibility = System.Windows.Visibility.Visible;
                }
            }
            return ApplicationBridge.InitStatus.OK;
        }

        /// <summary>
        /// All or nothing. Existing syncers are shut down first, and if any account fails, the ones
        /// already started are shut down again before the error is handled. Returns false in that
        /// case.
        /// </summary>
        public bool InitializeSyncers()
        {
            ShutDownSyncers();

            foreach (var user in Accounts.Instance.Users)
            {
                var initStatus = InitializeSyncer(user);
                if (initStatus != ApplicationBridge.InitStatus.OK)
                {
                    ShutDownSyncers();

                    HandleSyncerInitError(user, initStatus);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Handlers are detached before ShutDown, so events raised during or after shutdown no
        /// longer reach this controller.
        /// </summary>
        private void ShutDownSyncer(Syncer syncer)
        {
            syncer.ToJsMessageDelegate -= SyncerToJsMessage;
            syncer.NotificationDelegate -= SyncerShowNotification;
            syncer.SignOutDelegate -= SignOut;
            syncer.UpdateLinkedAccountDelegate -= SyncerUpdateLinkedAccount;
            syncer.UpdateUnsavedChangesDelegate -= SyncerUpdateUnsavedChanges;
            syncer.WarnDatabaseWriteErrorDelegate -= HandleSyncerDatabaseWriteError;
            syncer.ShutDown();
        }

        /// <summary>
        /// Also hides the tray icon. It stays hidden until the next successful InitializeSyncer.
        /// </summary>
        private void ShutDownSyncers()
        {
            if (_syncers.Count > 0)
            {
                foreach (var syncer in _syncers.Values)
                {
                    ShutDownSyncer(syncer);
                }
                _syncers.Clear();
            }
            if (_taskbarIcon != null)
            {
                _taskbarIcon.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sends a newly opened window the linked-account data of every other signed-in account.
        /// Nothing happens with one account or for a window without a user.
        /// </summary>
        public void InitializeLinkedAccountData(MainWindow window)
        {
            if (_syncers.Count > 1 && window.UserId != null)
            {
                foreach (var syncer in _syncers.Values)
                {
                    if (syncer.User.UserId != window.UserId)
                    {
                        var queuedMessages = syncer.GetLinkedAccountInitializationData(false);
                        window.ToJsMessage(queuedMessages, false);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a syncer's message to every open window of that user on the main thread.
        /// </summary>
        private void SyncerToJsMessage(string messagePbLiteBase64, string userId)
        {
            Dispatcher.InvokeAsync(
                delegate
                {
                    foreach (var window in OpenWindows)
                    {
                        if (window.UserId == userId)
                        {
                            window.ToJsMessage(messagePbLiteBase64, false);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Runs on the dispatcher. A bubble is suppressed only when a window is in the OS
        /// foreground, belongs to the recipient and already shows the same object.
        /// </summary>
        private void SyncerShowNotification(string objectId, string messageId, string title, string text, string pictureHash, string recipientId, int timeoutMs)
        {
            Dispatcher.InvokeAsync(
                delegate
                {
                    // If any of our windows have a focused object that we
                    // should show, don't bother with the bubble.
                    foreach (var window in OpenWindows)
                    {
                        if (window.ForegroundObjectId != null && window.ForegroundObjectId == objectId &&
                            window.UserId == recipientId && window.Handle == User32.GetForegroundWindow())
                        {
                            return;
                        }
                    }

                    NotificationBubble popup = new NotificationBubble
                    {
                        ObjectId = objectId,
                        MessageId = messageId,
                        PictureHash = pictureHash,
                        RecipientId = recipientId,
                    };
                    popup.NotificationTitle.Text = title;
                    popup.NotificationSnippet.Text = text;
                    popup.Init();

                    // A timeout of zero or less becomes null, so the balloon gets no explicit
                    // timeout. A positive value such as 8000 is passed through as 8000 ms.
                    int? timeout = null;
                    if (timeoutMs > 0)
                    {
                        timeout = timeoutMs;
                    }

                    // Without a tray icon, which means no account was set up, the notification is
                    // dropped.
                    if (_taskbarIcon != null)
                    {
                        _taskbarIcon.ShowCustomBalloon(popup, System.Windows.Controls.Primitives.PopupAnimation.Fade, timeout);
                    }
                }
            );
        }

        /// <summary>
        /// Same delivery as SyncerToJsMessage: only windows of the given user get the message.
        /// </summary>
        public void SyncerUpdateUnsavedChanges(string messagePbLiteBase64, string userId)
        {
            Dispatcher.InvokeAsync(
                delegate
                {
                    foreach (var window in OpenWindows)
                    {
                        if (window.UserId == userId)
                        {
                            window.ToJsMessage(messagePbLiteBase64, false);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// The opposite filter: every account window except those of the given user gets the
        /// message, and login windows (null UserId) are skipped.
        /// </summary>
        public void SyncerUpdateLinkedAccount(string messagePbLiteBase64, string userId)
        {
            Dispatcher.InvokeAsync(
                delegate
                {
                    foreach (var window in OpenWindows)
                    {
                        if (window.UserId != null && window.UserId != userId)
                        {
                            window.ToJsMessage(messagePbLiteBase64, false);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// With no accounts and no windows left, the message loop ends. Otherwise placement is
        /// saved again so the closed window drops out of the saved state.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            if (!Accounts.Instance.Users.Any() && OpenWindows.Count == 0)
            {
                ExitThread();
            }
            else
            {
                SaveWindowState();
            }
        }

        /// <summary>
        /// Activating a window counts as foreground time, and also dismisses a tray bubble for the
        /// object shown in it.
        /// </summary>
        private void OnWindowActivated(object sender, EventArgs e)
        {
            _lastForegroundTime = DateTime.Now;
            EnterForeground(true);

            // Clear notifications for this open object
            var window = sender as MainWindow;
            if (window != null && window.ForegroundObjectId != null)
            {
                DismissNotificationsFor(window.ForegroundObjectId);
            }
        }

        /// <summary>
        /// Timer thread entry point; the real work is posted to the main thread.
        /// </summary>
        private void UpdateBackgroundState(object source, System.Timers.ElapsedEventArgs e)
        {
            Dispatcher.InvokeAsync(UpdateBackgroundState);
        }

        /// <summary>
        /// Runs every 5 seconds. While one of our windows has focus, syncers are kept in the
        /// foreground. After more than 5 minutes elsewhere, each tick calls EnterBackground again.
        /// </summary>
        private void UpdateBackgroundState()
        {
            Check.MainThread();
            if (!ApplicationIsActive())
            {
                var minsInBackground = (DateTime.Now - _lastForegroundTime).TotalMinutes;
                if (minsInBackground > BackgroundGracePeriodMinutes && _syncers.Count > 0)
                {
                    EnterBackground();
                }
            }
            else
            {
                _lastForegroundTime = DateTime.Now;
                EnterForeground(true);
            }
        }

        private void EnterForeground(bool updateInbox)
        {
            foreach (var syncer in _syncers.Values)
            {
                syncer.EnterForeground(updateInbox, false);
            }
        }

        private void EnterBackground()
        {
            foreach (var syncer in _syncers.Values)
            {
                syncer.EnterBackground(false);
            }
        }

        /// <summary>
        /// True only when the OS foreground window belongs to this process, whatever window of ours
        /// it is.
        /// </summary>
        private static bool ApplicationIsActive()
        {
            var activatedHandle = User32.GetForegroundWindow();
            if (activatedHandle == IntPtr.Zero)
            {
                return false;
            }
            uint procId;
            User32.GetWindowThreadProcessId(activatedHandle, out procId);
            return procId == Process.GetCurrentProcess().Id;
        }

        /// <summary>
        /// UpgradeRequired is set once the upgrade has run. It is cleared and saved even if Upgrade
        /// throws, so a failing upgrade is not retried on every launch.
        /// </summary>
        private static void UpgradeSettings()
        {
            if (global::Desktop.Properties.Settings.Default.UpgradeRequired)
            {
                try
                {
                    global::Desktop.Properties.Settings.Default.Upgrade();
                }
                catch (ConfigurationErrorsException)
                {
                    // Key_config_path may be undefined if upgrade did not complete in a previous session.
                    // If so, simply use original defaults.
                    Logging.Error("Could not load previous settings, using default.");
                }
                global::Desktop.Properties.Settings.Default.UpgradeRequired = false;
                global::Desktop.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// async void: runs fire-and-forget from InitHockeyApp, and startup doesn't wait for the
        /// upload.
        /// </summary>
        private async static void SendCrashReports()
        {
            if (await HockeyClient.Current.SendCrashesAsync(true))
            {
                Logging.Warn("Found and reported crashes.");
            }
        }

        /// <summary>
        /// Runs once after the random delay. It starts the fixed-interval timer and also checks at
        /// once.
        /// </summary>
        private void StartBackgroundCheckForUpdates(object source, System.Timers.ElapsedEventArgs e)
        {
            System.Timers.Timer backgroundCheckForUpdateTimer =
                new System.Timers.Timer(_updateCheckIntervalMs);
            backgroundCheckForUpdateTimer.Elapsed +=
                BackgroundCheckForUpdates;
            backgroundCheckForUpdateTimer.Enabled = true;


            // Also fire an event now so that we don't delay update checks
            // by a random amount.
            BackgroundCheckForUpdates(null, null);
        }

        /// <summary>
        /// Invoke blocks the timer thread until the dispatcher has started the check; the async
        /// method returns at its first await.
        /// </summary>
        private void BackgroundCheckForUpdates(object source, System.Timers.ElapsedEventArgs e)
        {
            Dispatcher.Invoke(DoBackgroundCheckForUpdates);
        }

        /// <summary>
        /// Delivers a background check result. An open update dialog gets it directly. Otherwise a
        /// successful update either prompts in the first non-minimized window or, with no windows,
        /// restarts silently.
        /// </summary>
        private async void DoBackgroundCheckForUpdates()
        {
            Check.MainThread();
            AppUpdateResult result = await CheckForUpdates();
            if (AppUpdate.Instance != null)
            {
                AppUpdate.Instance.Result = result;
            }
            // There are no windows, so we want to restart immediately. Let the user know.
            else if (result == AppUpdateResult.Success)
            {
                if (OpenWindows.Any())
                {
                    // If every window is minimized, no prompt is shown now; ShowAppUpdate shows it
                    // when one of them is restored.
                    var window = OpenWindows.FirstOrDefault(w => w.WindowState != FormWindowState.Minimized);
                    if (window != null)
                    {
                        new AppUpdate(window) { Result = AppUpdateResult.Success, Topmost = false, }.ShowDialog();
                    }
                }
                else
                {
                    global::Desktop.Properties.Settings.Default.SilentRestart = true;
                    global::Desktop.Properties.Settings.Default.Save();
                    RestartForAutoUpdate();
                }

            }
        }

        /// <summary>
        /// Records success so later checks and window events know an update is waiting, and logs
        /// every result.
        /// </summary>
        private async Task<AppUpdateResult> CheckForUpdates()
        {
            Check.MainThread();
            AppUpdateResult result = await DoCheckForUpdates();
            if (result == AppUpdateResult.Success)
            {
                _autoUpdateSuccess = true;
            }
            Logging.Data("UPDATE Check result: " + result);
            return result;
        }

        /// <summary>
        /// Results without a network call: Debug in dev builds, Success after an earlier successful
        /// download, and Running while another check is still in progress.
        /// </summary>
        private async Task<AppUpdateResult> DoCheckForUpdates()
        {
            if (AppUpdateDisabled)
            {
                return AppUpdateResult.Debug;
            }
            if (_autoUpdateSuccess)
            {
                Logging.Error("UPDATE Skipping network check, already updated.");
                return AppUpdateResult.Success;
            }
            if (_autoUpdateRunning)
            {
                return AppUpdateResult.Running;
            }
            _autoUpdateRunning = true;

            try
            {
                // The outer catch covers failures in building or disposing the UpdateManager. The
                // inner catch covers failures in the update itself. Both return Error.
                using (UpdateManager manager = UpdateManager)
                {
                    try
                    {
                        ReleaseEntry release = await manager.UpdateApp();
                        // UpdateApp gives null when nothing newer was installed, which is reported
                        // as UpToDate.
                        return release != null ? AppUpdateResult.Success : AppUpdateResult.UpToDate;
                    }
                    catch (Exception e)
                    {
                        Logging.Error("UPDATE Error checking for updates: " + e);
                        return AppUpdateResult.Error;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Exception(new NonFatalSquirrelException(e));
                return AppUpdateResult.Error;
            }
            finally
            {
                _autoUpdateRunning = false;
            }

        }

        /// <summary>
        /// Replays a handler script in the other windows of the same account; the window that ran
        /// it is skipped.
        /// </summary>
        public void UpdateFromHandler(string js, MainWindow invokedIn)
        {
            foreach (var window in OpenWindows)
            {
                if (window != invokedIn && window.UserId == invokedIn.UserId)
                {
                    window.UpdateFromHandler(js);
                }
            }
        }

        /// <summary>
        /// Shows the restart prompt when a window comes back from minimized after an update has
        /// downloaded and no update dialog is already open.
        /// </summary>
        private void ShowAppUpdate(object source, MainWindow.WindowStateChangedEventArgs e)
        {
            if (e.PreviousState == FormWindowState.Minimized && _autoUpdateSuccess &&
                AppUpdate.Instance == null)
            {
                // Bring up the "restarting" dialog for apps that are awakening mid-update
                new AppUpdate(e.Form)
                {
                    Result = AppUpdateResult.Success,
                    Topmost = false,
                }.ShowDialog();
            }
        }

        private void SaveWindowState(object source, EventArgs e)
        {
            SaveWindowState();
        }

        /// <summary>
        /// Overwrites the saved state every time. With no syncers an empty list is saved, so the
        /// next start restores no windows.
        /// </summary>
        public void SaveWindowState()
        {
            var state = new WindowState();
            if (_syncers.Count > 0)
            {
                foreach (var window in OpenWindows)
                {
                    // DANGER: We currently cannot rely on Windows' maintenance of the window
                    // z-plane after a minimize for some applications. Menu
                    // popups cause weird Z-plane results that we currently do not understand. We'll
                    // have to maintain Z-planes ourselves.
                    User32.WINDOWPLACEMENT placement = new User32.WINDOWPLACEMENT();
                    // The length must be set before GetWindowPlacement, which expects the
                    // structure to declare its own size.
                    placement.length = (uint)Marshal.SizeOf(placement);
                    User32.GetWindowPlacement(window.Handle, out placement);
                    bool restoreToMaximized =
                        ((User32.WindowPlacementFlag)placement.flags).HasFlag(User32.WindowPlacementFlag.WPF_RESTORETOMAXIMIZED);

                    // A minimized or maximized window stores its restore bounds, so reopening it
                    // in Normal state uses the last normal geometry. Both values are saved in
                    // device-independent units.
                    var location = (window.WindowState != FormWindowState.Normal) ? window.RestoreBounds.Location : window.Location;
                    var size = (window.WindowState == FormWindowState.Normal) ? window.Size : window.RestoreBounds.Size;
                    state.OpenWindows.Add(
                        new WindowState.OpenWindow
                        {
                            State = window.WindowState,
                            RestoreToMaximized = restoreToMaximized,
                            Location = Scaling.Px2Dp(location, window),
                            Size = Scaling.Px2Dp(size, window),
                            ObjectId = window.ForegroundObjectId,
                            UserId = window.UserId
                        }
                    );
                }
            }
            global::Desktop.Properties.Settings.Default.WindowState = state;
            global::Desktop.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Closes the tray balloon only if it is a notification for this object; any other balloon
        /// is left open.
        /// </summary>
        public void DismissNotificationsFor(string objectId)
        {
            if (_taskbarIcon != null && _taskbarIcon.CustomBalloon != null &&
                _taskbarIcon.CustomBalloon.Child is NotificationBubble)
            {
                var popup = (NotificationBubble)_taskbarIcon.CustomBalloon.Child;
                if (popup.ObjectId == objectId)
                {
                    _taskbarIcon.CloseBalloon();
                }
            }
        }

        /// <summary>
        /// Dev builds point jump list entries at the running executable. Installed builds point at
        /// Update.exe one directory up, and a missing Update.exe throws. InitInitJumpList catches
        /// that throw.
        /// </summary>
        private static string GetApplicationPath()
        {
            string exe = Assembly.GetExecutingAssembly().Location;
            if (Build.IsDevBuild())
            {
                return exe;
            }
            string updateExe = Path.Combine(Path.GetDirectoryName(exe), "..\\Update.exe");
            FileInfo updateExeFileInfo = new FileInfo(updateExe);
            if (!updateExeFileInfo.Exists)
            {
                throw new Exception("Update.exe not found at: " + updateExe);
            }
            return updateExeFileInfo.FullName;
        }

        /// <summary>
        /// In dev builds the URL is the only argument. In installed builds it follows "-a", and
        /// Update.exe starts the app with it. JumpList_JumpItemsRejected relies on the URL being
        /// the last space-separated token.
        /// </summary>
        private static string GetApplicationArguments(string url)
        {
            // Command line args parsed in Squirrel are not quoted, so Update encodes our unquoted url in a
            // b64 blob to prevent whitespace issues. See: http://bit.ly/1W5F0hP
            // Handlers are parsed in AppConfigurer::ConfigureAppListener.cs.
            if (Build.IsDevBuild())
            {
                return url;
            }
            return "--processStart Jaltetra.exe -a " + url;
        }

        /// <summary>
        /// Called at startup and after each change to the recent list; any failure is logged and
        /// the jump list is left unchanged.
        /// </summary>
        private void InitJumpList()
        {
            try
            {
                DoInitJumpList();
            }
            catch (Exception e)
            {
                Logging.Exception(new NonFatalJumpListException(e));
            }
        }

        /// <summary>
        /// Rebuilds the jump list from the Recent setting, newest first, since entries are appended
        /// at the end.
        /// </summary>
        private void DoInitJumpList()
        {
            if (global::Desktop.Properties.Settings.Default.Recent == null)
            {
                global::Desktop.Properties.Settings.Default.Recent = new List<string>();
                global::Desktop.Properties.Settings.Default.Save();
            }

            string exe = GetApplicationPath();
            JumpList jumpList = new JumpList();
            // A single bad entry (null, or no comma) stops the loop; then the whole stored list
            // and every task built so far are discarded.
            var corrected = false;
            foreach (var recent in global::Desktop.Properties.Settings.Default.Recent.AsEnumerable().Reverse())
            {
                if (recent == null)
                {
                    corrected = true;
                    break;
                }
                // Split into at most two parts, so commas in a title survive: "abc,Hello, world"
                // gives ID "abc" and title "Hello, world".
                string[] idAndTitle = recent.Split(new char[] { ',' }, 2);
                if (idAndTitle.Length != 2)
                {
                    corrected = true;
                    break;
                }
                string id = idAndTitle[0];
                string title = idAndTitle[1];

                var recentTask = new JumpTask
                {
                    Title = title,
                    Arguments = GetApplicationArguments("jaltetra://" + id),
                    CustomCategory = Localization._("Recent"),
                    IconResourcePath = Assembly.GetExecutingAssembly().Location,
                    ApplicationPath = exe,
                };
                jumpList.JumpItems.Add(recentTask);
            }
            if (corrected)
            {
                global::Desktop.Properties.Settings.Default.Recent.Clear();
                global::Desktop.Properties.Settings.Default.Save();
                jumpList.JumpItems.Clear();
                Logging.Error("Corrupt recents list detected, clearing.");
            }
            jumpList.ShowFrequentCategory = true;
            jumpList.ShowRecentCategory = true;
            jumpList.JumpItemsRejected += JumpList_JumpItemsRejected;

            JumpList.SetJumpList(System.Windows.Application.Current, jumpList);
        }

        /// <summary>
        /// Takes the IDs of tasks the shell refused out of the Recent setting and rebuilds the jump
        /// list.
        /// </summary>
        private void JumpList_JumpItemsRejected(object sender, JumpItemsRejectedEventArgs e)
        {
            HashSet<string> removeIds = new HashSet<string>();
            foreach (var item in e.RejectedItems)
            {
                // An unexpected item or argument clears the stored list and stops. The filter
                // below then runs on an empty list.
                if (item.GetType() != typeof(JumpTask))
                {
                    Logging.Error("Unexpected item: " + item);
                    global::Desktop.Properties.Settings.Default.Recent.Clear();
                    global::Desktop.Properties.Settings.Default.Save();
                    break;
                }
                var jumpTask = (JumpTask)item;
                // The URL is taken as the last whitespace-separated token of the arguments,
                // matching both forms that GetApplicationArguments builds.
                string idRaw = jumpTask.Arguments.Split().Last();
                if (!idRaw.StartsWith("jaltetra://"))
                {
                    Logging.Error("Invalid arguments: " + idRaw);
                    global::Desktop.Properties.Settings.Default.Recent.Clear();
                    global::Desktop.Properties.Settings.Default.Save();
                    break;
                }
                removeIds.Add(idRaw.Substring("jaltetra://".Length));
            }

            var newRecents = new List<string>();
            foreach (var recent in global::Desktop.Properties.Settings.Default.Recent)
            {
                string[] idAndTitle = recent.Split(new char[] { ',' }, 2);
                if (!removeIds.Contains(idAndTitle[0]))
                {
                    newRecents.Add(recent);
                }
            }
            global::Desktop.Properties.Settings.Default.Recent = newRecents;
            global::Desktop.Properties.Settings.Default.Save();
            InitJumpList();
        }

        /// <summary>
        /// Called as the user opens objects; only thread IDs with a title are recorded.
        /// </summary>
        public void SetForegroundObject(string id, string title)
        {
            if (id == null || title == null || Ids.GetType(id) != Ids.THREAD)
            {
                return;
            }

            // Any older entry with the same ID is dropped, so an object appears once and moves to
            // the newest end.
            var recents = new List<string>();
            foreach (var recent in global::Desktop.Properties.Settings.Default.Recent)
            {
                string[] idAndTitle = recent.Split(new char[] { ',' }, 2);
                if (id != idAndTitle[0])
                {
                    recents.Add(recent);
                }
            }

            recents.Add(id + "," + title);
            // Keeps the last five entries in their original order. Adding "f" to [a,b,c,d,e] gives
            // [b,c,d,e,f]; reopening "c" in that list gives [b,d,e,f,c].
            global::Desktop.Properties.Settings.Default.Recent = recents.AsEnumerable().Reverse().Take(MaxRecentItems).Reverse().ToList();
            global::Desktop.Properties.Settings.Default.Save();

            InitJumpList();
        }

        /// <summary>
        /// Runs once after startup on the dispatcher.
        /// </summary>
        private void RestoreWindowState()
        {
            // A silent restart after an update opens no windows at all, not even a default one.
            // The app comes back with only its tray icon, and the flag is cleared for next time.
            if (global::Desktop.Properties.Settings.Default.SilentRestart)
            {
                global::Desktop.Properties.Settings.Default.SilentRestart = false;
                global::Desktop.Properties.Settings.Default.Save();
                return;
            }

            int windowCount = 0;
            int maxStartingWindows = 8;
            if (_syncers.Count > 0)
            {
                var state = global::Desktop.Properties.Settings.Default.WindowState;
                if (state != null)
                {
                    // Only the newest eight saved windows are reopened. With 10 saved, indices 2
                    // through 9 are used.
                    for (var i = Math.Max(0, state.OpenWindows.Count - maxStartingWindows); i < state.OpenWindows.Count; ++i)
                    {
                        var win = state.OpenWindows[i];
                        if (win.UserId != null)
                        {
                            // A window saved for an account that is no longer signed in is skipped
                            // and logged.
                            if (!_syncers.ContainsKey(win.UserId))
                            {
                                Logging.Error("No syncer for user ID " + win.UserId + " despite window.");
                                continue;
                            }
                            var syncer = _syncers[win.UserId];
                            var window = new MainWindow(syncer, win.ObjectId, null)
                            {
                                WindowState = win.State,
                                StartPosition = FormStartPosition.Manual
                            };

                            var location = Scaling.Dp2Px(win.Location, window);
                            var size = Scaling.Dp2Px(win.Size, window);
                            // A Normal window gets its geometry right away. For a minimized or
                            // maximized window, setting it is queued with BeginInvoke, so it runs
                            // on the message loop after NewWindow below has shown the window.
                            if (window.WindowState == FormWindowState.Normal)
                            {
                                window.Location = location;
                                window.Size = size;
                            }
                            else
                            {
                                window.BeginInvoke(
                                    new MethodInvoker(
                                        delegate
                                        {
                                            window.Location = location;
                                            window.Size = size;
                                        }
                                     )
                                );
                            }

                            // DANGER: winform/wpf has initial state consistency issues during
                            // maximize. It will result in a maximized window that doesn't fill the
                            // screen until the window is restored and reamaximized. Reset the
                            // WINDOWPLACEMENT state here to consistent with a max window.
                            if (win.RestoreToMaximized)
                            {
                                window.BeginInvoke(
                                    new MethodInvoker(
                                        delegate
                                        {
                                            User32.WINDOWPLACEMENT placement = new User32.WINDOWPLACEMENT();
                                            placement.length = (uint)Marshal.SizeOf(placement);
                                            User32.GetWindowPlacement(window.Handle, out placement);
                                            placement.flags |= (uint)User32.WindowPlacementFlag.WPF_RESTORETOMAXIMIZED;
                                            User32.SetWindowPlacement(window.Handle, ref placement);
                                        }
                                    )
                                );
                            }

                            // Counts reopened windows; with none, a default window is opened below
                            // unless file imports opened some.
                            windowCount += 1;
                            NewWindow(window);
                        }
                    }
                }
            }

            if (!NewImportWindows(ClearFileImports()))
            {
                if (windowCount == 0)
                {
                    InitialWindow();
                }
            }
        }

        /// <summary>
        /// Closes every window before showing a blocking message box. Statuses other than the ones
        /// listed show no dialog.
        /// </summary>
        public void HandleSyncerInitError(User user, ApplicationBridge.InitStatus status)
        {
            Check.True(status != ApplicationBridge.InitStatus.OK);

            foreach (var window in OpenWindows)
            {
                window.Close();
            }

            String title = Localization._("Critical Error");
            switch (status)
            {
                case ApplicationBridge.InitStatus.DB_OPEN_FAILED:
                    var message = Localization._("We could not load your documents because another program has locked your Quip database. Please close any other programs which might have access to your database file, and then retry.");
                    message += "\n\n";
                    message += Localization._("Restarting your computer will likely fix this problem.");
                    // Retry restarts the whole process through the update restart path; Cancel
                    // signs out and keeps the database.
                    var retry = MessageBox.Show(message, title, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    if (retry == DialogResult.Retry)
                    {
                        RestartForAutoUpdate();
                    }
                    else
                    {
                        SignOut(false);
                    }
                    break;
                case ApplicationBridge.InitStatus.DB_INIT_FAILED:
                case ApplicationBridge.InitStatus.DB_RECOVERY_FAILED:
                case ApplicationBridge.InitStatus.DB_MIGRATE_FAILED:
                    var initMessage = Localization._("We could not load your documents because your Quip database has become corrupted. Would you like to try clearing your database?");
                    initMessage += "\n\n";
                    initMessage += Localization._("Don't worry, all the documents and messages you've already saved to the cloud will be safe, and will be synced back to this computer once the problem is resolved.");

                    // OK signs out and deletes the database; Cancel signs out and keeps it.
                    var result = MessageBox.Show(initMessage, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
                    SignOut(result == DialogResult.OK);
                    break;
            }
        }

        public void HandleSyncerDatabaseWriteError()
        {
            if (_hasShownWriteErrorDialog)
            {
                // Only show one dialog.
                return;
            }

            // Hack: ensure we only show a single dialog in case the database is in a weird
            // state and generates many errors.
            _hasShownWriteErrorDialog = true;

            var title = Localization._("Critical Error");
            // The dialog is modal and blocks until dismissed, then the app quits.
            var message = Localization._("We could not write the latest changes to the database. Please quit the app and contact support@company.example if this error persists.");
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);

            Exit();
        }

        /// <summary>
        /// Runs first in Main. Squirrel's install, update and uninstall launches are handled here,
        /// and dev builds skip it.
        /// </summary>
        private static void HandleAppUpdateEvents()
        {
            if (AppUpdateDisabled)
            {
                return;
            }
            using (UpdateManager manager = UpdateManager)
            {
                SquirrelAwareApp.HandleEvents(
                    onInitialInstall: v => manager.CreateShortcutForThisExe(),
                    onAppUpdate: v => manager.CreateShortcutForThisExe(),
                    onAppUninstall: v => {
                        try
                        {
                            manager.RemoveShortcutForThisExe();
                        }
                        catch (Exception e)
                        {
                            Logging.Error("Could not remove shortcuts, is this a debug build? " + e);
                        }
                        // On uninstall, the registry entries are removed and every running
                        // instance is told to exit. The 5-second pause gives them time to react
                        // before the data directory is deleted.
                        Registry.RemoveProgId();

                        // We need to send WM_EXIT_JALTETRA to every instance of the app so that they can clear setup registry entries before we
                        // try and delete the directory using UAC-less mechanisms.
                        User32.PostMessage(
                            (IntPtr)User32.HWND_BROADCAST,
                            Win32.WM_EXIT_JALTETRA,
                            IntPtr.Zero,
                            IntPtr.Zero);
                        Thread.Sleep(5000);

                        DeleteBaseDataPath();
                    });
            }
        }

        /// <summary>
        /// Blocks the calling thread until the asynchronous delete finishes, because the uninstall
        /// callback that calls it is synchronous.
        /// </summary>
        private static void DeleteBaseDataPath()
        {
            Task.Run(async () =>
            {
                await SquirrelUtility.DeleteDirectoryWithFallbackToNextReboot(Build.GetBaseDataPath());
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The callback always runs exactly once with an error string, which is null or empty on
        /// success, after the result has been logged.
        /// </summary>
        public static void UploadDiagnostic(Action<string> callback)
        {
            Action<string> diagnosticCallback = delegate (string error)
            {
                if (!String.IsNullOrEmpty(error))
                {
                    Logging.Error("Could not upload diagnostic report: " + error);
                }
                else
                {
                    Logging.Info("Diagnostic report uploaded.");
                }
                callback(error);
            };

            // An account with an auth token is required; without one, the callback gets an error
            // and nothing is uploaded.
            User activeUser = Accounts.ArbitraryUser;
            if (activeUser == null || activeUser.AuthToken == null)
            {
                diagnosticCallback("Invalid auth token");
                return;
            }

            // The time is stored before the report is generated. Main turns on logging at every
            // launch within 10 minutes of it.
            global::Desktop.Properties.Settings.Default.DiagnosticTime = DateTime.Now;
            global::Desktop.Properties.Settings.Default.Save();
            string diagnostic = ApplicationBridge.GenerateDiagnostic();
            if (String.IsNullOrEmpty(diagnostic))
            {
                diagnosticCallback("Could not generate diagnostic report.");
                return;
            }

            Api.UploadDiagnostic(activeUser.AuthToken, diagnostic, diagnosticCallback);
        }

        private static string UpdateUrl()
        {
            return $"{Host.WebBaseUrl}/downloads/updater/{Build.GetVersion()}";
        }

        /// <summary>
        /// A new manager on every read, so callers own it and dispose of it (both use a using
        /// block). Headers mark employee and tester accounts and list every signed-in user ID.
        /// </summary>
        private static UpdateManager UpdateManager
        {
            get
            {
                bool employee = Accounts.IsLoggedIn() && Accounts.HasEmployeeAccount();
                bool tester = Accounts.IsLoggedIn() && Accounts.HasTesterAccount();
                var userIds = Accounts.Instance.Users.Select(u => u.UserId);
                var webClient = IoUtils.CreateWebClient();
                if (employee)
                {
                    webClient.Headers["X-Quip-Employee"] = "1";
                }
                if (tester)
                {
                    webClient.Headers["X-Quip-Trusted-Tester"] = "1";
                }
                if (userIds.Any())
                {
                    webClient.Headers["X-Quip-Users"] = string.Join(",", userIds);
                }
                return new UpdateManager(UpdateUrl(), null, null, new FileDownloader(webClient));
            }
        }

        [STAThread]
        private static void Main()
        {
            if (global::Desktop.Properties.Settings.Default.ShowConsole)
            {
                Kernel32.AllocConsole();
            }

            // A diagnostic within the last 10 minutes enables logging on this launch too, just as
            // dev builds do.
            bool recentDiagnostic = DateTime.Now.Subtract(global::Desktop.Properties.Settings.Default.DiagnosticTime).TotalMinutes < 10;
            if (Build.IsDevBuild() || recentDiagnostic)
            {
                ApplicationBridge.InitializeLogging();
                if (recentDiagnostic)
                {
                    Logging.Warn("Enabling logging due to recent diagnostic report.");
                }
            }

            // Specifically the first thing we do on startup is handle squirrel events, because we exit
            // Main when we get one.
            HandleAppUpdateEvents();

            // Handle opening arguments as file paths.
            AddFileImports(Environment.GetCommandLineArgs().Skip(1).Where((s) => s != "--squirrel-firstrun").ToArray());

            // Creating the mutex with ownership requested and then waiting with a zero timeout
            // succeeds only for the first instance. A later instance fails at once, so it
            // broadcasts an activate message and exits.
            Mutex mutex = new Mutex(true, MutexName(""));
            if (!mutex.WaitOne(TimeSpan.Zero, true))
            {
                // If we cannot own the mutex, activate the running instance of Quip.
                User32.PostMessage(
                    (IntPtr)User32.HWND_BROADCAST,
                    Win32.WM_ACTIVATE_JALTETRA,
                    IntPtr.Zero,
                    IntPtr.Zero);
                return;
            }
            Application.EnableVisualStyles();

            Check.SetMainThread();
            ApplicationBridge.SetMainThread();

            // Translations are loaded on a worker thread while startup continues; the discard
            // means no one waits on this task.
            _ = Task.Run(() => Localization.Translations.Value); // Prefetch translations asynchronously.

            DeviceVersion.Init(
                Build.GetVersion(),
                Build.GetBuildNumber(),
                Environment.OSVersion.Version.ToString(),
                Build.GetMakeAndModel());

            Registry.UpdateRegistry();

            // Instance is assigned only after the constructor finishes. Code reached from the
            // constructor that reads Instance gets null until then.
            Instance = new ApplicationController(mutex);
            Application.Run(Instance);
        }

        /// <summary>
        /// Entries carry the leading dot and are lower case.
        /// </summary>
        internal static readonly string[] ImportFileExtensions =
        {
            ".csv",
            ".doc", ".docx",
            ".odf", ".ods", ".odt",
            ".pdf",
            ".htm", ".html",
            ".rtf",
            ".txt",
            ".xls", ".xlsx",
        };

        /// <summary>
        /// The pending-import list is a plain text file named "Flags" next to the executable, one
        /// path per line.
        /// </summary>
        private static string FileImportsName()
        {
            var baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(baseDir, "Flags");
        }

        /// <summary>
        /// Appends paths to any list already stored, so several launches before activation all keep
        /// their files. If the shared lock isn't taken within 5 seconds, the paths are dropped.
        /// </summary>
        private static void AddFileImports(string[] filePaths)
        {
            if (!filePaths.Any())
            {
                return;
            }
            Logging.Info("IMPORT: Storing files for import: " + String.Join(", ", filePaths.Select(s => '"' + s + '"')));
            // The named mutex serializes access to the Flags file between this process and any
            // other instance, including the one that later reads it in ClearFileImports.
            var mutex = new Mutex(false, MutexName("_Import"));
            if (mutex.WaitOne(TimeSpan.FromSeconds(5), true))
            {
                try
                {
                    var filenameFile = new FileInfo(FileImportsName());
                    if (filenameFile.Exists)
                    {
                        filePaths = File.ReadAllLines(filenameFile.FullName).ToList().Concat(filePaths).ToArray();
                    }
                    File.WriteAllLines(FileImportsName(), filePaths);
                }
                catch (Exception e)
                {
                    Logging.Exception(e);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            else
            {
                Logging.Error("Could not acquire import lock, skipping file import.");
            }
        }

        /// <summary>
        /// Reads and deletes the stored list under the same lock, so each path is handed out once.
        /// Read errors give an empty result.
        /// </summary>
        private static string[] ClearFileImports()
        {
            var result = new string[] { };
            var mutex = new Mutex(false, MutexName("_Import"));
            if (mutex.WaitOne(TimeSpan.FromSeconds(5), true))
            {
                try
                {
                    var filenameFile = new FileInfo(FileImportsName());
                    if (filenameFile.Exists)
                    {
                        result = File.ReadAllLines(filenameFile.FullName);
                        filenameFile.Delete();
                    }
                }
                catch (Exception e)
                {
                    result = new string[] { };
                    Logging.Exception(e);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            else
            {
                Logging.Error("Could not acquire import lock, skipping file import.");
            }
            mutex.Dispose();
            if (result.Any())
            {
                Logging.Info("IMPORT: Retrieved files for import: " + String.Join(", ", result.Select(s => '"' + s + '"')));
            }
            // At most the first five paths are returned; the rest were already deleted with the
            // file.
            return result.Take(5).ToArray();
        }

        /// <summary>
        /// Format is machine_user_assembly_DevFlagSuffix, where the flag prints as True or False.
        /// Dev and installed builds therefore get separate mutexes, and the import lock differs
        /// only by its suffix.
        /// </summary>
        private static string MutexName(string suffix)
        {
            return String.Format("{0}_{1}_{2}_{3}{4}",
                Environment.MachineName,
                Environment.UserName,
                Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name),
                // Do not include auth token so changing users respects the mutex.
                Build.IsDevBuild(),
                suffix);
        }
    }
}
