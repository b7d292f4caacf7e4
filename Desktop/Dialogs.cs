/*
 * Shows localized error boxes for failed downloads and for destination files that can't be opened.
 * It also writes downloaded bytes to the file chosen in a save dialog, and shows the file-open
 * error box instead when opening or writing fails.
 */
using System.Windows.Forms;

namespace Desktop
{
    class Dialogs
    {
        /// <summary>
        /// Description of why files can't be downloaded,
        /// and what the user can do about it.
        /// </summary>
        public static void ShowDownloadError(Form owner)
        {
            // Both the message body and the caption pass through Localization._ before display.
            string message = Localization._("We could not download your file at this time. There may be an issue with your internet connection, or there may be a temporary problem with the Jaltetra service.");
            MessageBox.Show(owner, message, Localization._("Download Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// There are probably no circumstances where the user
        /// can correct this in a way that we communicate.
        /// </summary>
        public static void ShowFileOpenError(Form owner)
        {
            string message = Localization._("The download can't be completed because the destination file can't be opened. If it is open in another program, please close the program first, or choose a different location to save the file.");
            MessageBox.Show(owner, message, Localization._("File Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Opens, writes to, and closes a file.
        /// If the file can't be opened or written, it shows a dialog.
        /// </summary>
        public static void SaveFile(Form owner, SaveFileDialog dialog, byte[] result)
        {
            System.IO.Stream stream;
            try
            {
                // A folder the user may not write to fails here as well as a file in use.
                stream = dialog.OpenFile();
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
            {
                ShowFileOpenError(owner);
                return;
            }

            try
            {
                // A write error, such as a full disk, may come from the write or from disposing,
                // which writes what is still buffered; the stream is disposed either way.
                using (stream)
                {
                    stream.Write(result, 0, result.Length);
                }
            }
            catch (System.IO.IOException)
            {
                ShowFileOpenError(owner);
            }
        }
    }
}
