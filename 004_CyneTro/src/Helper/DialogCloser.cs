/*
 * Attached property that lets a view model close a Window. Changing DialogResult on the window
 * clears its DataContext and closes it, whatever the new value is.
 */
using System.Windows;

namespace CyneTro.Helper
{
    static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(DialogCloser),
                new PropertyMetadata(DialogResultChanged));

        /// <summary>
        /// Runs only when the value actually changes, so setting null while it is still at its null
        /// default does not close the window.
        /// </summary>
        private static void DialogResultChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is Window window)
            {
                window.DataContext = null;
                window.Close();
            }
        }
        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
