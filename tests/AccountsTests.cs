/*
 * Tests of the saved accounts: users.dat written encrypted and read back, the users Load keeps or
 * the file it deletes, RemoveAccount, and the end-user and logging rules drawn from the users'
 * flags. Accounts.Instance lives for the whole process, so each test starts and ends with no users
 * and no file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Desktop.Tests
{
    public class AccountsTests : IDisposable
    {
        public AccountsTests()
        {
            Reset();
        }

        public void Dispose()
        {
            Reset();
        }

        private static void Reset()
        {
            Accounts.Instance.Clear();
            Accounts.DeleteLoginFile();
        }

        private static string UsersFile
        {
            get { return Path.Combine(Build.GetBaseDataPath(), "users.dat"); }
        }

        private static User NewUser(string userId, string notifyWebSocketUrl, bool employee = false, bool tester = false)
        {
            return new User(userId, "token-" + userId, "folder-" + userId, "ws://docker.example:10000/ws",
                notifyWebSocketUrl, employee, tester);
        }

        // users.dat holds no plain text and nothing after the XML, and Load brings back the users
        // that have a notify socket.
        [Fact]
        public void UsersFileIsEncryptedAndLoadKeepsUsersWithNotifySocket()
        {
            var accounts = Accounts.Instance;
            accounts.Users.Add(NewUser("kept", "ws://docker.example:10000/notify", tester: true));
            for (var i = 0; i < 4; i++)
                accounts.Users.Add(NewUser("dropped-" + i, null));
            accounts.MultiAccountId = "multi-1";
            accounts.SaveState();

            Assert.DoesNotContain("token-kept", Encoding.UTF8.GetString(File.ReadAllBytes(UsersFile)));
            Assert.EndsWith("</Accounts>", Encoding.UTF8.GetString(Accounts.Unprotect(File.ReadAllBytes(UsersFile))),
                StringComparison.Ordinal);
            accounts.Clear();
            accounts.Load();

            var user = Assert.Single(accounts.Users);
            Assert.Equal("kept", user.UserId);
            Assert.Equal("token-kept", user.AuthToken);
            Assert.Equal("ws://docker.example:10000/notify", user.NotifyWebSocketUrl);
            Assert.True(user.Tester);
            Assert.Equal("multi-1", accounts.MultiAccountId);
        }

        // A users.dat that can't be decrypted is deleted and no user is loaded.
        [Fact]
        public void UndecryptableUsersFileIsDeletedOnLoad()
        {
            File.WriteAllBytes(UsersFile, Encoding.UTF8.GetBytes("not encrypted"));

            Accounts.Instance.Load();

            Assert.False(File.Exists(UsersFile));
            Assert.Empty(Accounts.Instance.Users);
        }

        // RemoveAccount drops that user and rewrites the file without it.
        [Fact]
        public void RemoveAccountRewritesFileWithoutTheUser()
        {
            var accounts = Accounts.Instance;
            accounts.Users.Add(NewUser("a", "ws://docker.example:10000/notify"));
            accounts.Users.Add(NewUser("b", "ws://docker.example:10000/notify"));
            accounts.SaveState();

            Accounts.RemoveAccount("a");

            Assert.Equal(new[] { "b" }, accounts.Users.Select(u => u.UserId));
            accounts.Clear();
            accounts.Load();
            Assert.Equal(new[] { "b" }, accounts.Users.Select(u => u.UserId));
        }

        // Outside dev builds an employee account ends end-user mode, and employee or tester
        // accounts turn logging on.
        [Fact]
        public void EndUserAndLoggingFollowAccountFlags()
        {
            var users = Accounts.Instance.Users;
            Assert.True(Accounts.IsEndUser());
            Assert.False(Accounts.IsLoggingEnabled());

            users.Add(NewUser("tester", "ws://n", tester: true));
            Assert.True(Accounts.IsEndUser());
            Assert.True(Accounts.IsLoggingEnabled());

            users.Clear();
            users.Add(NewUser("employee", "ws://n", employee: true));
            Assert.False(Accounts.IsEndUser());
            Assert.True(Accounts.IsLoggingEnabled());
        }
    }
}
