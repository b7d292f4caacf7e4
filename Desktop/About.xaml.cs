using System.Windows;
using System.Windows.Navigation;
using System;

namespace Desktop
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About(System.Windows.Forms.IWin32Window owner)
        {
            InitializeComponent();
            this.Title = Localization._("About Jaltetra");
            Version.Text = Localization.Format(Localization._("Version %(version)s"), new { version = Build.GetVersion() });
            Copyright.Text = Localization.Format(Localization._("Copyright © %(year)s Jaltetra Inc. All rights reserved."),
                new { year = System.DateTime.Now.Year });
            // Setting the native owner handle ties this WPF window to the Forms owner window.
            new System.Windows.Interop.WindowInteropHelper(this).Owner = owner.Handle;
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var win = new System.Windows.Forms.NativeWindow();
            // The window's own handle is wrapped as a Forms window so OpenLink receives an
            // IWin32Window.
            win.AssignHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            IoUtils.OpenLink(win, e.Uri.ToString());
        }
    }
}
