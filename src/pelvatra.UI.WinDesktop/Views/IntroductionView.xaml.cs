/*
 * Code-behind for the introduction screen. It hides the main window's title bar while shown, and
 * when the view model raises ShowVideo it fades out a welcome banner and starts the intro video.
 * The Loaded and Unloaded handlers pair up: one hides the title bar and subscribes to ShowVideo,
 * the other restores the title bar and unsubscribes. When the video ends, the view model's gallery
 * command runs.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using MvvmCross.Wpf.Views;
using pelvatra.Core.ViewModels;
using pelvatra.UI.WinDesktop;

namespace pelvatra.UI.WinDesktop.Views {
    public partial class IntroductionView : MvxWpfView {
        private MainWindow parentWindow;

        public new IntroductionViewModel ViewModel {
            get { return (IntroductionViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public IntroductionView () {
            InitializeComponent ();

            Loaded += (o, e) => {
                // Cached so Unloaded can restore the same window's title bar. It stays null when
                // the host is not a MainWindow, and then both title-bar calls are skipped.
                parentWindow = Window.GetWindow(this) as MainWindow;
                if (parentWindow != null) {
                    parentWindow.SetTitleBarVisibility (false);
                }
                ViewModel.ShowVideo += HideWelcomeBanner;
            };

            Unloaded += (o, e) => {
                if (parentWindow != null) {
                    parentWindow.SetTitleBarVisibility (true);
                }
                ViewModel.ShowVideo -= HideWelcomeBanner;
            };
        }

        /// <summary>
        /// Loads the video first, then fades the banner's opacity from 1 to 0 over 0.5 s. With
        /// FillBehavior.Stop the opacity snaps back to 1 when the animation ends, so the Completed
        /// handler must set the banner to Hidden to keep it out of sight.
        /// </summary>
        private void HideWelcomeBanner (){
            videoElement.Load (new Uri ("./Videos/intro.mp4", UriKind.Relative), "intro.srt");

            DoubleAnimation opacityAnimation = new DoubleAnimation {
                From = 1.0,
                To = 0.0,
                FillBehavior = FillBehavior.Stop,
                BeginTime = TimeSpan.FromSeconds (0),
                Duration = new Duration (TimeSpan.FromSeconds (0.5))
            };

            Storyboard sb = new Storyboard {
                Children = {
                    opacityAnimation
                }
            };
            Storyboard.SetTarget (opacityAnimation, welcomeBanner);
            Storyboard.SetTargetProperty (opacityAnimation, new PropertyPath (UIElement.OpacityProperty));

            // When animation was finished, hide the welcome banner and show the video
            sb.Completed += (o, e) => {
                welcomeBanner.Visibility = Visibility.Hidden;

                // Kind of random, but is sufficient enough to ensure first application video frame is rendered.
                videoElement.Position = new TimeSpan (0, 0, 0, 1);
                videoElement.Play ();
                videoGrid.Visibility = Visibility.Visible;
            };

            sb.Begin ();
        }

        private void videoElement_MediaEnded(){
            // Runs OpenGalleryCommand with a null parameter once playback ends.
            ViewModel.OpenGalleryCommand.Execute (null);
        }
    }
}
