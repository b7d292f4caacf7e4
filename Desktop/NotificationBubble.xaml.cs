/*
 * Content for a taskbar balloon about a new message or comment. The creator fills the public
 * fields and then calls Init, which downloads the sender's picture from the CDN and shows it once
 * decoded. Clicking the bubble brings forward an open MainWindow already showing ObjectId for
 * RecipientId, or else asks ApplicationController for a new window for that user's syncer. After a
 * click, or when the close image is pressed, the balloon is closed through its parent TaskbarIcon.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using Hardcodet.Wpf.TaskbarNotification;
using MessageBox = System.Windows.MessageBox;
using System.IO;

namespace Desktop {
    /// <summary>
    /// Interaction logic for NotificationBubble.xaml
    /// </summary>
    public partial class NotificationBubble : System.Windows.Controls.UserControl {

        // The object being notified about. Should be null if the notification is not in response to a message or comment
        public string ObjectId;
        // The location of the secret verifying that a thread belongs to this account. Must be set if ObjectId is set.
        public string SecretPath;
        // The message ID for opening a notification (null if this is not from a message)
        public string MessageId;
        // The hash for the profile picture. Can be null if there is no profile picture
        public string PictureHash;
        // The user who should see this notification's user ID
        public string RecipientId;


        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public NotificationBubble() {
            InitializeComponent();
            // Preview fires as the press tunnels down, before the bubble's own
            // MouseLeftButtonDown, so marking it handled stops the close button from also opening
            // a window. The parent icon is null when the bubble is not hosted in a balloon.
            CloseButton.PreviewMouseLeftButtonDown += (object sender, MouseButtonEventArgs e) => {
                TaskbarIcon.GetParentTaskbarIcon(this)?.CloseBalloon();
                e.Handled = true; // Prevent click from passing to parent
            };
        }

        /// <summary>
        /// Start any slower initialization. This will cause this class to
        /// trigger downloads.
        /// </summary>
        public void Init() {
            // With no hash, nothing is downloaded and the picture stays empty.
            if (string.IsNullOrEmpty(PictureHash)) {
                return;
            }

            var onPictureDownloaded = new Downloader.Delegate((url, picturePath) => {
                // A null path means the download produced no file, so the picture is left empty.
                if (picturePath == null) {
                    return;
                }
                
                var bi = new System.Windows.Media.Imaging.BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(picturePath);
                // OnLoad reads the whole file during EndInit, so the file is not held open
                // afterwards.
                bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;

                // Report details about the downloaded file if it can't be decoded.
                try {
                    bi.EndInit();
                } catch (Exception ex) {
                    FileInfo fi = new FileInfo(picturePath);
                    string diag = string.Format("path: {0} exists: {1} size: {2}",
                        picturePath, fi.Exists, fi.Exists ? fi.Length : 0);
                    // The decode error is kept as the inner exception, and the message adds the
                    // path, whether the file exists and its size in bytes.
                    throw new Exception(diag, ex);
                }
                
                ProfilePicture.Source = bi;
            });

            // The picture URL is the CDN base, a slash, then the hash.
            CdnDownloader.GetInstance().DownloadFileAsync(Host.CdnBaseUrl + "/" + PictureHash, onPictureDownloaded);
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
           IntPtr windowHandle = IntPtr.Zero;
            if (ObjectId != null) {
                // First, try swapping to a window that's already open
                var windows = System.Windows.Forms.Application.OpenForms.OfType<Desktop.MainWindow>();
                // The loop does not stop on a match, so when several windows qualify, the last one
                // found is brought forward.
                foreach (var window in windows) {
                    // Don't foreground an object that's been deleted. Instead, fall through to
                    // opening a new object.
                    if (window.ForegroundObjectId != null &&
                        window.ForegroundObjectId == ObjectId &&
                        window.Syncer.User.UserId == RecipientId) {
                        windowHandle = window.Handle;
                    }
                }
            }
            if (windowHandle == IntPtr.Zero) {
                // We couldn't find a preexisting window to switch to so make a new one
                var syncer = ApplicationController.Instance.GetSyncerForUserId(RecipientId);
                ApplicationController.Instance.NewWindowForSyncer(syncer,
                    ObjectId, SecretPath,
                    openSignalsBell: false);
            } else {
                // Found a window to foreground
                Win32.User32.SetForegroundWindow(windowHandle);
            }
            // Close notification
            TaskbarIcon.GetParentTaskbarIcon(this)?.CloseBalloon();
        }
    }
}
