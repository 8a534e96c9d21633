/*
 * Create form for a new folder workflow, built on the shared workflow form base. The constructor
 * picks starting choices from the user's permissions. CanSaveWorkFlow gates the save command by
 * checking the connection, the account state and each form field. DoSaveWorkFlow stores the
 * workflow, makes its folder and an optional shortcut, then returns to the list window. Both
 * methods read the base class's option flags through the derived type ids, so the flags set here
 * decide what is validated and saved.
 */
using CyneTro.BL;
using CyneTro.Helper;
using CyneTro.MemoryCacheProviders.Models;
using CyneTro.Models;
using CyneTro.Utilities;
using CyneTro.Views;
using System.Windows;

namespace CyneTro.ViewModels
{
    class ViewModelCreateWorkflow : ViewModelWorkflow
    {
        /// <summary>
        /// The base constructor has already loaded permissions and config, so the CanPrint values
        /// read below are set.
        /// </summary>
        public ViewModelCreateWorkflow() : base()
        {
            FormName = "New Postbox folder";
            OneRecipientOption = true;           
            DoubleSideOption = true;

            // Mono is chosen when allowed; otherwise colour is chosen without checking the colour
            // permission.
            if (this.CanPrintMono)
            {
                MonoOption = true;
            }
            else
            {
                ColourOption = true;
            }

            // Each class flag follows its permission. DeliveryTypeId takes the first set flag in
            // the order first, second, priority, eco, so a user allowed several starts on the
            // first of them. A user allowed none starts at 0 and cannot save until one is chosen.
            SecondClassOption = this.CanPrintSecondClass;

            FirstClassOption = this.CanPrintFirstClass;

            EcoClassOption = this.CanPrintEcoClass;

            PriorityClassOption = this.CanPrintPriorityClass;
        }

        #region Button

        /// <summary>
        /// Steps run in this order: save the record, create the folder, add the desktop shortcut
        /// and open the folder when asked, record customization keys, then close this window for
        /// the list.
        /// </summary>
        public override void DoSaveWorkFlow(object parameter)
        {
            // The path is built from the user's email and the new name; the same path is stored on
            // the record and used to create the folder.
            var folderPath = PathHelper.GetFloderPath(CurrentUserEmail, Name);

            WorkflowManager.Save(name: Name, splitCount: SplitNumber
                , documentSideTypeId: DocumentSideTypeId, documentRecipientTypeId: DocumentRecipientTypeId,
                deliveryTypeId: DeliveryTypeId, printTypeId: PrintTypeId, folderPath: folderPath, CurrentUserProfileId,
                tag: Tag);

            string message;
            FolderManager.CreateFolder(path: folderPath, out message);

            // The shortcut name is the folder name, a space, then the user's email.
            var linkName = $"{Name} {CurrentUserEmail}";
            if (CreateShortCut)
            {
                FolderManager.CreateShortCutOfFolderOnDesktop(path: folderPath, name: linkName);
            }

            if (OpenFolder)
            {
                FolderManager.OpenFolder(path: folderPath);
            }

            var customizationManager = new CustomizationManager();
            customizationManager.AddKeyValuesForNewPostboxFolder(Name, Identity.CurrentUserEmail);

            this.BackToList();
        }

        /// <summary>
        /// The connection and account checks return early and leave their own message in Error;
        /// each clears only its own message once it passes, so any other text stays until the field
        /// checks replace Error at the end.
        /// </summary>
        public override bool CanSaveWorkFlow(object parameter)
        {

            if (!WorkflowManager.CheckInternetConnection())
            {
                this.Error = "There is no internet connection";
                return false;
            }

            if (this.Error == "There is no internet connection")
            {
                this.Error = string.Empty;
            }

            if (!WorkflowManager.LoginManager.UpdateUserPermission(Identity.Token))
            {
                this.Error = "It seems that your account has been made inactive. If this is unexpected, please contact your Elnolix Superuser or Account Administrator.";
                return false;
            }

            if (this.Error == "It seems that your account has been made inactive. If this is unexpected, please contact your Elnolix Superuser or Account Administrator.")
            {
                this.Error = string.Empty;
            }

            var validateMsg = string.Empty;
            bool isCanSave = false;
            // When any of the four type ids is 0, save stays off with no message; a blank name
            // gives a message only when all four ids are set.
            if (!string.IsNullOrEmpty(Name) && DeliveryTypeId != 0 && DocumentRecipientTypeId != 0 && DocumentSideTypeId != 0 && PrintTypeId != 0)
            {
                isCanSave = true;
            }
            else if (string.IsNullOrEmpty(Name) && DeliveryTypeId != 0 && DocumentRecipientTypeId != 0 && DocumentSideTypeId != 0 && PrintTypeId != 0)
            {
                isCanSave = false;
                validateMsg = "You can't leave the Postbox name blank.";

            }

            // Each later failing check overwrites validateMsg, so only the last failure is shown;
            // for example a reserved name together with a bad Tag shows the Tag message.
            if (Name == "_Failed" || Name == "_Originals")
            {
                isCanSave = false;
                validateMsg = "This is system's reserved name you cannot use it.";

            }


            if (!IsNameValidCharacters(Name))
            {
                isCanSave = false;
                validateMsg = "The name cannot contains any of following characters: \\/:?\"<>|";
            }

            if (!IsValidFileName(Tag))
            {
                isCanSave = false;
                validateMsg = "The unique id cannot contains any of following characters: \\/:?\"<>|";
            }

            // Uniqueness is only asked for a non-empty name, so the manager is never called with a
            // blank one.
            if ((!string.IsNullOrEmpty(Name)) && !WorkflowManager.IsUnique(Name))
            {
                isCanSave = false;
                validateMsg = "The workflow exists already.";
            }

            //If user has selected MultiRecipient, the split page number
            //could never be more than MaxNumberOfSheetDuplex/MaxNumberOfSheetSimplex

            if (DocumentRecipientTypeId == (int)MemoryCacheProviders.Enums.DocumentRecipientType.MultiRecipientPerDocument)
            {
                if (DocumentSideTypeId == (int)MemoryCacheProviders.Enums.DocumentSideType.Single)
                {
                    // A missing split number or one outside 1 to the simplex maximum blocks save;
                    // with a maximum of 10, the values 0 and 11 fail and 10 passes.
                    if (SplitNumber.HasValue == false || SplitNumber < 1 || SplitNumber > Config.MaxNumberOfSheetSimplex)
                    {
                        isCanSave = false;

                        validateMsg = $"The maximum number of pages per document is {Config.MaxNumberOfSheetSimplex}. Please enter a number between 1-{Config.MaxNumberOfSheetSimplex}.";

                    }
                }
                else if (DocumentSideTypeId == (int)MemoryCacheProviders.Enums.DocumentSideType.Double)
                {
                    if (SplitNumber.HasValue == false || SplitNumber < 1 || SplitNumber > Config.MaxNumberOfSheetDuplex)
                    {
                        isCanSave = false;

                        validateMsg = $"The maximum number of pages per document is {Config.MaxNumberOfSheetDuplex}. Please enter a number between 1-{Config.MaxNumberOfSheetDuplex}.";

                    }
                }
            }

            Error = validateMsg;

            return isCanSave;
        }


        #endregion
    }
}
