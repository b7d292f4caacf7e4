/*
 * Registers per-user link-protocol and open-with entries under HKCU Software\Classes. The newest
 * installed build is registered under one prog id, and dev builds also register the running
 * assembly under a second one. Every step creates keys on demand via EditKey. Failures in either
 * public entry point are logged, not thrown.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Reflection;

namespace Desktop
{
	internal class Registry
	{
		internal static void UpdateRegistry()
		{
			try
			{
				var prodExePath = GetProdExePath();
				// No installed app-* folder means no production entry; a missing base folder
				// throws and is logged below.
				if (prodExePath != null)
				{
					DoUpdateRegistry("Jaltetra", "Jaltetra",
						string.Format("\"{0}\" \"%1\"", prodExePath));
				}

				if (!Build.IsDevBuild()) return;

				var exePath = Assembly.GetExecutingAssembly().Location;
				DoUpdateRegistry("Jaltetra (Dev)", "JaltetraDev",
					string.Format("\"{0}\" \"%1\"", exePath));
			}
			catch (Exception e)
			{
				Logging.Exception(e, "UpdateRegistry");
			}
		}

		internal static void RemoveProgId()
		{
			try
			{
				EditKey(@"Software\Classes", delegate(RegistryKey key)
				{
					// Each tree is checked first because DeleteSubKeyTree throws on a missing key.
					using (var jaltetra = key.OpenSubKey("Jaltetra"))
						if (jaltetra != null)
							key.DeleteSubKeyTree("Jaltetra");
					using (var jaltetraDev = key.OpenSubKey("JaltetraDev"))
						if (jaltetraDev != null)
							key.DeleteSubKeyTree("JaltetraDev");
				});
			}
			catch (Exception e)
			{
				Logging.Exception(e, "RemoveProgId");
			}
		}

		private static void DoUpdateRegistry(string friendlyName, string progId,
			string startupCommand)
		{
			string key = null;

			key = string.Format(@"Software\Classes\{0}", progId);
			EditKey(key, key_ => key_.SetValue(null, friendlyName));
			// An empty "URL Protocol" value is the Windows marker that lets the prog id serve as a
			// link scheme.
			EditKey(key, key_ => key_.SetValue("URL Protocol", ""));

			key = string.Format(@"Software\Classes\{0}\DefaultIcon", progId);
			// The icon always comes from the newest installed build, also for the dev entry, and
			// is skipped when none is installed.
			var prodExePath = GetProdExePath();
			if (prodExePath != null)
				EditKey(key, key_ =>
					key_.SetValue(null,
						Path.Combine(new FileInfo(prodExePath).DirectoryName, "app.ico")));

			key = string.Format(@"Software\Classes\{0}\shell\open", progId);
			EditKey(key, key_ => key_.SetValue("FriendlyAppName", friendlyName));

			key = string.Format(@"Software\Classes\{0}\shell\open\command", progId);
			// The command is the quoted exe plus a quoted "%1", so the opened link or file arrives
			// as one argument.
			EditKey(key, key_ => key_.SetValue(null, startupCommand));

			foreach (var extension in ApplicationController.ImportFileExtensions)
				UpdateFileExtension(extension, progId);
		}

		private static void UpdateFileExtension(string extension, string progId)
		{
			var key = string.Format(
				@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{0}\OpenWithProgids",
				extension);
			// Adds the prog id to the extension's OpenWithProgids list with an empty binary value.
			EditKey(key, key_ => key_.SetValue(progId, new byte[] { }));
		}

		/// <summary>
		/// CreateSubKey opens or creates the key with write access; the key is disposed after the
		/// action runs, and a null key is logged and reported as false.
		/// </summary>
		private static bool EditKey(string key, Action<RegistryKey> action)
		{
			using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key,
				RegistryKeyPermissionCheck.ReadWriteSubTree))
			{
				if (k == null)
				{
					Logging.Error("Could not open registry key: " + key);
					return false;
				}
				action(k);
				return true;
			}
		}

		private static int DirToBuildNumber(string dir)
		{
			// "app-1.2.3" becomes Version 1.2.3; a folder whose suffix does not parse throws out
			// to the caller's catch.
			var version = Path.GetFileName(dir).Substring("app-".Length);
			return Build.GetBuildNumber(System.Version.Parse(version));
		}

		private static string GetProdExePath()
		{
			var baseDir = Path.Combine(Environment.GetFolderPath(
				Environment.SpecialFolder.LocalApplicationData), "Jaltetra");

			// Picks the app-* folder with the highest build number, or null if there are none.
			var productionExeDir = Directory.GetDirectories(baseDir, "app-*")
				.OrderBy(DirToBuildNumber)
				.LastOrDefault();

			return productionExeDir != null
				? Path.Combine(productionExeDir, "Jaltetra.exe")
				: null;
		}
	}
}
