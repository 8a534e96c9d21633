using Elnolix.PdfDriver.Commands;
using System.ComponentModel;

namespace Elnolix.PdfDriver.ViewModels
{
    /// <summary>
    /// Top level application view model. The window loads this object which then permits different viewmodels to be loaded to navigate between different screens
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private object _content;
        private LoginViewModel loginViewModel; 
        private readonly string pdfPath;
        public MainViewModel(string pdfPath)
        {
            this.pdfPath = pdfPath;
        }

        /// <summary>
        /// Gets or sets the viewModel that will be interegated to the window. e.g. <see cref="LoginViewModel"/>.
        /// </summary>
        public object Content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }

        /// <summary>
        /// LoginViewModel.Initialize is not awaited. When a stored token is still valid, the upload
        /// can finish before this check and set Content to the document screen, so the login screen
        /// is only set if nothing replaced Content.
        /// </summary>
        public void Initialize()
        {
            loginViewModel = new LoginViewModel(pdfPath);
            loginViewModel.PropertyChanged += LoginViewModel_PropertyChanged;
            loginViewModel.Initialize();

            if (Content == null)
            {
                Content = loginViewModel;
            }
        }

        /// <summary>
        /// A new upload URL opens the document screen with the current token. Any AutoLoginFailed
        /// change returns to the login screen.
        /// </summary>
        private void LoginViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LoginViewModel.UploadedFileUrl))
            {
                string token = (sender as LoginViewModel).Token;
                string url = (sender as LoginViewModel).UploadedFileUrl;
                PdfDriverViewModel vm = new PdfDriverViewModel(token, url);
                Content = vm;
            }
            else if (e.PropertyName == nameof(LoginViewModel.AutoLoginFailed))
            {
                Content = loginViewModel;
            }
        }
    }
}
