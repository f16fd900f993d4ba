/*
 * Code-behind for a help screen that plays tutorial videos, builds a FAQ line with a clickable
 * link, and shows or hides a scan-mode dialog when the view model asks. Dialog subscriptions
 * follow the DataContext, so only the current view model can open dialogs here. Each video loader
 * pauses the player, loads a relative video with its subtitle file, sets a still image and writes
 * the video's index back to the view model. On load, the player restores the video that matches
 * that stored index. The dialog field is shared: a hide always closes the instance created by the
 * latest show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Navigation;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Messenger;
using Cirrious.MvvmCross.Views;
using Cirrious.MvvmCross.Wpf.Views;
using pelvatra.UI.WinDesktop.Controls;
using pelvatra.UI.WinDesktop.Controls.Dialogs;
using pelvatra.UI.WinDesktop.Controls.Media;
using pelvatra.Core.Services;
using pelvatra.Core.ViewModels;
using pelvatra.Core.Model;
using pelvatra.UI.WinDesktop.Common;
using pelvatra.Core.Messages;
using pelvatra.UserInteractionPlugin.Wpf;

namespace pelvatra.UI.WinDesktop.Views
{
    public partial class HelpView : MvxWpfView
    {
        /// <summary>
        /// The instance created by the latest OnShowDialog; OnHideDialog closes this one, so a show
        /// must come before its hide.
        /// </summary>
        private ChooseScanningModeDialog scanningModeDialog;
        /// <summary>
        /// Animations are off, so dialogs appear and vanish without a transition.
        /// </summary>
        private MetroDialogSettings dialogSettings = new MetroDialogSettings() { AnimateShow = false, AnimateHide = false };

        public HelpView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast gives null when there is no view model, and throws if the base view model is of
        /// another type.
        /// </summary>
        public new HelpViewModel ViewModel
        {
            get { return (HelpViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
        
        /// <summary>
        /// Moves the dialog handlers from the old view model to the new one, so a replaced view
        /// model can no longer open dialogs here; a null value or one of another type is skipped.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.Name == "DataContext")
            {
                HelpViewModel oldViewModel = e.OldValue as HelpViewModel;
                HelpViewModel newViewModel = e.NewValue as HelpViewModel;
                if (oldViewModel != null)
                {
                    oldViewModel.ShowScanModeDialog -= OnShowDialog;
                    oldViewModel.HideScanModeDialog -= OnHideDialog;
                }
                if (newViewModel != null)
                {
                    newViewModel.ShowScanModeDialog += OnShowDialog;
                    newViewModel.HideScanModeDialog += OnHideDialog;
                }
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Each label click switches the player to its video and updates the stored video index.
        /// </summary>
        private void VideoBustLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            LoadBustVideo();
        }

        private void VideoFullBodyLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            LoadFullBodyVideo();
        }

        private void VideoIntroductionLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            LoadIntroVideo();
        }

        /// <summary>
        /// Splits the FAQ text around the first occurrence of the link text, e.g. "See the FAQ
        /// here" with link "FAQ" gives index 8: run "See the ", hyperlink "FAQ", run " here". Clear
        /// runs first so a repeated Loaded does not duplicate the text.
        /// </summary>
        private void faqTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            faqTextBlock.Inlines.Clear();
            if (ViewModel != null)
            {
                string faqText = ViewModel.GuiGuideItem.Tab3Label4;
                int index = faqText.IndexOf(ViewModel.GuiGuideItem.FaqLink);
                if (index >= 0)
                {
                    faqTextBlock.Inlines.Add(new Run(faqText.Substring(0, index)));
                    Hyperlink link = new Hyperlink(new Run(ViewModel.GuiGuideItem.FaqLink)) { NavigateUri = new Uri(ViewModel.GuiGuideItem.FaqLinkUrl) };
                    // The URI is handed to Process.Start, which opens it with the system's
                    // registered handler.
                    link.RequestNavigate += (object o, RequestNavigateEventArgs arg) => System.Diagnostics.Process.Start(arg.Uri.ToString());
                    faqTextBlock.Inlines.Add(link);
                    faqTextBlock.Inlines.Add(new Run(faqText.Substring(index + ViewModel.GuiGuideItem.FaqLink.Length)));
                }
                else
                    faqTextBlock.Inlines.Add(new Run(faqText));
            }
        }

        /// <summary>
        /// Each call builds a fresh dialog bound to the given data context and shows it on the
        /// containing MetroWindow; the task comes from DialogManager.
        /// </summary>
        private Task OnShowDialog(object dataContext)
        {
            scanningModeDialog = new ChooseScanningModeDialog();
            scanningModeDialog.DataContext = dataContext;
            var parentWindow = Window.GetWindow(this) as MetroWindow;
            return DialogManager.ShowMetroDialogAsync(parentWindow, scanningModeDialog, dialogSettings);
        }

        /// <summary>
        /// Closes the dialog stored by the most recent OnShowDialog.
        /// </summary>
        private Task OnHideDialog()
        {
            var parentWindow = Window.GetWindow(this) as MetroWindow;
            return DialogManager.HideMetroDialogAsync(parentWindow, scanningModeDialog);
        }

        /// <summary>
        /// Only when outer tab 2 is selected, reloads the video for the stored index: 0 bust, 1
        /// full body, 2 intro; any other index loads nothing.
        /// </summary>
        private void mediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedTab == 2)
            {
                if (ViewModel.VideoItem.SelectedTab == 0)
                {
                    LoadBustVideo();
                }
                else if (ViewModel.VideoItem.SelectedTab == 1)
                {
                    LoadFullBodyVideo();
                }
                else if (ViewModel.VideoItem.SelectedTab == 2)
                {
                    LoadIntroVideo();
                }
            }
        }

        private void LoadBustVideo()
        {
            // Pausing before Load stops current playback before the source changes.
            mediaPlayer.Pause();
            mediaPlayer.Load(new Uri("./Videos/bust.mp4", UriKind.Relative), "bust.srt");
            mediaPlayer.SetFirstFrameImage(new Uri("pack://application:,,,/Images/video_picture_bust.png"), ViewModel.VideoTutorialLabel, ViewModel.BustVideoLabel);
            // Writing the index last keeps the view model's tab in step with the loaded video.
            ViewModel.VideoItem.SelectedTab = 0;
        }

        private void LoadFullBodyVideo()
        {
            mediaPlayer.Pause();
            mediaPlayer.Load(new Uri("./Videos/full_body.mp4", UriKind.Relative), "full_body.srt");
            mediaPlayer.SetFirstFrameImage(new Uri("pack://application:,,,/Images/video_picture_fullbody.png"), ViewModel.VideoTutorialLabel, ViewModel.FullBodyVideoLabel);
            ViewModel.VideoItem.SelectedTab = 1;
        }

        private void LoadIntroVideo()
        {
            mediaPlayer.Pause();
            mediaPlayer.Load(new Uri("./Videos/intro.mp4", UriKind.Relative), "intro.srt");
            // The intro still image carries no label texts.
            mediaPlayer.SetFirstFrameImage(new Uri("pack://application:,,,/Images/intro_screen_1.png"), null, null);
            ViewModel.VideoItem.SelectedTab = 2;
        }
    }
}
