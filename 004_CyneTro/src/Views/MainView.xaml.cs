/*
 * Hosts the login window, which hides instead of closing and pushes the typed password into its
 * view model by hand.
 */
using log4net;
using CyneTro.BL;
using CyneTro.Loading;
using CyneTro.Properties;
using CyneTro.ViewModels;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace CyneTro.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        readonly LoginManager loginManager;

        public MainView()
        {
            loginManager = new LoginManager();
            InitializeComponent();
            ViewModelLogin vm = new ViewModelLogin();
            DataContext = vm;
        }

        /// <summary>
        /// A null or empty error leaves the view model's Error untouched, so only a real message is
        /// shown.
        /// </summary>
        public MainView(string error)
        {
            loginManager = new LoginManager();
            InitializeComponent();
            ViewModelLogin vm = new ViewModelLogin();
            if (!string.IsNullOrEmpty(error))
            {
                vm.Error = error;
            }
            DataContext = vm;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            Hide();
            // Cancelling the close and hiding keeps this window object alive, so the user can
            // reopen it later.
            e.Cancel = true;
            base.OnClosing(e);
        }

        private void BindPassword(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // The password is pushed through dynamic dispatch, so any DataContext with a
                // settable Password property works. PasswordBox.Password is not a dependency
                // property and cannot be data-bound.
                dynamic dynamicContext = this.DataContext;
                PasswordBox passwordBox = (PasswordBox)sender;

                dynamicContext.Password = passwordBox.Password;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The shell opens the link with the system's default handler for that URI.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
