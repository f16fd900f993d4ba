/*
 * Runs a Facebook OAuth login in an embedded browser and captures the access token from the
 * redirect. On load it centres the window, clears the c_user cookie, navigates to the login dialog
 * and shows the on-screen keyboard. After each navigation, the URL fragment is checked. The first
 * non-empty fragment sets DialogResult and closes the window, leaving AccessToken for the caller
 * to read.
 */
using pelvatra.UserInteractionPlugin.Wpf;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Navigation;

namespace pelvatra.UI.WinDesktop.Controls.Dialogs
{
    public partial class FacebookDialog : Window
    {
        const string APP_ID = "YOUR_FACEBOOK_APP_ID";

        public string AccessToken { get; private set; }

        public FacebookDialog()
        {
            InitializeComponent();
            Loaded += FacebookDialog_Loaded;
            Closing += FacebookDialog_Closing;
        }

        private void FacebookDialog_Loaded(object sender, RoutedEventArgs e)
        {
            var workAreaWidth = SystemParameters.WorkArea.Width;
            // Centres the window horizontally in the work area: a 1920-wide area and a 600-wide
            // window give Left 660. Top is fixed at 100.
            this.Left = (int)((workAreaWidth / 2) - (this.Width / 2));
            this.Top = 100;

            // response_type=token asks for the token in the redirect URL's fragment, which the
            // Navigated handler parses.
            var FacebookURL = new Uri(string.Format("https://www.facebook.com/dialog/oauth?client_id={0}&redirect_uri=https://www.facebook.com/connect/login_success.html&scope=email,publish_actions&display=popup&response_type=token&state={1}", APP_ID, CreateState()));
            DeleteFacebookCookie();
            FacebookWebBrowser.Navigate(FacebookURL);
            VirtualKeyboard.Show();
        }

        private static int CreateState()
        {
            var bytes = new byte[4];
            using (var rng = new RNGCryptoServiceProvider())
                rng.GetBytes(bytes);
            // Masking with int.MaxValue clears the sign bit so the state is never negative; bytes
            // that read as -1 become 2147483647.
            return BitConverter.ToInt32(bytes, 0) & int.MaxValue;
        }

        private void FacebookDialog_Closing(object sender, CancelEventArgs e)
        {
            VirtualKeyboard.Hide();
        }

        private void FacebookWebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            var redirParams = e.Uri.Fragment;
            Regex rx = new Regex("#");
            // Only the first # is replaced with ?, so the fragment parses as a query string:
            // #access_token=abc&expires_in=60 becomes ?access_token=abc&expires_in=60. Pages with
            // no fragment return early and keep the dialog open.
            redirParams = rx.Replace(redirParams, "?", 1);

            if (string.IsNullOrEmpty(redirParams))
                return;

            if (!redirParams.Contains("access_token"))
            {
                DialogResult = false;
            }
            else
            {
                NameValueCollection query = HttpUtility.ParseQueryString(redirParams);
                AccessToken = query.Get("access_token");
                DialogResult = true;
            }
            Close();
        }

        private void DeleteFacebookCookie()
        {
            // An expiry one day in the past, written in RFC 1123 form by the R format, makes the
            // cookie store drop c_user.
            string value = string.Format("c_user=; expires={0:R}; path=/; domain=.facebook.com", DateTime.UtcNow.AddDays(-1));
            Application.SetCookie(new Uri("https://www.facebook.com"), value);
        }
    }
}
