/*
 * Replaces the squirrel.windows updater library (namespace Squirrel): a PLAIN STAND-IN, not
 * rebuilt; it installs nothing. UpdateApp does read the release list: the RELEASES file in the
 * update folder given as the URL, fetched through the FileDownloader's WebClient (so its headers
 * go along), one "SHA1 filename size" line per package, and it answers the newest full package
 * whose version is above the running one, or null. HandleEvents runs the install, update or
 * uninstall callback that the command line names and then ends the process. Shortcuts are plain
 * Internet Shortcut files to this executable on the desktop and in the Start menu. RestartApp
 * starts this executable again and exits; DeleteDirectoryWithFallbackToNextReboot deletes a folder,
 * leaving what it can't delete to be removed at the next reboot.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    public interface IFileDownloader
    {
    }

    public class FileDownloader : IFileDownloader
    {
        public FileDownloader(WebClient providedClient)
        {
            WebClient = providedClient;
        }

        internal WebClient WebClient { get; }
    }

    public class ReleaseEntry
    {
        private static readonly Regex FullPackage = new Regex(@"-(\d+(?:\.\d+){1,3})-full\.nupkg$", RegexOptions.IgnoreCase);

        public Version Version { get; private set; }

        /// <summary>
        /// Reads one "SHA1 filename size" line; null for a line that names no full package.
        /// </summary>
        internal static ReleaseEntry Parse(string line)
        {
            string[] parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            long size;
            if (parts.Length != 3 || !long.TryParse(parts[2], out size))
            {
                return null;
            }
            Match match = FullPackage.Match(parts[1]);
            if (!match.Success)
            {
                return null;
            }
            return new ReleaseEntry { Version = UpdateManager.Normalize(Version.Parse(match.Groups[1].Value)) };
        }
    }

    public class UpdateManager : IDisposable
    {
        private readonly string _urlOrPath;
        private readonly FileDownloader _downloader;

        public UpdateManager(string urlOrPath, string applicationName, string rootDirectory, IFileDownloader urlDownloader)
        {
            _urlOrPath = urlOrPath;
            _downloader = urlDownloader as FileDownloader;
        }

        public async Task<ReleaseEntry> UpdateApp()
        {
            WebClient client = _downloader?.WebClient ?? new WebClient();
            string releases = await client.DownloadStringTaskAsync(_urlOrPath.TrimEnd('/') + "/RELEASES");
            Version running = Normalize(ThisAssembly.GetName().Version);
            return releases.TrimStart('\uFEFF')
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(ReleaseEntry.Parse)
                .Where(entry => entry != null && entry.Version > running)
                .OrderByDescending(entry => entry.Version)
                .FirstOrDefault();
        }

        public void CreateShortcutForThisExe()
        {
            string target = new Uri(ThisAssembly.Location).AbsoluteUri;
            foreach (string path in ShortcutPaths())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "[InternetShortcut]\r\nURL=" + target + "\r\n");
            }
        }

        public void RemoveShortcutForThisExe()
        {
            foreach (string path in ShortcutPaths())
            {
                File.Delete(path);
            }
        }

        public static void RestartApp()
        {
            Process.Start(ThisAssembly.Location);
            Environment.Exit(0);
        }

        public void Dispose()
        {
            _downloader?.WebClient?.Dispose();
        }

        internal static Version Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }

        private static Assembly ThisAssembly => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        private static string[] ShortcutPaths()
        {
            string name = Path.GetFileNameWithoutExtension(ThisAssembly.Location) + ".url";
            return new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), name)
            };
        }
    }

    public static class SquirrelAwareApp
    {
        public static void HandleEvents(Action<Version> onInitialInstall, Action<Version> onAppUpdate, Action<Version> onAppUninstall)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 2)
            {
                return;
            }
            Action<Version> callback;
            switch (args[1])
            {
                case "--squirrel-install": callback = onInitialInstall; break;
                case "--squirrel-updated": callback = onAppUpdate; break;
                case "--squirrel-uninstall": callback = onAppUninstall; break;
                default: return;
            }
            Version version;
            Version.TryParse(args.Length > 2 ? args[2] : "", out version);
            callback?.Invoke(version);
            Environment.Exit(0);
        }
    }

    public static class SquirrelUtility
    {
        private const int MoveFileDelayUntilReboot = 0x4;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool MoveFileEx(string existingFileName, string newFileName, int flags);

        public static Task DeleteDirectoryWithFallbackToNextReboot(string directoryPath)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (Directory.Exists(directoryPath))
                    {
                        Directory.Delete(directoryPath, true);
                    }
                }
                catch (Exception) when (Directory.Exists(directoryPath))
                {
                    // Files first, deepest folders last, so each folder is empty when its turn comes.
                    var paths = Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories)
                        .Concat(Directory.GetDirectories(directoryPath, "*", SearchOption.AllDirectories)
                            .OrderByDescending(path => path.Length))
                        .Concat(new[] { directoryPath });
                    foreach (string path in paths)
                    {
                        MoveFileEx(path, null, MoveFileDelayUntilReboot);
                    }
                }
            });
        }
    }
}
