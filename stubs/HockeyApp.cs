/*
 * Replaces the HockeySDK crash-report library (namespaces HockeyApp and HockeyApp.Internal): a
 * PLAIN STAND-IN, not rebuilt; nothing is sent anywhere. HockeyClient.Current is one shared client.
 * Configure returns the object whose three Register calls hook the given actions to the
 * unhandled-exception events they name; each such exception is also kept as a report. A report is
 * the exception's text with the contact values last given to UpdateContactInfo, kept as a file in
 * a folder under the local application data folder. SendCrashesAsync answers whether any reports
 * were pending and deletes them.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
using HockeyApp.Internal;

namespace HockeyApp
{
    public interface IHockeyClient
    {
        IHockeyClientConfigurable Configure(string appId);
        Task<bool> SendCrashesAsync(bool ignoreDefer);
        void UpdateContactInfo(string userId, string contactInfo);
    }

    public interface IHockeyClientConfigurable
    {
        IHockeyClientConfigurable RegisterCustomUnhandledExceptionLogic(Action<UnhandledExceptionEventArgs> customAction);
        IHockeyClientConfigurable RegisterCustomDispatcherUnhandledExceptionLogic(Action<DispatcherUnhandledExceptionEventArgs> customAction);
        IHockeyClientConfigurable RegisterCustomUnobserveredTaskExceptionLogic(Action<UnobservedTaskExceptionEventArgs> customAction);
    }

    public class HockeyClient : IHockeyClient, IHockeyClientInternal
    {
        private static readonly string ReportFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HockeyApp", "CrashReports");
        private readonly object _sync = new object();
        private string _appId;
        private string _userId;
        private string _contactInfo;

        public static IHockeyClient Current { get; } = new HockeyClient();

        private HockeyClient()
        {
        }

        public IHockeyClientConfigurable Configure(string appId)
        {
            _appId = appId;
            return new HockeyClientConfigurable(this);
        }

        public void UpdateContactInfo(string userId, string contactInfo)
        {
            _userId = userId;
            _contactInfo = contactInfo;
        }

        public Task HandleExceptionAsync(Exception ex)
        {
            lock (_sync)
            {
                Directory.CreateDirectory(ReportFolder);
                string name = "crash-" + DateTime.UtcNow.Ticks + "-" + Guid.NewGuid().ToString("N") + ".log";
                File.WriteAllText(Path.Combine(ReportFolder, name),
                    "App: " + _appId + "\r\nUser: " + _userId + "\r\nContact: " + _contactInfo +
                    "\r\nTime: " + DateTime.UtcNow.ToString("o") + "\r\n\r\n" + ex);
            }
            return Task.FromResult(true);
        }

        public Task<bool> SendCrashesAsync(bool ignoreDefer)
        {
            bool pending = false;
            lock (_sync)
            {
                if (Directory.Exists(ReportFolder))
                {
                    foreach (string file in Directory.GetFiles(ReportFolder, "crash-*.log"))
                    {
                        pending = true;
                        try
                        {
                            File.Delete(file);
                        }
                        catch (IOException)
                        {
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                    }
                }
            }
            return Task.FromResult(pending);
        }
    }

    /// <summary>
    /// Kept apart from HockeyClient so that loading the client does not need the WPF types these
    /// signatures name.
    /// </summary>
    internal class HockeyClientConfigurable : IHockeyClientConfigurable
    {
        private readonly HockeyClient _client;

        public HockeyClientConfigurable(HockeyClient client)
        {
            _client = client;
        }

        public IHockeyClientConfigurable RegisterCustomUnhandledExceptionLogic(Action<UnhandledExceptionEventArgs> customAction)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                customAction(args);
                Keep(args.ExceptionObject as Exception);
            };
            return this;
        }

        public IHockeyClientConfigurable RegisterCustomDispatcherUnhandledExceptionLogic(Action<DispatcherUnhandledExceptionEventArgs> customAction)
        {
            var application = System.Windows.Application.Current;
            if (application != null)
            {
                application.DispatcherUnhandledException += (sender, args) =>
                {
                    customAction(args);
                    Keep(args.Exception);
                };
            }
            return this;
        }

        public IHockeyClientConfigurable RegisterCustomUnobserveredTaskExceptionLogic(Action<UnobservedTaskExceptionEventArgs> customAction)
        {
            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                customAction(args);
                Keep(args.Exception);
            };
            return this;
        }

        private void Keep(Exception ex)
        {
            if (ex != null)
            {
                try
                {
                    _client.HandleExceptionAsync(ex);
                }
                catch (Exception)
                {
                    // A report that cannot be written is dropped.
                }
            }
        }
    }
}

namespace HockeyApp.Internal
{
    public interface IHockeyClientInternal
    {
        Task HandleExceptionAsync(Exception ex);
    }
}
