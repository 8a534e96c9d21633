using Elnolix.PdfDriver.Common;
using System.Linq;
using System.Web;

namespace Elnolix.PdfDriver.ViewModels
{
    /// <summary>
    /// View model controlling the upload interface after the user has been authenticated.
    /// </summary>
    public class PdfDriverViewModel : ViewModelBase
    {
        /// <summary>
        /// Resizes the main window to 1385 by 980 when the document screen is created.
        /// </summary>
        public PdfDriverViewModel(string token, string pdfPath)
        {
            Token = token;
            PdfPath = pdfPath;
            System.Windows.Application.Current.MainWindow.Height = 980;  // Height of the window
            System.Windows.Application.Current.MainWindow.Width = 1385;  // Width of the window
        }

        /// <summary>
        /// Token obtained from signing in on the last screen.
        /// </summary>
        public string Token { get; private set; }
        /// <summary>
        /// Path the PDF file that is being worked with
        /// </summary>
        public string PdfPath { get; private set; }
        /// <summary>
        /// Gets the URL of the web PDF driver along with the path of the uploaded PDF.
        /// </summary>
        public string DocumentPreferencesPath
        {
            // PdfPath arrives already URL-encoded from LoginViewModel and is appended as is, e.g.
            // WebPdfDriverUrl + "/home?pdfpath=https%3a%2f%2fapi%2ftemp%2fa.pdf".
            get
            {
                return Settings.WebPdfDriverUrl + "/home?pdfpath=" + PdfPath;
            }
        }
    }
}
