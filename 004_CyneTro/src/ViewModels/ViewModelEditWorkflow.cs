/*
 * Edit form for an existing folder workflow, built on the shared workflow form base. The
 * constructor loads the stored workflow by name, keeps its id and old name, and sets exactly one
 * option flag per group from the stored type ids. CanSaveWorkFlow applies the same gates as the
 * create form but checks the name together with the stored id. DoSaveWorkFlow renames the folder
 * from the old name, saves the record under the same id, updates the shortcut and customization
 * keys, then returns to the list.
 */
using CyneTro.BL;
using CyneTro.Helper;
using CyneTro.MemoryCacheProviders.Models;
using CyneTro.Models;
using CyneTro.Views;

namespace CyneTro.ViewModels
{
    class ViewModelEditWorkflow : ViewModelWorkflow
    {
        /// <summary>
        /// The id and name as loaded, kept fixed so the rename and the conflict check refer to the
        /// stored record even after Name is changed in the form.
        /// </summary>
        private readonly int id;
        private readonly string oldName;

        public ViewModelEditWorkflow(WorkflowGridDataModel edit) : base()
        {
            FormName = "Edit Postbox folder";
            // The grid row only supplies the name; all form values come from the stored item.
            var item = this.WorkflowManager.GetItem(edit.Name);

            id = item.Id;
            oldName = item.Name;
            Name = item.Name;
            Tag = item.Tag;

            // Any recipient id other than one-per-document is shown as multi-recipient and loads
            // the split count.
            if (item.DocumentRecipientTypeId == (int)MemoryCacheProviders.Enums.DocumentRecipientType.OneRecipientPerDocument)
            {
                OneRecipientOption = true;
            }
            else
            {
                MultiRecipientOption = true;
                // A multi-recipient item is expected to have a split page count; .Value throws
                // when it is null.
                SplitNumber = item.SplitPageCount.Value;
            }

            // Each group gets exactly one flag set. Any stored value other than the ones tested
            // falls to the second option.
            if (item.DeliveryTypeId == (int)MemoryCacheProviders.Enums.DeliveryType.FirstClass)
            {
                FirstClassOption = true;
            }
            else if (item.DeliveryTypeId == (int)MemoryCacheProviders.Enums.DeliveryType.Priority)
            {
                PriorityClassOption = true;
            }
            else if (item.DeliveryTypeId == (int)MemoryCacheProviders.Enums.DeliveryType.Eco)
            {
                EcoClassOption = true;
            }
            else
            {
                SecondClassOption = true;
            }

            // Any side id other than Single shows as double-sided, and any print id other than
            // Mono shows as colour.
            if (item.DocumentSideTypeId == (int)MemoryCacheProviders.Enums.DocumentSideType.Single)
            {
                SingleSideOption = true;
            }
            else
            {
                DoubleSideOption = true;
            }

            if (item.PrintTypeId == (int)MemoryCacheProviders.Enums.PrintType.Mono)
            {
                MonoOption = true;
            }
            else
            {
                ColourOption = true;
            }
        }

        #region Button


        /// <summary>
        /// Folder paths are built from the old and new names; when the name is unchanged the rename
        /// is given the same path twice.
        /// </summary>
        public override void DoSaveWorkFlow(object parameter)
        {
            string message;
            var oldNameFolderPath =  PathHelper.GetFloderPath(CurrentUserEmail, oldName);
            var newNameFolderPath = PathHelper.GetFloderPath(CurrentUserEmail, Name);

            //Rename Folder
            if (!FolderManager.RenameFolder(oldNameFolderPath, newNameFolderPath, out message)
                && message == "That directory doesnt exists.")
            { //on edit recreate folder if missing it 
                FolderManager.CreateFolder(path: newNameFolderPath, out message);
            }

            // The record keeps its id and takes the new name, options and folder path.
            WorkflowManager.Edit(id: id, name: Name, splitCount: SplitNumber
                , documentSideTypeId: DocumentSideTypeId, documentRecipientTypeId: DocumentRecipientTypeId
                , deliveryTypeId: DeliveryTypeId, printTypeId: PrintTypeId
                , folderPath: newNameFolderPath, CurrentUserProfileId, tag: Tag);

            var linkName = $"{Name} {CurrentUserEmail}";
            if (CreateShortCut)
            {
                FolderManager.CreateShortCutOfFolderOnDesktop(path: newNameFolderPath, name: linkName);
            }

            if (OpenFolder)
            {
                FolderManager.OpenFolder(path: newNameFolderPath);
            }

            var customizationManager = new CustomizationManager();
            // Customization keys are moved from the old name to the new one, using the name
            // captured at load time.
            customizationManager.EditKeyValuesForOldPostboxFolder(newname: Name, oldname: oldName, email: Identity.CurrentUserEmail);


            this.BackToList();
        }

