/*
 * Main window whose title shows the program version returned by ProgramVersionInfo.
 */
using Elnolix.PdfDriver.Utilities;
using System.Windows;

namespace Elnolix.PdfDriver
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();

            this.Title = $"Postbox™ Print by Elnolix ({(new ProgramVersionInfo().GetVersionString())})";
        }
    }
}
