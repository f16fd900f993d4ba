/*
 * Code-behind for an intro screen that hides the main window's title bar while shown and restores
 * it when unloaded. When the view model raises ShowVideo, the welcome banner fades out and the
 * intro video plays. When the video ends, the gallery command runs. The ShowVideo handler is
 * attached in Loaded and removed in Unloaded, so repeated loads do not stack handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Messenger;
using Cirrious.MvvmCross.Wpf.Views;
using pelvatra.UserInteractionPlugin.Wpf;
using pelvatra.Core.ViewModels;

namespace pelvatra.UI.WinDesktop.Views
{
    public partial class IntroductionView : MvxWpfView
    {
        /// <summary>
        /// Stays null when the host window is not a MainWindow; the title-bar calls are then
        /// skipped.
        /// </summary>
        private MainWindow parentWindow;

        public IntroductionView()
        {
            InitializeComponent();
            Loaded += (object o, RoutedEventArgs e) => 
                {
                    parentWindow = Window.GetWindow(this) as MainWindow;
                    if (parentWindow != null)
                    {
                        parentWindow.SetTitleBarVisibility(false);
                    }
                    ViewModel.ShowVideo += HideWelcomeBanner;
                };

            Unloaded += (object o, RoutedEventArgs e) => 
                {
                    if (parentWindow != null)
                    {
                        parentWindow.SetTitleBarVisibility(true);
                    }
                    ViewModel.ShowVideo -= HideWelcomeBanner;
                };
        }

        public new IntroductionViewModel ViewModel
        {
            get { return (IntroductionViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        private void HideWelcomeBanner()
        {
            // load video
            videoElement.Load(new Uri("./Videos/intro.mp4", UriKind.Relative), "intro.srt");

            // fade out storyboard
            DoubleAnimation fadeOutAnimation = new DoubleAnimation();
            // A half-second fade of the banner's opacity from 1 to 0.
            fadeOutAnimation.From = 1.0;
            fadeOutAnimation.To = 0.0;
            // With Stop, opacity returns to its base value once the fade ends, so Completed must
            // hide the banner to keep it gone.
            fadeOutAnimation.FillBehavior = FillBehavior.Stop;
            fadeOutAnimation.BeginTime = TimeSpan.FromSeconds(0);
            fadeOutAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            Storyboard fadeOutStoryboard = new Storyboard();
            fadeOutStoryboard.Children.Add(fadeOutAnimation);
            Storyboard.SetTarget(fadeOutAnimation, welcomeBanner);
            Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(UIElement.OpacityProperty));
            fadeOutStoryboard.Completed += (sender, e) =>
            {
                welcomeBanner.Visibility = Visibility.Hidden;
                // TimeSpan(0,0,0,1) is 0 days, 0 hours, 0 minutes and 1 second, so playback starts
                // one second in.
                videoElement.Position = new TimeSpan(0, 0, 0, 1);
                videoElement.Play();

                // The video grid is shown only after the banner is hidden, so the two never appear
                // together.
                videoGrid.Visibility = Visibility.Visible;
            };
            fadeOutStoryboard.Begin();
        }

        /// <summary>
        /// Runs the gallery command with a null parameter.
        /// </summary>
        private void videoElement_MediaEnded()
        {
            ViewModel.OpenGalleryCommand.Execute(null);
        }
    }
}
