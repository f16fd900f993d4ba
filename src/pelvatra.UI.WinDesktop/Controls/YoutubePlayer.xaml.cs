/*
 * Shows a Flash embed for the URL property inside a WebBrowser control. When the control loads,
 * the URL is wrapped in an object/embed HTML template and loaded as a string. The browser is made
 * visible only if the URL can be opened over the network. Unloading loads an empty page and clears
 * isLoaded, so the next load plays again. After each page loads, a script hides the document's
 * scrollbars.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace pelvatra.UI.WinDesktop.Controls
{
    public partial class YoutubePlayer
    {
        public static DependencyProperty URLProperty = DependencyProperty.Register("URL",typeof (string),typeof (YoutubePlayer),new FrameworkPropertyMetadata(string.Empty));
        public string URL
        {
            get { return (string)GetValue(URLProperty); }
            set { SetValue(URLProperty, value); }
        }

        /// <summary>
        /// {0} receives the URL as the embed source; the sizes are percentages so the player fills
        /// the control.
        /// </summary>
        const string patternUrl =
            "<object width=\"100%\" height=\"100%\"><param name=\"movie\" value=\"\"></param>"
            + "<param name=\"allowFullScreen\" value=\"false\"></param><param name=\"allowscriptaccess\" value=\"always\"></param>"
            + "<embed src=\"{0}\" type=\"application/x-shockwave-flash\" allowscriptaccess=\"always\" allowfullscreen=\"false\" width=\"100%\" height=\"100%\"></embed></object>";

        bool isLoaded;

        public YoutubePlayer()
        {
            InitializeComponent();
        }

        void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            var script = "document.body.style.overflow ='hidden'";
            var browser = (WebBrowser)sender;
            browser.InvokeScript("execScript", new Object[] { script, "JavaScript" });
        }

        void browser_Unloaded(object sender, RoutedEventArgs e)
        {
            Stop();
            isLoaded = false;
        }

        void browser_Loaded(object sender, RoutedEventArgs e)
        {
            // isLoaded keeps repeated Loaded events from reloading a player that is already
            // showing; an empty URL shows nothing.
            if (!isLoaded && !string.IsNullOrEmpty(URL))
            {
                Play(string.Format(patternUrl, URL));
                if (CheckConnection(URL))
                {
                    browser.Visibility = Visibility.Visible;
                }
                isLoaded = true;
            }
        }

        void Play(string embedUrl)
        {
            // Only numeric sizes are rewritten: width="640" becomes width= "100%", while the
            // template's 100% values do not match \d+" and stay as they are.
            Regex rxWidth = new Regex("width=\\s*\"\\d+\"");
            Regex rxHeight = new Regex("height=\\s*\"\\d+\"");
            var newUrl = rxWidth.Replace(embedUrl, "width= \"100%\"");
            newUrl = rxHeight.Replace(newUrl, "height= \"100%\"");
            browser.NavigateToString(newUrl);
        }

        void Stop()
        {
            browser.NavigateToString("<html />");
        }

        bool CheckConnection(string url)
        {
            // Any exception while opening the stream, such as an unreachable host or an HTTP error
            // status, gives false; on success the stream is opened and disposed unread.
            try
            {
                using (WebClient wc = new WebClient())
                using (wc.OpenRead(url))
                    return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
