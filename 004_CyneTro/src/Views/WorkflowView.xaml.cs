/*
 * Code-behind for a workflow window that shows or hides the split-count input with the recipient
 * choice and copies typed text into the data context. The data context is used through dynamic, so
 * its SplitNumber, Name and Tag setters are resolved at run time, and each handler skips the write
 * while no data context is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyneTro.Views
{
    /// <summary>
    /// Interaction logic for WorkflowView.xaml
    /// </summary>
    public partial class WorkflowView : Window
    {
        public WorkflowView()
        {
            InitializeComponent();
        }

        private void MultiRecipientOption_Checked(object sender, RoutedEventArgs e)
        {
            SplitTxt.IsEnabled = true;
            eachLetterTxt.Visibility = Visibility.Visible;
            SplitTxt.Visibility = Visibility.Visible;
            PagesTxt.Visibility = Visibility.Visible;
        }

        private void OneRecipientOption_Checked(object sender, RoutedEventArgs e)
        {
            SplitTxt.IsEnabled = false;
            // Clearing the text means the box starts empty if multi-recipient is chosen again.
            SplitTxt.Text = string.Empty;
            eachLetterTxt.Visibility = Visibility.Collapsed;
            SplitTxt.Visibility = Visibility.Collapsed;
            PagesTxt.Visibility = Visibility.Collapsed;
        }

        private void SplitTxt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (DataContext != null)
            {
                // Empty text sets SplitNumber to null; "3" sets it to 3; text that does not parse,
                // such as "3a", leaves the last value in place.
                if (string.IsNullOrEmpty(SplitTxt.Text))
                {
                    ((dynamic)DataContext).SplitNumber = null;
                }

                if (int.TryParse(SplitTxt.Text, out var Items))
                {
                    ((dynamic)DataContext).SplitNumber = Items;
                }
            }
        }

        /// <summary>
        /// Switching options always resets SplitNumber.
        /// </summary>
        private void OneRecipientOption_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((dynamic)DataContext).SplitNumber = null;
            }
        }

        private void NameTxt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (DataContext != null)
            {
                ((dynamic)DataContext).Name = NameTxt.Text;
            }
        }

        private void MultiRecipientOption_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((dynamic)DataContext).SplitNumber = null;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Passes the link's absolute URI to Process.Start; marking the event handled stops
            // further routing.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void TagTxt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (DataContext != null)
            {
                ((dynamic)DataContext).Tag = TagTxt.Text;
            }
        }
    }
}
