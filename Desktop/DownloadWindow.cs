/*
 * Small dialog that downloads one URL into memory with a progress bar, then offers a save dialog.
 * The constructor sets up the WebClient and headers, OnLoad starts the download, and the WebClient
 * events update or finish the dialog. The window closes before saving, and a cancel ends silently.
 * ShouldDownloadUrl decides which links get this handling.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Desktop
{
	public class DownloadWindow : Form
	{
		private readonly string _url;
		private readonly string _fileName;
		private readonly WebClient _webClient;

		private IContainer components;
		private ProgressBar _progressBar;
		private Button _cancelButton;
		private Label _label;

		public DownloadWindow(User user, string deviceVersion, string url, string fileName)
			: base()
		{
			InitializeComponent();

			_url = url;
			// A null name falls back to "File.dat", which the save filter below treats as having
			// no specific type.
			_fileName = fileName ?? "File.dat";
			_webClient = IoUtils.CreateWebClient();

			// The bearer token is sent only to URLs under the API base.
			if (_url.StartsWith(Host.ApiBaseUrl))
				_webClient.Headers.Add("Authorization", $"Bearer {user.AuthToken}");

			_webClient.Headers.Add("User-Agent", Build.GetMiscUserAgent());
			_webClient.Headers.Add("X-Jaltetra-Device-Version", deviceVersion);

			_webClient.DownloadProgressChanged += DownloadProgressChanged;
			_webClient.DownloadDataCompleted += DownloadDataCompleted;
			_cancelButton.Text = Localization.@_("Cancel");
			_cancelButton.Click += OnCancelClick;

			_label.Text = Localization.Format(Localization.@_("Downloading %(file_name)s…"),
				new { file_name = _fileName });

			// The label keeps the name as given, and only the name offered for saving is made a
			// valid file name.
			_fileName = IoUtils.ValidFileName(_fileName);
		}

		private void OnCancelClick(object sender, EventArgs e)
		{
			_webClient.CancelAsync();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			try
			{
				// Starting can throw WebException; later failures instead arrive as e.Error in
				// DownloadDataCompleted.
				_webClient.DownloadDataAsync(new Uri(_url));
			}
			catch (WebException ex)
			{
				Close();
				Logging.Error("BLOB Downloading " + _url + " failed: " + ex.Message);
				Dialogs.ShowDownloadError(this);
				return;
			}
		}

		private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			Check.MainThread();
			_progressBar.Value = e.ProgressPercentage;
		}

		private void DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			Check.MainThread();
			// A window already being torn down ignores the result.
			if (Disposing || IsDisposed)
			{
				return;
			}
			Close();
			if (e.Cancelled)
			{
				return;
			}
			if (e.Error != null)
			{
				Logging.Error("BLOB Downloading " + _url + " failed: " + e.Error);
				Dialogs.ShowDownloadError(this);
				return;
			}
			// Example: "Report.PDF" gives ".pdf files (*.pdf)|*.pdf|All files (*.*)|*.*"; no
			// extension or ".dat" leaves only "All files".
			var filter = "All files (*.*)|*.*";
			var extension = Path.GetExtension(_fileName);
			if (extension != null)
			{
				extension = extension.ToLower();
				if (extension.Length > 0 && !extension.Equals(".dat"))
					filter = $"{extension} files (*{extension})|*{extension}|{filter}";
			}
			using (var saveFileDialog = new SaveFileDialog
			{
				Filter = filter,
				FileName = _fileName,
				InitialDirectory = IoUtils.GetLastUserChosenDirectory()
			})
			{
				if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					// Remembers the chosen folder as the starting folder for the next save dialog.
					IoUtils.SetLastUserChosenDirectory(Path.GetDirectoryName(
						saveFileDialog.FileName));
					Dialogs.SaveFile(this, saveFileDialog, e.Result);
				}
			}
		}

		public static bool ShouldDownloadUrl(string url)
		{
			// Throws for relative or malformed URLs.
			var uri = new Uri(url);
			if (uri.Fragment.Equals("#noloop")) return false;
			var host = uri.Scheme + "://" + uri.Host;
			// The rebuilt origin includes the port only when it is not the scheme's default, so it
			// can equal the configured base URLs.
			if (uri.Port > -1 && !uri.IsDefaultPort) host += ":" + uri.Port;
			// Example: "/blob/a/b" splits into "/", "blob/", "a/", "b", four segments with "blob/"
			// second; for the CDN, a single path part such as "/file" gives two.
			if (host.Equals(Host.WebBaseUrl) && uri.Segments.Length == 4 && uri.Segments[1].Equals("blob/"))
				return true;
			if (host.Equals(Host.CdnBaseUrl) && uri.Segments.Length == 2)
				return true;
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (disposing)
			{
				// A download still running when the window goes is cancelled.
				_webClient.CancelAsync();
				_webClient.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Layout is in 96-DPI units, and AutoScaleMode.Dpi rescales it on other screens.
		/// </summary>
		private void InitializeComponent()
		{
			_progressBar = new System.Windows.Forms.ProgressBar();
			_cancelButton = new System.Windows.Forms.Button();
			_label = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _progressBar
			// 
			_progressBar.Location = new System.Drawing.Point(12, 41);
			_progressBar.Name = "_progressBar";
			_progressBar.Size = new System.Drawing.Size(363, 23);
			_progressBar.TabIndex = 0;
			// 
			// _cancelButton
			// 
			_cancelButton.AutoSize = true;
			_cancelButton.Location = new System.Drawing.Point(300, 70);
			_cancelButton.Name = "_cancelButton";
			_cancelButton.Size = new System.Drawing.Size(75, 23);
			_cancelButton.TabIndex = 1;
			_cancelButton.Text = "Cancel";
			_cancelButton.UseVisualStyleBackColor = true;
			// 
			// _label
			// 
			_label.AutoSize = true;
			_label.Location = new System.Drawing.Point(12, 16);
			_label.Name = "_label";
			_label.Size = new System.Drawing.Size(78, 13);
			_label.TabIndex = 2;
			_label.Text = "Downloading...";
			// 
			// DownloadWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(387, 105);
			this.Controls.Add(_label);
			this.Controls.Add(_cancelButton);
			this.Controls.Add(_progressBar);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DownloadWindow";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
