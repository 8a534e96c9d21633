/*
 * Asks on sign-out whether to remember the user, and exposes the choice through RememberMe.
 */
using System.Windows;

namespace CyneTro.Views
{
    public partial class SignOutDialog : Window
    {
        public bool RememberMe { get; private set; } = true;

        public SignOutDialog()
        {
            InitializeComponent();

            RememberButton.Click += (s,e) =>
            {
                this.RememberMe = true;
                // Both buttons set DialogResult to true, so ShowDialog returns true either way and
                // the caller must read RememberMe to tell the choices apart.
                DialogResult = true;
                Close();
            };
            ForgetButton.Click += (s, e) =>
            {
                this.RememberMe = false;
                DialogResult = true;
                Close();
            };
        }
    }
}
