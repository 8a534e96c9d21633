/*
 * Model for the workflow list window. It exposes the current user's workflows, commands to open a
 * workflow's folder, open the _Originals and _Failed folders and sign out, and a delete
 * confirmation method. Each folder action first checks that the user is still authenticated and
 * forces a sign-out otherwise. Raising the WorkflowList change makes the view read the property
 * again, which fetches a fresh collection from the workflow manager.
 */
using log4net;
using CyneTro.BL;
using CyneTro.Helper;
using CyneTro.Models;
using CyneTro.Views;
using System.Collections.ObjectModel;
using System.Windows;

namespace CyneTro.ViewModels
{
    class ViewModelWorkflowList : ViewModelMain
    {
        private static readonly ILog logger =
          LogManager.GetLogger(typeof(ViewModelWorkflowList));

        private readonly WorkflowManager workflowManager;
        private readonly FolderManager folderManager;

        public ViewModelWorkflowList() : base()
        {
   
            workflowManager = new WorkflowManager();
            folderManager = new FolderManager();

            OpenButton = new RelayCommand(OpenFloder);

            OpenButtonOriginal = new RelayCommand(OpenFolderOriginal);

            OpenButtonFailed = new RelayCommand(OpenFolderFailed);

            SignOutButton = new RelayCommand(SignOut);
        }

        public RelayCommand OpenButton { get; set; }

        public RelayCommand OpenButtonSuccess { get; set; }
        public RelayCommand OpenButtonFailed { get; set; }
        public RelayCommand OpenButtonOriginal { get; set; }


        public RelayCommand SignOutButton { get; set; }

        /// <summary>
        /// Each read builds a new collection, so changes only appear after a WorkflowList change is
        /// raised.
        /// </summary>
        public ObservableCollection<WorkflowGridDataModel> WorkflowList
        {
            get
            {
                return workflowManager.GetListOfWorkflowsOfCurrentUser();
            }
        }

        public string ElnolixAppLink
        {
            get
            {
                return Setting.Matrix;
            }
        }

        public void Refresh()
        {
            RaisePropertyChanged("WorkflowList");
        }

        /// <summary>
        /// The parameter must be a boxed int id; null returns quietly after the sign-in check.
        /// </summary>
        public void DisplayDeleteConfirmation(object parameter)
        {
            if (!Identity.IsAuthenticated)
            {
                this.ForceToSignOut();
                return;
            }

            var message = string.Empty;
            if (parameter == null)
            {
                return;
            }

            var wfModel = workflowManager.GetWorkflowModelById((int)parameter);
            var folderPath = PathHelper.GetFloderPath(CurrentUserEmail, wfModel.Name);

            // On Yes the folder, the record, the desktop shortcut and the customization keys are
            // removed in that order, then the list is refreshed; No changes nothing.
            MessageBoxResult dr = MessageBox.Show($"Are you sure to want to delete {wfModel.Name}?", "Delete Confirmation", MessageBoxButton.YesNo);
            if (dr == MessageBoxResult.Yes)
            {
                folderManager.DeleteFolder(path: folderPath, error: out message);

                workflowManager.Delete(CurrentUserProfileId, wfModel.Name);
                workflowManager.DeleteShortcut(wfModel.Name, CurrentUserEmail);

                var customizationManager = new CustomizationManager();
                customizationManager.RemoveKeyValuesForOldPostboxFolder( wfModel.Name, Identity.CurrentUserEmail);

                RaisePropertyChanged("WorkflowList");
            }
        }

        public void OpenFloder(object parameter)
        {
            // The list is refreshed before the sign-in check, so it is reread even when the user
            // is then signed out.
            RaisePropertyChanged("WorkflowList");
            if (!Identity.IsAuthenticated)
            {
                this.ForceToSignOut();
                return;
            }

            if (parameter == null)
            {
                return;
            }

            var wfModel = workflowManager.GetWorkflowModelById((int)parameter);

            folderManager.OpenFolder(wfModel.FolderPath);
        }

        public void OpenFolderOriginal(object parameter)
        {
            if (!Identity.IsAuthenticated)
            {
                this.ForceToSignOut();
                return;
            }

            // Old files are pruned by the folder manager before the folder is shown.
            this.folderManager.RemoveOldOriginalFiles(CurrentUserEmail);

            var oldFolderPath = PathHelper.GetFloderPath(CurrentUserEmail, "_Originals");

            folderManager.OpenFolder(oldFolderPath);
        }

        public void OpenFolderFailed(object parameter)
        {
            if (!Identity.IsAuthenticated)
            {
                this.ForceToSignOut();
                return;
            }

            var oldFolderPath = PathHelper.GetFloderPath(CurrentUserEmail, "_Failed");

            folderManager.OpenFolder(oldFolderPath);
        }

        public void SignOut(object parameter)
        {
            // While uploads are running, sign-out is refused with a message and nothing else
            // happens.
            if (Setting.IsAppProccessing)
            {
                ShowMessage("Hold on! You've got files that are currently being uploaded for posting. We suggest only signing out once these have been sent.");
                return;
            }

            // Only Microsoft sign-ins ask whether to remember; all other sign-ins pass false.
            bool rememberMe = false;
            if (LoginManager.IsMicrosoftLogin)
            {
                var dialog = new SignOutDialog
                {
                    Owner = Application.Current?.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Topmost = true
                };
                var response = dialog.ShowDialog();
                // A false or a null dialog result both cancel the sign-out.
                if (response != true)
                {
                    return; // The user has cancelled the dialog
                }

                rememberMe = dialog.RememberMe;
            }

            LoginManager.SignOut(rememberMe);
            // This window is closed before a new login window is shown.
            this.CloseWindow();

            MainView login = new MainView();
            login.Show();
        }
    }
}