        /// <summary>
        /// Same sequence as the create form: early returns for connection and account state that
        /// clear only their own message, then field checks where the last failing one sets Error
        /// and blocks save.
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

            var validatateMsg = string.Empty;
            bool isCanSave = false;
            if (!string.IsNullOrEmpty(Name) && DeliveryTypeId != 0 && DocumentRecipientTypeId != 0 && DocumentSideTypeId != 0 && PrintTypeId != 0)
            {
                isCanSave = true;
            }
            else if (string.IsNullOrEmpty(Name) && DeliveryTypeId != 0 && DocumentRecipientTypeId != 0 && DocumentSideTypeId != 0 && PrintTypeId != 0)
            {
                isCanSave = false;
                validatateMsg = "You can't leave the Postbox name blank.";
            }

            if (Name == "_Failed" || Name == "_Originals")
            {
                isCanSave = false;
                validatateMsg = "This is system's reserved name you cannot use it.";

            }
            if (!IsNameValidCharacters(Name))
            {
                isCanSave = false;
                validatateMsg = "The name cannot contains any of following characters: \\/:?\"<>|";
            }
            if (!IsValidFileName(Tag))
            {
                isCanSave = false;
                validatateMsg = "The unique id cannot contains any of following characters: \\/:?\"<>|";
            }
            // Unlike the create form, the name is checked together with the stored id through
            // IsNoConflict instead of IsUnique.
            if ((!string.IsNullOrEmpty(Name)) && !WorkflowManager.IsNoConflict(id, Name))
            {
                
                isCanSave = false;
                validatateMsg = "The workflow exists already.";
            }

            //If user has selected MultiRecipient, the split page number
            //could never be more than MaxNumberOfSheetDuplex/MaxNumberOfSheetSimplex

            if (DocumentRecipientTypeId == (int)MemoryCacheProviders.Enums.DocumentRecipientType.MultiRecipientPerDocument)
            {
                if (DocumentSideTypeId == (int)MemoryCacheProviders.Enums.DocumentSideType.Single)
                {
                    // For single-sided multi-recipient folders the split number must be set and
                    // within 1 to the simplex maximum; double-sided ones use the duplex maximum.
                    if (SplitNumber.HasValue == false || SplitNumber < 1 || SplitNumber > Config.MaxNumberOfSheetSimplex)
                    {
                        isCanSave = false;

                        validatateMsg = $"The maximum number of pages per document is {Config.MaxNumberOfSheetSimplex}. Please enter a number between 1-{Config.MaxNumberOfSheetSimplex}.";

                    }
                }
                else if (DocumentSideTypeId == (int)MemoryCacheProviders.Enums.DocumentSideType.Double)
                {
                    if (SplitNumber.HasValue == false || SplitNumber < 1 || SplitNumber > Config.MaxNumberOfSheetDuplex)
                    {
                        isCanSave = false;
                        validatateMsg = $"The maximum number of pages per document is { Config.MaxNumberOfSheetDuplex}. Please enter a number between 1-{Config.MaxNumberOfSheetDuplex}.";

                    }
                }
            }

            Error = validatateMsg;

            return isCanSave;
        }


        #endregion
    }
}
