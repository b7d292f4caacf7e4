/*
 * Keeps the signed-in users and a shared multi-account id in one lazily created Accounts object,
 * and persists it as XML encrypted for the current Windows user in users.dat under the base data
 * path. Load must run on that instance before the static queries reflect what is on disk.
 * AddAccount, RemoveAccount and SetMultiAccountId change the instance and rewrite the whole file
 * through SaveState. Protect and Unprotect wrap ProtectedData and return null instead of throwing
 * on a cryptographic failure, and Load treats that null as a reason to delete the file. The
 * employee and tester flags of the loaded users decide whether logging is turned on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;

namespace Desktop
{
	[Serializable]
	public class Accounts
	{
		public List<User> Users = new List<User>();
		public string MultiAccountId;
			
		/// <summary>
		/// Passed as the entropy to both Protect and Unprotect, so data saved with these bytes can
		/// only be read back with the same bytes, and changing them leaves existing users.dat files
		/// unreadable.
		/// </summary>
		static readonly byte[] AdditionalEntropy = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };

		/// <summary>
		/// Returns the first user in list order, or null when nobody is signed in.
		/// </summary>
		public static User ArbitraryUser
		{
			get
			{
				var accounts = Instance;
				return accounts.Users.Count > 0 ? accounts.Users[0] : null;
			}
		}

		public static bool IsLoggedIn()
		{
			return Instance.Users.Count > 0;
		}

		public static bool HasEmployeeAccount()
		{
			return Instance.Users.Any(user => user.Employee);
		}

		public static bool HasTesterAccount()
		{
			return Instance.Users.Any(user => user.Tester);
		}

		private static readonly Lazy<Accounts> Lazy = new Lazy<Accounts>(() => new Accounts());

		public static Accounts Instance
		{
			get
			{
				return Lazy.Value;
			}
		}

		/// <summary>
		/// Returns null when no user has that id; the match is exact, case-sensitive string
		/// equality.
		/// </summary>
		public static User GetUser(string userId)
		{
			return Instance.Users.FirstOrDefault(user => user.UserId.Equals(userId));
		}

		/// <summary>
		/// Dev builds never count as end-user builds; in other builds any employee account makes
		/// this false.
		/// </summary>
		public static bool IsEndUser()
		{
			if (Build.IsDevBuild())
			{
				return false;
			}
			else
			{
				return !Instance.Users.Any(user => user.Employee);
			}
		}

		public static bool IsLoggingEnabled()
		{
			if (Build.IsDevBuild())
			{
				return true;
			}
			else
			{
				return Instance.Users.Any(user => user.Employee || user.Tester);
			}
		}

		/// <summary>
		/// Decrypts and deserializes users.dat into a temporary Accounts, then copies only users
		/// that have a NotifyWebSocketUrl, so entries saved without one are dropped on load. If
		/// decryption fails the file is deleted. Any exception is logged and not rethrown, leaving
		/// whatever state had been reached.
		/// </summary>
		public void Load()
		{
			try
			{
				var credFile = GetCredentialsFilePath();
				if (File.Exists(credFile))
				{
					byte[] cipherText = File.ReadAllBytes(credFile);
					cipherText = Unprotect(cipherText);
					if (cipherText != null)
					{
						var serializer = new XmlSerializer(typeof(Accounts));
						Accounts loaded;
						using (MemoryStream m = new MemoryStream(cipherText))
						{
							loaded = (Accounts)serializer.Deserialize(m);
						}
						Users = loaded.Users.Where(u => u.NotifyWebSocketUrl != null).ToList();
						MultiAccountId = loaded.MultiAccountId;
						if (Users.Any())
						{
							HockeyApp.HockeyClient.Current.UpdateContactInfo(Users[0].UserId,
								"employee:" + HasEmployeeAccount() + ", tester:" + HasTesterAccount());
						}
					}
					else
					{
						DeleteLoginFile();
					}
					// Runs whether or not decryption succeeded, so a dev build still starts
					// logging when the file could not be read.
					if (IsLoggingEnabled())
					{
						ApplicationBridge.InitializeLogging();
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Error("Failed to load credentials: " + ex.Message);
			}
		}

		public void SetMultiAccountId(string multiAccountId)
		{
			MultiAccountId = multiAccountId;
			SaveState();
		}

		/// <summary>
		/// Changes memory only; the file keeps its contents until SaveState or DeleteLoginFile
		/// runs.
		/// </summary>
		public void Clear()
		{
			Users.Clear();
			MultiAccountId = null;
		}

		/// <summary>
		/// Appends without checking for an existing user with the same id, so adding an id twice
		/// leaves two entries and GetUser returns the first. MultiAccountId is overwritten and the
		/// file is saved before logging starts and the open windows refresh their buttons.
		/// </summary>
		public static User AddAccount(string userId, string authToken, string desktopFolderId,
			string webSocketUrl, string notifyWebSocketUrl, bool employee, bool tester, string multiAccountId)
		{
			User user = new User(userId, authToken, desktopFolderId, webSocketUrl, notifyWebSocketUrl, employee, tester);
			Instance.Users.Add(user);
			Instance.MultiAccountId = multiAccountId;
			Instance.SaveState();
			// We don't know whether we're employee or tester yet, so let creation of
			// the HockeyApp log handler be postponed until we do have that information.
			if (IsLoggingEnabled())
			{
				ApplicationBridge.InitializeLogging();
			}
			foreach (MainWindow window in ApplicationController.OpenWindows)
			{
				window.UpdateWindowButtons();
			}
			HockeyApp.HockeyClient.Current.UpdateContactInfo(user.UserId, user.Employee.ToString());
			return user;
		}

		/// <summary>
		/// When no user has that id, Remove receives null and removes nothing, but the file is
		/// still rewritten.
		/// </summary>
		public static void RemoveAccount(string userId)
		{
			User user = GetUser(userId);
			Instance.Users.Remove(user);
			Instance.SaveState();
		}

		/// <summary>
		/// Serializes the singleton Instance rather than this object. The XML is encrypted before
		/// it reaches disk, and the whole file is replaced.
		/// </summary>
		public void SaveState()
		{
			MemoryStream output = new MemoryStream();
			XmlSerializer writer = new XmlSerializer(typeof(Accounts));
			writer.Serialize(output, Instance);

			output.Position = 0;
			var bytes = output.ToArray();
			bytes = Protect(bytes);

			File.WriteAllBytes(GetCredentialsFilePath(), bytes);
		}

		public static void DeleteLoginFile()
		{
			File.Delete(GetCredentialsFilePath());
		}

		private static string GetCredentialsFilePath()
		{
			return Path.Combine(Build.GetBaseDataPath(), "users.dat");
		}

		/// <summary>
		/// Encrypts with the current Windows user's key, so another Windows user cannot decrypt the
		/// file; returns null on a CryptographicException.
		/// </summary>
		public static byte[] Protect(byte[] data)
		{
			try
			{
				return ProtectedData.Protect(data, AdditionalEntropy, DataProtectionScope.CurrentUser);
			}
			catch (CryptographicException e)
			{
				Logging.Error("Error occurred during encryption: " + e.Message);
				return null;
			}
		}

		public static byte[] Unprotect(byte[] data)
		{
			try
			{
				return ProtectedData.Unprotect(data, AdditionalEntropy, DataProtectionScope.CurrentUser);
			}
			catch (CryptographicException e)
			{
				Logging.Error("Error occurred during decryption: " + e.Message);
				return null;
			}
		}
	}
}
