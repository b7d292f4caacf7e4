/*
 * A WPF dialog, owned by a Windows Forms window, that shows the state of an update check. Setting
 * Result on the main thread rewrites the header, subtitle, button text and progress visibility.
 * The button closes the dialog and, only when an update was found, restarts the application to
 * install it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;

namespace Desktop
{
	public partial class AppUpdate
	{
		private AppUpdateResult _result;

		/// <summary>
		/// The setter must run on the main thread and refreshes the texts every time, even when the
		/// value is unchanged.
		/// </summary>
		public AppUpdateResult Result
		{
			get
			{
				return _result;
			}
			set
			{
				Check.MainThread();
				_result = value;
				UpdateStrings();
			}
		}

		public AppUpdate(Form owner)
		{
			Check.NotNull(owner);
			InitializeComponent();
			// Setting the owner handle lets CenterOwner place the dialog over the Forms window;
			// the helper object itself is not kept.
			new WindowInteropHelper(this) { Owner = owner.Handle };
			Result = AppUpdateResult.Running;
		}

		/// <summary>
		/// Looks among the WPF application's open windows; returns null when no AppUpdate is open
		/// and logs the count when there is more than one.
		/// </summary>
		public static AppUpdate Instance
		{
			get
			{
				var appUpdates = System.Windows.Application.Current.Windows.OfType<AppUpdate>().ToList();
				if (appUpdates.Count > 1) // should never happen with current UI flow
				{
					Logging.Exception(new Exception(appUpdates.Count + ""));
				}
				return appUpdates.Any() ? appUpdates[0] : null;
			}
		}

		private void UpdateStrings()
		{
			// These are the defaults for every finished state: the spinner is hidden and the
			// button shown, and only Running overrides them. An unknown value keeps these defaults
			// but leaves the previous texts in place.
			Progress.Visibility = Visibility.Collapsed;
			Button.Visibility = Visibility.Visible;
			switch (Result)
			{
				case AppUpdateResult.Running:
					Header.Text = 			Localization._("Updating Jaltetra...");
					Subtitle.Text = 			null;
					Button.Content = 			Localization._("OK");
					Progress.Visibility =	Visibility.Visible;
					// Hidden rather than Collapsed keeps the button's layout space, so the
					// dialog's height does not change when the result arrives.
					Button.Visibility =		Visibility.Hidden;
					break;
				case AppUpdateResult.UpToDate:
					Header.Text = 			Localization._("You're up-to-date!");
					Subtitle.Text = 			Localization.Format(Localization._("Jaltetra %(version)s is currently the newest version available."),
																				new { version = Build.GetVersion() });
					Button.Content = 			Localization._("OK");
					break;
				case AppUpdateResult.Error:
					Header.Text = 			Localization._("Update Error!");
					Subtitle.Text = 			Localization._("An error occurred in retrieving update information. Please try again later.");
					Button.Content = 			Localization._("Cancel Update");
					break;
				case AppUpdateResult.Success:
					Header.Text = 			Localization._("Update Available");
					Subtitle.Text = 			Localization._("An update is available for the Jaltetra app.");
					Button.Content = 			Localization._("Install and Restart");
					break;
				case AppUpdateResult.Debug:
					Header.Text =			"Debug Build";
					Subtitle.Text =			"This is a debug build, auto-update is disabled.";
					Button.Content = 			Localization._("OK");
					break;
				default: return;
			}
		}

		private void OnClick(object sender, RoutedEventArgs e)
		{
			Close();
			if (Result == AppUpdateResult.Success)
			{
				ApplicationController.Instance.RestartForAutoUpdate();
			}
		}
	}
}
