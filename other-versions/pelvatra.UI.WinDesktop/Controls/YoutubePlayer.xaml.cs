/*
 * Plays a video URL inside a WebBrowser by wrapping it in a Flash object/embed page. On the first
 * Loaded with a non-empty URL, the page is built and navigated to, and the browser is made visible
 * only if the URL can be opened with a WebClient. Unloaded replaces the page with an empty
 * document and resets the flag, so the next Loaded builds it again. After each page loads, a
 * script hides the page's scrollbars.
 */
using MahApps.Metro.Controls;
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace pelvatra.UI.WinDesktop.Controls
{
    /// <summary>
    /// Interaction logic for YoutubePlayer.xaml
    /// </summary>
    public partial class YoutubePlayer : UserControl
    {
        #region Fields

        public static DependencyProperty URLProperty =
            DependencyProperty.Register("URL", typeof(string), typeof(YoutubePlayer),
            new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// The URL is substituted for {0} in the embed's src attribute.
        /// </summary>
        private const string patternUrl = @"<object width=""100%"" height=""100%""><param name=""movie"" value=""""></param><param name=""allowFullScreen"" value=""false""></param><param name=""allowscriptaccess"" value=""always""></param><embed src=""{0}"" type=""application/x-shockwave-flash"" allowscriptaccess=""always"" allowfullscreen=""false"" width=""100%"" height=""100%""></embed></object>";
        /// <summary>
        /// Keeps repeated Loaded events from reloading the page until Unloaded resets it.
        /// </summary>
        private bool isLoaded = false;

        #endregion

        #region Construction

        public YoutubePlayer()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Public Properties

        public string URL
        {
            get { return (string)this.GetValue(URLProperty); }
            set { this.SetValue(URLProperty, value); }
        }

        #endregion

        #region Private Methods
        private void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Run through execScript so the page body shows no scrollbars.
            var code = @"document.body.style.overflow ='hidden'";

            ((WebBrowser)sender).InvokeScript("execScript", new Object[] { code, "JavaScript" });
        }

        private void browser_Unloaded(object sender, RoutedEventArgs e)
        {
            Stop();
            isLoaded = false;
        }

        private void browser_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isLoaded && !string.IsNullOrEmpty(URL))
            {
                Play(string.Format(patternUrl, URL));
                // The check runs synchronously on the UI thread; when it fails, visibility is left
                // as it was.
                if (CheckConnection(URL))
                {
                    browser.Visibility = System.Windows.Visibility.Visible;
                }

                // Set even when the check failed, so no retry happens until the next unload.
                isLoaded = true;
            }
        }

        private void Play(string embedUrl)
        {
            // Any numeric width or height attribute in the generated markup is replaced with 100%.
            var widthMatch = new Regex(@"width=\s*""\d+""");
            var heightMatch = new Regex(@"height=\s*""\d+""");

            var resultHtml = widthMatch.Replace(embedUrl, @"width= ""100%""");
            resultHtml = heightMatch.Replace(resultHtml, @"height= ""100%""");

            this.browser.NavigateToString(resultHtml);
        }

        private void Stop()
        {
            // Navigating to an empty document ends playback.
            this.browser.NavigateToString("<html />");
        }

        /// <summary>
        /// True if a response stream opens; its content is never read, and any exception gives
        /// false.
        /// </summary>
        private bool CheckConnection(String url)
        {
            try
            {
                using (var client = new WebClient())
                using (var stream = client.OpenRead(url))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion    

    }
}
