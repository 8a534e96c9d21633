using System.ComponentModel;
using Elnolix.PdfDriver.Common;
using System.IO;

namespace Elnolix.PdfDriver.ViewModels
{
    /// <summary>
    /// ViewModel base to support INotifyChange mechanism. To avoid having to implement this object in almost every other object..
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        private string error;
        private bool isLoading;
        /// <summary>
        /// Kept per Windows user under DataDirectory\LoginData\&lt;user name&gt;\token.txt.
        /// LoginViewModel and PdfDriverView both read or reset this file.
        /// </summary>
        public readonly string TokenFilePath = Path.Combine(Common.Settings.DataDirectory, @"LoginData", System.Environment.UserName, "token.txt");

        /// <summary>
        /// Gets or sets the error message that should be displayed to end users
        /// </summary>
        public string Error
        {
            get
            {
                return error;
            }
            set
            {
                // Error and IsLoading notify only on a real change, so setting the same message
                // twice raises nothing.
                if (error != value)
                {
                    error = value;
                    RaisePropertyChanged(nameof(Error));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether an async operation is taking place and that the UI should update status to screen
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    RaisePropertyChanged(nameof(IsLoading));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged event to inform UI bindings that the property has been modified.
        /// </summary>
        /// <param name="prop"></param>
        public void RaisePropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
