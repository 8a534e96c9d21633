/*
 * Shared base for the create and edit folder forms. It holds the form's choices as separate flags
 * for recipient, side, print and delivery, and turns each group into a type id, which is 0 when no
 * flag is set; derived forms validate and save those ids. The constructor loads the user's
 * permissions and configuration before any derived constructor runs, and wires the save command to
 * the virtual save pair that derived forms override. It also provides the character checks for
 * names and tags and the return to the list window.
 */
using CyneTro.BL;
using CyneTro.Helper;
using CyneTro.MemoryCacheProviders.Models;
using CyneTro.Models;
using CyneTro.Views;
using System;
using System.Linq;
using System.Windows;
using static CyneTro.MemoryCacheProviders.Enums;

namespace CyneTro.ViewModels
{
    class ViewModelWorkflow : ViewModelMain
    {
        /// <summary>
        /// Created once per form and shared with derived forms through the WorkflowManager and
        /// FolderManager properties.
        /// </summary>
        private readonly WorkflowManager workflowManager;

        private readonly FolderManager folderManager;

        private string name;
        private int? splitNumber;

        /// <summary>
        /// Flags come in groups; the setters do not clear the other flags of a group, so the id
        /// getters below decide which one counts.
        /// </summary>
        private bool oneRecipientOption;
        private bool multiRecipientOption;

        private bool singleSideOption;
        private bool doubleSideOption;

        private bool colourOption;
        private bool monoOption;

        private bool firstClassOption;
        private bool secondClassOption;
        private bool ecoClassOption;
        private bool priorityClassOption;

        private bool openFolder;
        private bool createShortCut;

        private string tag;

        /// <summary>
        /// Executes DoSaveWorkFlow with CanSaveWorkFlow as its check; both are virtual, so the
        /// derived forms' versions are the ones bound.
        /// </summary>
        public RelayCommand SaveWorkFlow { get; set; }
        public RelayCommand CancelButton { get; set; }
        public ViewModelWorkflow()
        {
            workflowManager = new WorkflowManager();
            folderManager = new FolderManager();

            SaveWorkFlow = new RelayCommand(DoSaveWorkFlow, CanSaveWorkFlow);
            CancelButton = new RelayCommand(Cancel);

            // Must run before derived constructors, which read the CanPrint values to pick
            // starting options.
            ManagePremession();

            // Config holds the simplex and duplex sheet maximums that the derived forms check
            // split numbers against.
            Config = workflowManager.GetConfigSettings();

            // New forms start with folder opening off and desktop shortcut creation on.
            OpenFolder = false;
            CreateShortCut = true;
        }

        public string ElnolixAppLink
        {
            get
            {
                return Setting.Matrix;
            }
        }

        public string FormName { get; set; }

