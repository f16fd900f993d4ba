/*
 * Runs a browser OAuth sign-in inside a window and captures the access token it returns. On load
 * the window centres itself horizontally. It builds the authorization URL with a random
 * non-negative state number and clears the login cookie, so an earlier session is not reused. It
 * then navigates the embedded browser and shows the on-screen keyboard. Each navigation is
 * checked, and once the URL carries a fragment the window closes. DialogResult is true, with
 * AccessToken set, if the fragment holds access_token, and false otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using pelvatra.UserInteractionPlugin;
using pelvatra.UserInteractionPlugin.Wpf;
using System;
using System.ComponentModel;

namespace pelvatra.UI.WinDesktop.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for FacebookDialog.xaml
    /// </summary>
    public partial class FacebookDialog : Window
    {
        private const string APP_ID = "YOUR_FACEBOOK_APP_ID";

        public string AccessToken { get; private set; }

        public FacebookDialog()
        {
            InitializeComponent();

            Loaded += FacebookDialog_Loaded;
            Closing += FacebookDialog_Closing;
        }

        private void FacebookDialog_Loaded(Object sender, RoutedEventArgs e)
        {
            double screenWidth = SystemParameters.WorkArea.Width;
            double screenHeight = SystemParameters.WorkArea.Height;
            Left = (int)(screenWidth / 2 - this.Width / 2);
            Top = 100;
            var stateBytes = new byte[4];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(stateBytes);
            }
            // Masking with int.MaxValue clears the sign bit, so bytes that read as -5 (0xFFFFFFFB)
            // become 0x7FFFFFFB.
            var state = BitConverter.ToInt32(stateBytes, 0) & int.MaxValue;
            var oauthUrlFormat = @"https://www.facebook.com/dialog/oauth?client_id={0}&redirect_uri=https://www.facebook.com/connect/login_success.html&scope=email,publish_actions&display=popup&response_type=token&state={1}";
            var facebookUrl = string.Format(oauthUrlFormat, APP_ID, state);
            
            DeleteFacebookCookie();
            FacebookWebBrowser.Navigate(new Uri(facebookUrl));
            VirtualKeyboard.Show();
        }

        private void FacebookDialog_Closing(Object sender, CancelEventArgs e)
        {
            VirtualKeyboard.Hide();
        }

        private void FacebookWebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            var authUrl = e.Uri.Fragment;
            // Only the first '#' is replaced, so the fragment reads as a query string for
            // ParseQueryString. Pages without a fragment stay empty and return early, which keeps
            // the dialog open through intermediate pages.
            authUrl = new System.Text.RegularExpressions.Regex("#").Replace(authUrl, "?", 1);

            if (string.IsNullOrEmpty(authUrl))
            {
                return;
            }
            else
            {
                if (authUrl.Contains("access_token"))
                {
                    AccessToken = System.Web.HttpUtility.ParseQueryString(authUrl).Get("access_token");
                    this.DialogResult = true;
                }
                else
                {
                    this.DialogResult = false;
                }

                Close();
            }
        }

        private void DeleteFacebookCookie()
        {
            var cookieFormat = @"c_user=; expires={0:R}; path=/; domain=.facebook.com";
            // An expiry one day in the past makes the browser drop the cookie.
            var cookie = string.Format(cookieFormat, DateTime.UtcNow.AddDays(-1).ToString("R"));
            Application.SetCookie(new Uri(@"https://www.facebook.com"), cookie);
        }
    }
}
