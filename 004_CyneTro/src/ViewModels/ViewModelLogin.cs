/*
 * Login window model that signs in with email and password or with Microsoft single sign-on, shows
 * a busy state during the attempt, and on success creates a documents shortcut and replaces this
 * window with the workflow list. Each login path sets the busy flags and clears Error first. It
 * then treats an empty message from the login manager as success and any other text as the error
 * to show, and resets the flags. The links and the window title are built from settings and the
 * program version on each read.
 */
using CyneTro.BL;
using CyneTro.Helper;
using CyneTro.Utilities;
using CyneTro.Views;
using System;
using System.Threading.Tasks;

namespace CyneTro.ViewModels
{
    class ViewModelLogin : ViewModelMain
    {
        /// <summary>
        /// Its own login manager, separate from the one the base class creates.
        /// </summary>
        private readonly LoginManager loginManager;



        private string email;
        private string password;
        private bool autoLogin;
        private bool isPasswordVisible = false;

        public AsyncCommand SignIn { get; set; }

        public AsyncCommand SSOLogin { get; set; }

        public AsyncCommand TogglePasswordVisibilityCommand { get; }

        public ViewModelLogin() : base()
        {
            // Set through the field, so no change notification is raised for this starting value.
            this.rememberMe = true;

            TogglePasswordVisibilityCommand = new AsyncCommand(async () =>
            {
                await TogglePasswordVisibility();
            });

            this.loginManager = new LoginManager();

            SignIn = new AsyncCommand(async () =>
            {
                await DoLogin();
            });

            SSOLogin = new AsyncCommand(async () =>
            {
                // The call is not awaited, so this command's task completes while the sign-in is
                // still running.
                MicrosoftSSOLogin();
            });

            AutoLogin = true; //default should be true
        }

        /// <summary>
        /// Returns void, so callers cannot await it; the busy flags are reset after both success
        /// and failure.
        /// </summary>
        private async void MicrosoftSSOLogin()
        {
            this.IsRingActive = true;
            IsControlEnabled = false;


            this.Error = string.Empty;

            // An empty or null message means success.
            var msg = await this.loginManager.DoSSOLogin();

            if (string.IsNullOrEmpty(msg))
            {
                loginManager.CreateMyDocumentShortcut();
                DisplayWorkflowList();
            }
            else
            {
                this.Error = msg;
            }

            this.IsRingActive = false;
            IsControlEnabled = true;
        }

        public string Email
        {
            get
            {
                return email;
            }

            set
            {
                if (email != value)
                {
                    email = value;
                    RaisePropertyChanged("Email");
                }
            }
        }

        public string ForgotPasswordLink
        {
            get
            {
                return $"{Setting.Matrix}auth/forgot-password";
            }
        }

        public string AppLink
        {
            get
            {
                return Setting.Matrix;
            }
        }

        private bool rememberMe;
        public bool RememberMe
        {
            get
            {
                return rememberMe;
            }
            set
            {
                if (rememberMe != value)
                {
                    rememberMe = value;
                    RaisePropertyChanged("RememberMe");
                }
            }
        }

        public string ElnolixAppLink
        {
            get
            {
                return Setting.Matrix;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }

            set
            {
                if (password != value)
                {
                    password = value;
                    RaisePropertyChanged("Password");
                }
            }
        }


        public bool AutoLogin
        {
            get
            {
                return autoLogin;
            }

            set
            {
                if (autoLogin != value)
                {
                    autoLogin = value;
                    RaisePropertyChanged("AutoLogin");
                }
            }
        }

        public bool IsPasswordVisible
        {
            get
            {
                return isPasswordVisible;
            }

            set
            {
                if (isPasswordVisible != value)
                {
                    isPasswordVisible = value;
                    RaisePropertyChanged("IsPasswordVisible");
                    // EyeIcon is derived from this flag, so its change is raised too for the bound
                    // image to update.
                    RaisePropertyChanged("EyeIcon");
                }
            }
        }

        public string EyeIcon
        {
            get
            {
                return IsPasswordVisible ? "/Resources/eyenotvisible.png" : "/Resources/eyevisible.png";
            }
        }

        public string WindowTitle
        {
            get
            {
                // Built on every read, so the version is asked for each time the title is bound.
                return $"Postbox™ for Windows by Elnolix ({new ProgramVersionInfo().GetVersionString()})";
            }
        }




        /// <summary>
        /// Completes at once; it returns a task only to fit the AsyncCommand wrapper.
        /// </summary>
        private Task TogglePasswordVisibility()
        {
            IsPasswordVisible = !IsPasswordVisible;
            return Task.CompletedTask;
        }



        /// <summary>
        /// Sets the busy state before Login; Login itself only resets it, so calling Login directly
        /// skips the busy state.
        /// </summary>
        public async Task DoLogin()
        {
            IsRingActive = true;
            IsControlEnabled = false;
            this.Error = string.Empty;

            await Login();
        }

        public async Task Login()
        {


            string msg = await this.loginManager.AsyncLogin(this.Email, this.Password, this.AutoLogin);

            if (string.IsNullOrEmpty(msg))
            {
                //show create a shortcut
                loginManager.CreateMyDocumentShortcut();
                DisplayWorkflowList();
            }
            else
            {
                this.Error = msg;
            }

            IsRingActive = false;
            IsControlEnabled = true;
        }

        /// <summary>
        /// Both fields must be non-empty; whitespace still counts as filled.
        /// </summary>
        public bool CanSignIn(object parameter)
        {
            bool isCanSignIn;

            if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
            {
                isCanSignIn = false;
            }
            else
            {
                isCanSignIn = true;
            }

            return isCanSignIn;
        }

        /// <summary>
        /// The list window gets a fresh list model, and this window is closed before the list is
        /// shown.
        /// </summary>
        private void DisplayWorkflowList()
        {
            var wfList = new WorkflowListView();
            wfList.DataContext = new ViewModelWorkflowList();
            this.CloseWindow();
            wfList.Show();
        }
    }
}
