/*
 * Tests of saving downloaded bytes through the save dialog, of file names made from titles, and
 * of the remembered folder the file dialogs open in.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Desktop.Tests
{
    public class FilesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "turls-" + Guid.NewGuid().ToString("N"));

        public FilesTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        // Saving as the download window does: the title becomes the file name, the bytes land in the
        // chosen file, which is closed again, and its folder is offered next time.
        [Fact]
        public void SavedBytesLandInTheChosenFileAndItsFolderIsRemembered()
        {
            var bytes = new byte[] { 1, 2, 3, 0, 255 };
            using (var dialog = new SaveFileDialog { FileName = Path.Combine(_dir, IoUtils.ValidFileName("Q1/Q2 plan.pdf")) })
            {
                IoUtils.SetLastUserChosenDirectory(Path.GetDirectoryName(dialog.FileName));
                Dialogs.SaveFile(null, dialog, bytes);
            }
            var path = Path.Combine(_dir, "Q1_Q2 plan.pdf");
            Assert.Equal(bytes, File.ReadAllBytes(path));
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            Assert.Equal(_dir, IoUtils.GetLastUserChosenDirectory());
        }

        // A write that fails, here on a full disk, shows the file error box instead of throwing.
        // The box's text is translated, and the table is read under the first culture that asks:
        // de-DE, as in LocalizationTests.
        [Fact]
        public void FailedWriteShowsTheFileError()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string shown = null;
            using (var closer = new System.Windows.Forms.Timer { Interval = 100 })
            using (var dialog = new SaveFileDialog { FileName = "/dev/full" })
            {
                closer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        shown = form.Text;
                        form.Close();
                        return;
                    }
                };
                closer.Start();
                Dialogs.SaveFile(null, dialog, new byte[] { 1, 2, 3 });
            }
            Thread.CurrentThread.CurrentCulture = culture;
            Assert.Equal(Localization._("File Error"), shown);
        }

        // Every reserved character, wherever and however often it appears, becomes an underscore.
        [Fact]
        public void ValidFileNameReplacesEveryReservedCharacter()
        {
            var reserved = new string(Path.GetInvalidFileNameChars());
            Assert.Equal(new string('_', reserved.Length * 2) + " plan",
                IoUtils.ValidFileName(reserved + reserved + " plan"));
        }

        // The remembered folder may be given as a file URI and is kept as a local path.
        [Fact]
        public void LastFolderGivenAsFileUriIsKeptAsLocalPath()
        {
            var folder = Directory.CreateDirectory(Path.Combine(_dir, "a b")).FullName;
            IoUtils.SetLastUserChosenDirectory(new Uri(folder).AbsoluteUri);
            Assert.Equal(folder, IoUtils.GetLastUserChosenDirectory());
        }

        // A remembered folder that has vanished is forgotten: the Desktop is offered even once it is back.
        [Fact]
        public void VanishedLastFolderIsForgotten()
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            IoUtils.SetLastUserChosenDirectory(_dir);
            Directory.Delete(_dir);
            Assert.Equal(desktop, IoUtils.GetLastUserChosenDirectory());
            Directory.CreateDirectory(_dir);
            Assert.Equal(desktop, IoUtils.GetLastUserChosenDirectory());
        }
    }
}
