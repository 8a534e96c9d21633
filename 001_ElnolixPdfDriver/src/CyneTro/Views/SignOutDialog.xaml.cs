/*
 * Modal sign-out prompt whose two buttons both close with DialogResult true and differ only in the
 * RememberMe value they set.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyneTro.Views
{
    public partial class SignOutDialog : Window
    {
        public SignOutDialog()
        {
            this.InitializeComponent();

            this.RememberButton.Click += (s, e) =>
            {
                this.RememberMe = true;
                this.DialogResult = true;
                this.Close();
            };

            this.ForgetButton.Click += (s, e) =>
            {
                this.RememberMe = false;
                this.DialogResult = true;
                this.Close();
            };
        }

        /// <summary>
        /// Defaults to true, so closing the window any other way leaves it true without
        /// DialogResult being set to true.
        /// </summary>
        public bool RememberMe { get; private set; } = true;
    }
}