        /// <summary>
        /// Name is both the workflow name and the folder name under the user's path, so the save
        /// checks reject reserved names and path characters.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (name != value)
                {
                    name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Null when no split number is set; derived forms reject null only when the folder is
        /// multi-recipient.
        /// </summary>
        public int? SplitNumber
        {
            get
            {
                return splitNumber;
            }

            set
            {
                if (splitNumber != value)
                {
                    splitNumber = value;
                    RaisePropertyChanged("SplitNumber");
                }
            }
        }

        public bool OneRecipientOption
        {
            get
            {
                return oneRecipientOption;
            }

            set
            {
                if (oneRecipientOption != value)
                {
                    oneRecipientOption = value;
                    RaisePropertyChanged("OneRecipientOption");
                }
            }
        }

        public bool MultiRecipientOption
        {
            get
            {
                return multiRecipientOption;
            }

            set
            {
                if (multiRecipientOption != value)
                {
                    multiRecipientOption = value;
                    RaisePropertyChanged("MultiRecipientOption");
                }
            }
        }

        public bool SingleSideOption
        {
            get
            {
                return singleSideOption;
            }

            set
            {
                if (singleSideOption != value)
                {
                    singleSideOption = value;
                    RaisePropertyChanged("SingleSideOption");
                }
            }
        }

        public bool DoubleSideOption
        {
            get
            {
                return doubleSideOption;
            }

            set
            {
                if (doubleSideOption != value)
                {
                    doubleSideOption = value;
                    RaisePropertyChanged("DoubleSideOption");
                }
            }
        }

        public bool ColourOption
        {
            get
            {
                return colourOption;
            }

            set
            {
                if (colourOption != value)
                {
                    colourOption = value;
                    RaisePropertyChanged("ColourOption");
                }
            }
        }

        public bool MonoOption
        {
            get
            {
                return monoOption;
            }

            set
            {
                if (monoOption != value)
                {
                    monoOption = value;
                    RaisePropertyChanged("MonoOption");
                }
            }
        }

        public bool FirstClassOption
        {
            get
            {
                return firstClassOption;
            }

            set
            {
                if (firstClassOption != value)
                {
                    firstClassOption = value;
                    RaisePropertyChanged("FirstClassOption");
                }
            }
        }

        public bool SecondClassOption
        {
            get
            {
                return secondClassOption;
            }

            set
            {
                if (secondClassOption != value)
                {
                    secondClassOption = value;
                    RaisePropertyChanged("SecondClassOption");
                }
            }
        }

        public bool PriorityClassOption
        {
            get
            {
                return priorityClassOption;
            }

            set
            {
                if (priorityClassOption != value)
                {
                    priorityClassOption = value;
                    RaisePropertyChanged("PriorityClassOption");
                }
            }
        }

        public bool EcoClassOption
        {
            get
            {
                return ecoClassOption;
            }

            set
            {
                if (ecoClassOption != value)
                {
                    ecoClassOption = value;
                    RaisePropertyChanged("EcoClassOption");
                }
            }
        }

        /// <summary>
        /// Read by the derived save methods after the folder exists; opening and shortcut creation
        /// happen only when these are true.
        /// </summary>
        public bool OpenFolder
        {
            get
            {
                return openFolder;
            }

            set
            {
                if (openFolder != value)
                {
                    openFolder = value;
                    RaisePropertyChanged("OpenFolder");
                }
            }
        }

        public bool CreateShortCut
        {
            get
            {
                return createShortCut;
            }

            set
            {
                if (createShortCut != value)
                {
                    createShortCut = value;
                    RaisePropertyChanged("CreateShortCut");
                }
            }
        }

        /// <summary>
        /// The tag is checked for invalid file-name characters before save, and empty is allowed.
        /// </summary>
        public string Tag
        {
            get
            {
                return tag;
            }

            set
            {
                if (tag != value)
                {
                    tag = value;
                    RaisePropertyChanged("Tag");
                }
            }
        }

        /// <summary>
        /// Filled from the user's permissions by ManagePremession during construction.
        /// </summary>
        public bool CanPrintMono { get; set; }
        public bool CanPrintColour { get; set; }
        public bool CanPrintFirstClass { get; set; }
        public bool CanPrintSecondClass { get; set; }
        public bool CanPrintEcoClass { get; set; }
        public bool CanPrintPriorityClass { get; set; }
        /// <summary>
        /// Loaded once in the constructor from the workflow manager.
        /// </summary>
        public ConfigurationModel Config { get; set; }

        /// <summary>
        /// Each class flag gives its own id, in the order first, second, priority, eco, so the
        /// first set flag wins; if none is set the result is 0.
        /// </summary>
        public int DeliveryTypeId
        {
            get
            {
                if (FirstClassOption)
                {
                    return (int)DeliveryType.FirstClass;
                }

                if (SecondClassOption)
                {
                    return (int)DeliveryType.SecondClass;
                }

                if (PriorityClassOption)
                {
                    return (int)DeliveryType.Priority;
                }

                if (EcoClassOption)
                {
                    return (int)DeliveryType.Eco;
                }

                return 0;
            }
        }

        /// <summary>
        /// One recipient wins over multi when both are set, and 0 means neither is chosen, which
        /// blocks save.
        /// </summary>
        public int DocumentRecipientTypeId
        {
            get
            {
                if (OneRecipientOption)
                {
                    return (int)DocumentRecipientType.OneRecipientPerDocument;
                }
                else if (MultiRecipientOption)
                {
                    return (int)DocumentRecipientType.MultiRecipientPerDocument;
                }

                return 0;
            }
        }

        /// <summary>
        /// Single side wins over double when both are set; 0 when neither is.
        /// </summary>
        public int DocumentSideTypeId
        {
            get
            {
                if (SingleSideOption)
                {
                    return (int)DocumentSideType.Single;
                }
                else if (DoubleSideOption)
                {
                    return (int)DocumentSideType.Double;
                }

                return 0;
            }
        }

        /// <summary>
        /// Colour wins over mono when both are set, so a colour flag left on gives the colour id
        /// even if mono is also on; 0 when neither is.
        /// </summary>
        public int PrintTypeId
        {
            get
            {
                if (ColourOption)
                {
                    return (int)PrintType.Colour;
                }
                else if (MonoOption)
                {
                    return (int)PrintType.Mono;
                }

                return 0;
            }
        }

        public FolderManager FolderManager
        {
            get
            {
                return folderManager;
            }
        }

        public WorkflowManager WorkflowManager
        {
            get
            {
                return workflowManager;
            }
        }

        public Visibility SplitVisibility { get; set; }

        /// <summary>
        /// Does nothing here; each form overrides it with its own save.
        /// </summary>
        public virtual void DoSaveWorkFlow(object parameter)
        {

        }

        /// <summary>
        /// Allows save by default; derived forms override it with their checks.
        /// </summary>
        public virtual bool CanSaveWorkFlow(object parameter)
        {
            return true;
        }


        /// <summary>
        /// Leaves the form without saving and goes back to the list.
        /// </summary>
        protected void Cancel(object obj)
        {
            this.BackToList();
        }

        /// <summary>
        /// Builds a new list window with a new list model, closes this window, then shows the list.
        /// </summary>
        protected void BackToList() {
            var wfList = new WorkflowListView();
            wfList.DataContext = new ViewModelWorkflowList();
            this.CloseWindow();
            wfList.Show();
        }

        /// <summary>
        /// Null or empty names pass here, and blank names are reported by the save checks instead;
        /// otherwise any character in the invalid path or file-name sets fails, so "a/b" fails on
        /// the slash.
        /// </summary>
        protected bool IsNameValidCharacters(string name)
        {
            bool isValid = true;

            if (!string.IsNullOrEmpty(name))
            {
                // Both sets come from the framework for the running system, so the rejected
                // characters follow the platform.
                var invalidPathChars = System.IO.Path.GetInvalidPathChars();
                var invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
                var nameToChars = name.ToCharArray();

                // Intersect drops duplicates, but only whether any match exists matters here.
                if (nameToChars.Intersect(invalidPathChars).Any() || nameToChars.Intersect(invalidFileNameChars).Any())
                {
                    isValid = false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Like the name check but only against invalid file-name characters; null or empty passes,
        /// so a tag is optional.
        /// </summary>
        protected bool IsValidFileName(string name)
        {
            return String.IsNullOrEmpty(name) ||
                (!name.ToCharArray().Intersect(System.IO.Path.GetInvalidFileNameChars()).Any()
            );
        }

        /// <summary>
        /// Copies the six print and class permissions from the workflow manager onto the CanPrint
        /// properties.
        /// </summary>
        private void ManagePremession()
        {
            var userPremission = this.workflowManager.GetUserPremission();
            this.CanPrintMono = userPremission.CanPrintMono;
            this.CanPrintColour = userPremission.CanPrintColour;

            this.CanPrintFirstClass = userPremission.CanPrintFirstClass;
            this.CanPrintSecondClass = userPremission.CanPrintSecondClass;
            this.CanPrintEcoClass = userPremission.CanPrintEcoClass;
            this.CanPrintPriorityClass = userPremission.CanPrintPriorityClass;
        }
    }
}
