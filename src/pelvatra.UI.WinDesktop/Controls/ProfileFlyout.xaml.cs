/*
 * Code-behind for a profile flyout that relays sign-in, sign-up, logout and account actions from
 * the view to a ProfileDisplayItem data context. The password change handlers copy each password
 * box into the view model, since PasswordBox does not offer its password for binding. Click and
 * mouse-up handlers execute the matching view-model command and, for most actions, then empty all
 * three password boxes through ClearPasswords. Pressing Enter routes to sign-in or sign-up
 * depending on the selected tab, and focusing a text box brings up the virtual keyboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MvvmCross.Platform;
using pelvatra.Core.Services.Web;
using pelvatra.UserInteractionPlugin.Wpf;

using pelvatra.Core.ViewModels.DisplayItems.Panels;

namespace pelvatra.UI.WinDesktop.Controls
{
    /// <summary>
    /// Interaction logic for ProfileFlyout.xaml
    /// </summary>
    public partial class ProfileFlyout
    {
        public ProfileFlyout()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the sender box's password into ProfileDisplayItem.Password on each change;
        /// without a ProfileDisplayItem data context nothing is stored.
        /// </summary>
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as ProfileDisplayItem;
            if (dataContext != null)
            {
                dataContext.Password = ((PasswordBox)sender).Password;
            }
        }

        /// <summary>
        /// Same as PasswordChanged, but fills LogOutPassword, which is kept apart from the sign-in
        /// password.
        /// </summary>
        private void LogOutPasswordChanged(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as ProfileDisplayItem;
            if (dataContext != null)
            {
                dataContext.LogOutPassword = ((PasswordBox)sender).Password;
            }
        }

        private void OnGotFocusTextBox(object sender, RoutedEventArgs e)
        {
            // Shows the on-screen keyboard whenever a text box in the flyout gains focus.
            VirtualKeyboard.Show();
        }

        private void ForgotPasswordLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as ProfileDisplayItem;
            if (viewModel != null)
            {
                viewModel.ForgotPasswordCommand.Execute(null);
                // ClearPasswords runs after Execute, so the command runs with the passwords as
                // typed, and only then are the boxes emptied.
                ClearPasswords();
            }
        }

        private void LogOutLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as ProfileDisplayItem;
            if (viewModel != null)
            {
                viewModel.LogOutCommand.Execute(null);
                ClearPasswords();
            }
        }

        private void ChangePasswordLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as ProfileDisplayItem;
            if (viewModel != null)
            {
                viewModel.ChangePasswordClickCommand.Execute(null);
                ClearPasswords();
            }
        }

        private void PrivacyPolicyLabel_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var profile = DataContext as ProfileDisplayItem;

                // Any failure here is caught and logged rather than escaping the event handler,
                // including a data context that is not a ProfileDisplayItem or a failed service
                // resolution.
                var webService = Mvx.Resolve<IWebService>();
                webService.OpenWebPage(profile.PrivacyPolicyLink);
            }
            catch (Exception ex)
            {
                Mvx.Error("Exception during openning privacy policy link: {0}", ex.ToString());
            }
        }

        private void ResendActivationLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as ProfileDisplayItem;
            if (viewModel != null)
            {
                viewModel.ResendActivationLinkCommand.Execute(null);
                ClearPasswords();
            }
        }

        private void SignInButtonClicked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ProfileDisplayItem;
            if (viewModel != null)
            {
                viewModel.SignInCommand.Execute(null);
                ClearPasswords();
            }
        }

        private void SignUpButtonClicked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ProfileDisplayItem;
            if (viewModel != null)
            {
                viewModel.SignUpCommand.Execute(null);
                ClearPasswords();
            }
        }

        private void myProfileLabel_mouseup(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as ProfileDisplayItem;
            if (viewModel != null)
            {
                // Unlike the other command handlers, this one leaves the password boxes untouched.
                viewModel.OpenMyProfileCommand.Execute(null);
            }
        }

        private void Flyout_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var dataContext = DataContext as ProfileDisplayItem;

                // Enter is ignored once signed in, so it never submits the logout form.
                if (!dataContext.IsSignedIn)
                {
                    // Tab 0 is treated as the sign-in tab and any other index as sign-up; for
                    // example, index 1 calls SignUpButtonClicked.
                    if (dataContext.SignSelectedTab == 0)
                    {
                        SignInButtonClicked(this, new RoutedEventArgs());
                    }
                    else
                    {
                        SignUpButtonClicked(this, new RoutedEventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Empties the sign-in, sign-up and logout boxes together, whichever action triggered the
        /// call.
        /// </summary>
        private void ClearPasswords()
        {
            passwordSignInTextBox.Password = String.Empty;
            passwordSignUpTextBox.Password = string.Empty;
            passwordLogOutTextBox.Password = string.Empty;
        }
    }
}
