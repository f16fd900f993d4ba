/*
 * Code-behind for the help screen. It plays tutorial videos in an embedded media player, shows and
 * hides a scanning-mode dialog when its view model asks, and builds the FAQ text with a clickable
 * link. Clicking a video label, or loading the player, calls one of three loaders. Each loader
 * pauses the player, loads a video with its subtitle file and first-frame image, then writes the
 * matching index into VideoItem.SelectedTab, so the view model records which video is loaded. The
 * show and hide dialog handlers share the scanningModeDialog field, so a hide only reaches a
 * dialog that an earlier show created.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MvvmCross.Wpf.Views;
using pelvatra.UI.WinDesktop.Controls.Dialogs;
using pelvatra.Core.ViewModels;

namespace pelvatra.UI.WinDesktop.Views {
    public partial class HelpView : MvxWpfView {
        public new HelpViewModel ViewModel {
            get { return (HelpViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public HelpView () {
            InitializeComponent ();
        }

        /// <summary>
        /// When the DataContext changes, the dialog handlers are removed from the old view model
        /// before being added to the new one, so a replaced model no longer calls into this view.
        /// The as casts turn null or non-HelpViewModel values into null, which skips that side.
        /// </summary>
        protected override void OnPropertyChanged (DependencyPropertyChangedEventArgs e) {
            if (e.Property.Name == "DataContext") {
                HelpViewModel oldModel = e.OldValue as HelpViewModel;
                HelpViewModel newModel = e.NewValue as HelpViewModel;

                if (oldModel != null) {
                    oldModel.ShowScanModeDialog -= OnShowDialog;
                    oldModel.HideScanModeDialog -= OnHideDialog;
                }
                if (newModel != null) {
                    newModel.ShowScanModeDialog += OnShowDialog;
                    newModel.HideScanModeDialog += OnHideDialog;
                }
            }

            base.OnPropertyChanged (e);
        }

        private void VideoBustLabel_MouseUp (object sender, MouseButtonEventArgs e) {
            LoadBustVideo ();
        }

        private void VideoFullBodyLabel_MouseUp (object sender, MouseButtonEventArgs e) {
            LoadFullBodyVideo ();
        }

        private void VideoIntroductionLabel_MouseUp (object sender, MouseButtonEventArgs e) {
            LoadIntroVideo ();
        }

        /// <summary>
        /// Runs only when tab index 2 is selected. It restores whichever video the view model last
        /// recorded: 0 loads the bust video, 1 the full-body video and 2 the intro video. Any other
        /// value loads nothing.
        /// </summary>
        private void mediaPlayer_Loaded (object sender, System.Windows.RoutedEventArgs e) {
            if (ViewModel.SelectedTab == 2) {
                if (ViewModel.VideoItem.SelectedTab == 0) {
                    LoadBustVideo ();
                }
                else if (ViewModel.VideoItem.SelectedTab == 1) {
                    LoadFullBodyVideo ();
                }
                else if (ViewModel.VideoItem.SelectedTab == 2) {
                    LoadIntroVideo ();
                }
            }
        }

        /// <summary>
        /// Shared by the show and hide calls; turning animation off makes the dialog appear and
        /// disappear at once.
        /// </summary>
        private MahApps.Metro.Controls.Dialogs.MetroDialogSettings dialogSettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings {
            AnimateShow = false,
            AnimateHide = false
        };
        private ChooseScanningModeDialog scanningModeDialog;
        /// <summary>
        /// A new dialog is created on each request and kept in scanningModeDialog, so OnHideDialog
        /// hides this exact instance. The host is the window that contains this view, cast to
        /// MetroWindow.
        /// </summary>
        private async Task OnShowDialog (object dataContext) {
            scanningModeDialog = new ChooseScanningModeDialog ();
            scanningModeDialog.DataContext = dataContext;
            await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMetroDialogAsync (Window.GetWindow (this) as MahApps.Metro.Controls.MetroWindow, scanningModeDialog, dialogSettings);
        }

        private async Task OnHideDialog () {
            await MahApps.Metro.Controls.Dialogs.DialogManager.HideMetroDialogAsync (Window.GetWindow (this) as MahApps.Metro.Controls.MetroWindow, scanningModeDialog);
        }

        private void LoadBustVideo () {
            // Pausing first stops the current video before the player switches to another source.
            mediaPlayer.Pause ();
            mediaPlayer.Load (new Uri ("./Videos/bust.mp4", UriKind.Relative), "bust.srt");
            mediaPlayer.SetFirstFrameImage (new Uri ("pack://application:,,,/Images/video_picture_bust.png"), ViewModel.VideoTutorialLabel, ViewModel.BustVideoLabel);

            // Records index 0, which mediaPlayer_Loaded reads to reload the bust video the next
            // time the player loads.
            ViewModel.VideoItem.SelectedTab = 0;
        }

        private void LoadFullBodyVideo () {
            mediaPlayer.Pause ();
            mediaPlayer.Load (new Uri ("./Videos/full_body.mp4", UriKind.Relative), "full_body.srt");
            mediaPlayer.SetFirstFrameImage (new Uri ("pack://application:,,,/Images/video_picture_fullbody.png"), ViewModel.VideoTutorialLabel, ViewModel.FullBodyVideoLabel);

            ViewModel.VideoItem.SelectedTab = 1;
        }

        private void LoadIntroVideo () {
            mediaPlayer.Pause ();
            mediaPlayer.Load (new Uri ("./Videos/intro.mp4", UriKind.Relative), "intro.srt");
            // Unlike the other two videos, the intro passes null for both labels over its
            // first-frame image.
            mediaPlayer.SetFirstFrameImage (new Uri ("pack://application:,,,/Images/intro_screen_1.png"), null, null);

            ViewModel.VideoItem.SelectedTab = 2;
        }

        /// <summary>
        /// Rebuilds the FAQ paragraph on every load. Clearing first stops inlines from piling up
        /// when the block loads again. The text is split around the first occurrence of FaqLink.
        /// For example, with "See FAQ here" and link "FAQ", linkPos is 4, giving "See ", then a
        /// hyperlink "FAQ", then the rest from index 4+3=7, " here". If the link text is absent,
        /// the whole text becomes one run.
        /// </summary>
        private void faqTextBlock_Loaded(object sender, RoutedEventArgs e) {
            faqTextBlock.Inlines.Clear();

            if (ViewModel == null)
                return;

            string text = ViewModel.GuiGuideItem.Tab3Label4;
            int linkPos = text.IndexOf(ViewModel.GuiGuideItem.FaqLink);
            if (linkPos >= 0) {
                faqTextBlock.Inlines.Add(new Run(text.Substring(0, linkPos)));

                Hyperlink hyperlink = new Hyperlink(new Run(ViewModel.GuiGuideItem.FaqLink));
                hyperlink.NavigateUri = new Uri(ViewModel.GuiGuideItem.FaqLinkUrl);
                // Hands the clicked URI to Process.Start, which opens it with the system's default
                // handler.
                hyperlink.RequestNavigate += (o, arg) => { Process.Start(arg.Uri.ToString()); };
                faqTextBlock.Inlines.Add(hyperlink);

                faqTextBlock.Inlines.Add(new Run(text.Substring(linkPos + ViewModel.GuiGuideItem.FaqLink.Length)));
            }
            else {
                faqTextBlock.Inlines.Add(new Run(text));
            }
        }
    }
}
