/*
 * Login screen code-behind that passes the typed password to the view model and opens clicked
 * links externally.
 */
using Microsoft.Win32;
using ElnoLix.CommonModels.Models;
using ElnoLix.CommonModels.Results;
using ElnoLix.Utilities.Enums;
using Elnolix.PdfDriver.Common;
using Elnolix.PdfDriver.ViewModels;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Elnolix.PdfDriver.Views
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            this.InitializeComponent();
            // Locks the main window's size while the login view is created.
            Application.Current.MainWindow.ResizeMode = ResizeMode.NoResize;

        }

        /// <summary>
        /// PasswordBox.Password is not a bindable property, so each change is copied into
        /// DataContext through dynamic, and a context without a settable Password fails at run
        /// time.
        /// </summary>
        private void BindPassword(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                dynamic data = this.DataContext;
                data.Password = ((PasswordBox)sender).Password;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI outside the app and marks the event handled so WPF
            // does not navigate as well.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
