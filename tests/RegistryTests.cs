/*
 * Tests of the registry entries. Registering the link protocol and open-with keys
 * (Registry.UpdateRegistry) reads ApplicationController.ImportFileExtensions, which Mono can't
 * load, so under Mono the newest installed build is checked through GetProdExePath alone; removal
 * of the prog ids runs for real on Mono's file registry under HOME.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Desktop.Tests
{
    public class RegistryTests : IDisposable
    {
        private static readonly string InstallDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jaltetra");

        public void Dispose()
        {
            foreach (var app in new[] { "app-1.2.3", "app-1.10.0" })
            {
                if (Directory.Exists(Path.Combine(InstallDir, app)))
                {
                    Directory.Delete(Path.Combine(InstallDir, app));
                }
            }
            foreach (var progId in new[] { "Jaltetra", "JaltetraDev", "Other" })
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + progId, false);
            }
        }

        private static string GetProdExePath()
        {
            return (string)typeof(Registry).GetMethod("GetProdExePath", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, null);
        }

        private static bool Exists(string key)
        {
            using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key))
            {
                return k != null;
            }
        }

        // The exe registered is the one in the app-* folder with the highest version, compared as
        // versions (1.10.0 after 1.2.3); no app-* folder gives none.
        [Fact]
        public void NewestInstalledBuildIsRegistered()
        {
            Directory.CreateDirectory(InstallDir);
            Assert.Null(GetProdExePath());

            Directory.CreateDirectory(Path.Combine(InstallDir, "app-1.2.3"));
            Directory.CreateDirectory(Path.Combine(InstallDir, "app-1.10.0"));
            Assert.Equal(Path.Combine(InstallDir, "app-1.10.0", "Jaltetra.exe"), GetProdExePath());
        }

        // RemoveProgId deletes both prog ids, skips one that is missing, and leaves other keys.
        [Fact]
        public void RemoveProgIdDeletesBothProgIds()
        {
            var classes = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes");
            classes.CreateSubKey(@"Jaltetra\shell\open\command").Close();
            classes.CreateSubKey(@"JaltetraDev\shell\open\command").Close();
            classes.CreateSubKey("Other").Close();
            classes.Close();

            Registry.RemoveProgId();
            Assert.False(Exists(@"Software\Classes\Jaltetra"));
            Assert.False(Exists(@"Software\Classes\JaltetraDev"));

            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\JaltetraDev").Close();
            Registry.RemoveProgId();
            Assert.False(Exists(@"Software\Classes\JaltetraDev"));
            Assert.True(Exists(@"Software\Classes\Other"));
        }
    }
}
