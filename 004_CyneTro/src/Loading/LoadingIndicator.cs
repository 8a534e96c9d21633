using System.Windows;
using System.Windows.Controls;

namespace CyneTro.Loading
{
    /// <summary>
    /// Busy indicator at the top of the login and postbox list windows.
    /// </summary>
    public class LoadingIndicator : ProgressBar
    {
        public LoadingIndicator()
        {
            IsIndeterminate = true;
            Height = 4;
            VerticalAlignment = VerticalAlignment.Top;
        }
    }
}
