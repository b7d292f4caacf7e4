/*
 * Modal dialog asking whether to sign out of every account or only the current one. When
 * ShowDialog returns true, AllAccounts tells the caller which button was pressed.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Desktop {
    /// <summary>
    /// Interaction logic for SignOut.xaml
    /// </summary>
    public partial class SignOut : Window {

        /// <summary>
        /// Stays false if the window is closed without either button.
        /// </summary>
        public bool AllAccounts = false;

        public SignOut() {
            InitializeComponent();
            this.Title = Localization._("Sign Out");
            this.Description.Content = Localization._("Do you want to sign out of all your Quip accounts or only this account?");
            this.btnDialogAllAccounts.Content = Localization._("All Accounts");
            this.btnDialogOnlyThisAccount.Content = Localization._("Only This Account");
        }

        private void btnDialogAllAccounts_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the dialog, but the flag below is still set before
            // ShowDialog returns to the caller.
            this.DialogResult = true;
            this.AllAccounts = true;
        }

        private void btnDialogOnlyThisAccount_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
            this.AllAccounts = false;
        }


    }
}
