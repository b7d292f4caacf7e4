/*
 * A Windows Forms window that is never shown, kept only for its handle, which receives custom
 * messages. The activate message goes to ApplicationController.Activate, the exit message goes to
 * Exit, and the crash message throws only in dev builds.
 */
using System.Windows.Forms;

namespace Desktop
{
	public class ApplicationHiddenWindow : Form
	{
		private ApplicationHiddenWindow _instance;
		private System.ComponentModel.IContainer components;

		public ApplicationHiddenWindow()
		{
			InitializeComponent();
		}

		[System.Security.Permissions.PermissionSet(
			System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
		
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == Win32.WM_ACTIVATE_JALTETRA)
			{
				ApplicationController.Instance.Activate();
			}
			else if (m.Msg == Win32.WM_EXIT_JALTETRA)
			{
				ApplicationController.Instance.Exit();
			}
			else if (m.Msg == Win32.WM_CRASH_JALTETRA)
			{
				if (Build.IsDevBuild())
				{
					throw new System.Exception();
				}
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Creates the handle on the first call and always passes false on, so Show or Visible =
		/// true never displays the window, but it can still receive messages.
		/// </summary>
		protected override void SetVisibleCore(bool value)
		{
			if (_instance == null)
			{
				CreateHandle();
				_instance = this;
			}
			base.SetVisibleCore(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(274, 229);
			Name = "ApplicationHiddenWindow";
			ResumeLayout(false);
		}
	}
}
