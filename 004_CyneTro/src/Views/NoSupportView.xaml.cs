using System.Windows;
using System.Windows.Controls;

namespace CyneTro.Views
{
    /// <summary>
    /// Interaction logic for NoSupportView.xaml
    /// </summary>
    public partial class NoSupportView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this view has no code-behind logic.
        /// </summary>
        public NoSupportView()
        {
            InitializeComponent();
        }
    }
}
