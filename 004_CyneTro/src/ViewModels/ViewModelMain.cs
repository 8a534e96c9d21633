/*
 * Base view model for the window models, holding the busy-ring and control-enabled flags, the
 * Error and Message texts, and read-only shortcuts to the current user's identity. Each setter
 * raises its change notification only when the value actually changes. It also offers a forced
 * sign-out that swaps the window for the login view, and a message box shown through the
 * application dispatcher.
 */
using System;
using log4net;
using CyneTro.BL;
using CyneTro.Helper;
using CyneTro.Views;

namespace CyneTro.ViewModels
{
    internal class ViewModelMain : ViewModelBase
    {
        /// <summary>
        /// Each view model builds its own login manager in the constructor.
        /// </summary>
        private readonly LoginManager loginManager;

        public ViewModelMain()
        {
        
            loginManager = new LoginManager();

            // Set through the properties; with fresh fields only IsControlEnabled actually changes
            // and raises a notification.
            IsRingActive = false;
            IsControlEnabled = true;

           
        }

        private bool isringactive;
        public bool IsRingActive
        {
            get
            {
                return isringactive;
            }

            set
            {
                if (isringactive != value)
                {
                    isringactive = value;
                    RaisePropertyChanged("IsRingActive");
                }
            }
        }

        private bool isControlEnabled;
        public bool IsControlEnabled
        {
            get
            {
                return isControlEnabled;
            }

            set
            {
                if (isControlEnabled != value)
                {
                    isControlEnabled = value;
                    RaisePropertyChanged("IsControlEnabled");
                }
            }
        }

        /// <summary>
        /// These read Identity on every access, so they follow the current sign-in without storing
        /// anything here.
        /// </summary>
        public string CurrentUserEmail
        {
            get
            {
                return Identity.CurrentUserEmail;
            }
        }

        public Guid CurrentUserProfileId
        {
            get
            {
                return Identity.CurrentUserId;
            }
        }

        public string CurrentUserToken
        {
            get
            {
                return Identity.Token;
            }
        }

        public LoginManager LoginManager
        {
            get
            {
                return this.loginManager;
            }
        }

        private string error;
        public string Error
        {
            get
            {
                return error;
            }

            set
            {
                if (error != value)
                {
                    error = value;
                    RaisePropertyChanged("Error");
                }
            }
        }

        private string message;
        public string Message
        {
            get
            {
                return message;
            }

            set
            {
                if (message != value)
                {
                    message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Signs out with false, then opens the login view carrying the inactive-account text and
        /// closes this window before showing it.
        /// </summary>
        public void ForceToSignOut()
        {
            LoginManager.SignOut(false);
            var login = new MainView("It seems that your account has been made inactive. If this is unexpected, please contact your Elnolix Superuser or Account Administrator.");

            this.CloseWindow();
            login.Show();
        }

        public void ShowMessage(string message)
        {
            // Invoke runs the box on the UI thread and waits for it, so a caller on another thread
            // blocks until the box is closed.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                System.Windows.MessageBox.Show(message, "Postbox", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.DefaultDesktopOnly);
            }));
        }
    }
}
