/*
 * Drives the help screen: it builds three display items for the scanning guide, the interface
 * guide and the video tutorials, keeps the selected tab, and offers commands to go back, open the
 * online profile page and start a new scan. Starting a scan is a two-step exchange with the view.
 * ScanCommand raises ShowScanModeDialog with a dialog item that carries four mode commands. Each
 * of those commands first awaits HideScanModeDialog and then, except Cancel, navigates to
 * ScanningViewModel with the chosen mode. If the view subscribes to neither event, the scan
 * command shows nothing and no mode can be picked.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

#pragma warning disable 1998

namespace pelvatra.Core.ViewModels
{
    using Services.Analytics;
    using Services.Network;
    using Services.Web;
    using Services.Database.Data;

    using UserInteractionPlugin;

    using MvvmCross.Core.ViewModels;
    using MvvmCross.Platform;

    using Resources;

    public class HelpViewModel : MvxViewModel
    {
        /// <summary>
        /// All five services arrive by constructor injection and are kept for the commands below.
        /// Only the scan guide item gets a reference back to this view model.
        /// </summary>
        public HelpViewModel(IAnalyticsService analyticsService,
                             IUserInteraction userInteraction,
                             IWebService webService,
                             INetworkService networkService,
                             ScanningApi.IScanningService scanningService)
        {
            this.analyticsService = analyticsService;
            this.userInteraction = userInteraction;
            this.webService = webService;
            this.networkService = networkService;
            this.scanningService = scanningService;

            this.HowToScanItem = new DisplayItems.HowToScanDisplayItem(this);
            this.GuiGuideItem = new DisplayItems.GuiGuideDisplayItem();
            this.VideoItem = new DisplayItems.VideoTutorialDisplayItem();
        }

        public enum HelpType { Bust, Fullbody }

        /// <summary>
        /// Init always switches to tab 2. The default of -1, or any negative index, leaves the
        /// video item's own tab as it was, so the screen can open on the video list without
        /// choosing a video.
        /// </summary>
        public void Init(int openedVideoIndex = -1)
        {
            this.SelectedTab = 2;
            if (openedVideoIndex >= 0)
            {
                VideoItem.SelectedTab = openedVideoIndex;
            }
        }

        /// <summary>
        /// Records the screen view before the base start, once each time the view model starts.
        /// </summary>
        public override void Start()
        {
            analyticsService.TrackScreenView("Help view");
            base.Start();
        }

        public DisplayItems.HowToScanDisplayItem HowToScanItem { get; set; }
        
        public DisplayItems.GuiGuideDisplayItem GuiGuideItem { get; set; }

        public DisplayItems.VideoTutorialDisplayItem VideoItem { get; set; }

        public ICommand BackCommand
        {
            get
            {
                // The getter builds a new command object on every read.
                return new MvxCommand(() => ShowViewModel<GalleryViewModel>());
            }
        }

        /// <summary>
        /// Unlike Init, this sets the video tab without checking the index, so callers must pass a
        /// valid one. It sets the video first and then moves the screen to tab 2.
        /// </summary>
        public void OpenVideoTutorial(int videoIndex)
        {
            this.VideoItem.SelectedTab = videoIndex;
            this.SelectedTab = 2;
        }

        public ICommand ScanCommand
        {
            get 
            {
                return new MvxCommand(async () => 
                {
                    // While the scanning service reports a model still in progress, the user only
                    // gets an alert and no scan mode dialog is shown.
                    if (scanningService.IsRunning)
                    {
                        await userInteraction.AlertAsync(Localization.DialogPleaseWaitUntilFinishedCalculating, Localization.DialogAnotherModelBeingProcessedNow, Localization.OK);
                        return;
                    }

                    // With no subscriber, the command ends silently. The dialog is passed as a
                    // plain object, so the view must know its concrete type.
                    if (ShowScanModeDialog != null)
                    {
                        var scanModeDisplayItem = new DisplayItems.ScanModeDialogDisplayItem(
                            this.SelectBustScanningModeCommand, 
                            this.SelectFullBodyScanningModeCommand, 
                            this.SelectObjectScanningModeCommand, 
                            this.CancelScanningModeCommand
                        );
                        await ShowScanModeDialog(scanModeDisplayItem);
                    }
                });
            }
        }

        public ICommand GoToCloudCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    try
                    {
                        // The profile URL is fetched on each tap. The click is tracked only after
                        // the page opens, because a throw from either call skips the tracking
                        // line.
                        string url = await networkService.GetProfileInfoUrlAsync();
                        webService.OpenWebPage(url);
                        analyticsService.TrackEvent(AnalyticsCategory.LinkClick, "GoToCloud", null);
                    }
                    catch(Exception e)
                    {
                        // Any failure is logged and swallowed, so the command never surfaces an
                        // error to the user.
                        Mvx.Error("Exception during openning accounts web page: {0}", e);
                    }
                });
            }
        }

        public string CloudButtonLabel
        {
            get { return Localization.OnlineProfile; }
        }

        public string NewScanButtonLabel
        {
            get { return Localization.GalleryNewScanButton; }
        }

        public string VideoTutorialLabel
        {
            get { return Localization.VideoTutorial; }
        }

        public string BustVideoLabel
        {
            get { return Localization.HelpHowToScanBust; }
        }

        public string FullBodyVideoLabel
        {
            get { return Localization.HelpHowToScanFullBody; }
        }

        /// <summary>
        /// Change notification fires only when the value really differs, so setting tab 2 again
        /// raises nothing.
        /// </summary>
        public int SelectedTab
        {
            get { return selectedTab; }
            set
            {
                if(selectedTab != value)
                {
                    selectedTab = value;
                    RaisePropertyChanged(() => SelectedTab);
                }
            }
        }
        #region Private members

        /// <summary>
        /// These events return a Task, so the view model can await the dialog's appearance and
        /// dismissal before it goes on.
        /// </summary>
        public event Func<object, Task> ShowScanModeDialog;

        public event Func<Task> HideScanModeDialog;

        private ICommand SelectBustScanningModeCommand
        {
            get { return new MvxCommand(async () => 
            {
                    if (HideScanModeDialog != null)
                    {
                        await HideScanModeDialog();
                    }
                    // The dialog is hidden before navigation, so it does not stay open over the
                    // scanning screen. The anonymous object's property name is the parameter name
                    // the scanning view model receives.
                    ShowViewModel<ScanningViewModel>(new { scanningMode = DllImport.ScanningMode.BUST });
                });
            }
        }

        private ICommand SelectFullBodyScanningModeCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    if (HideScanModeDialog != null)
                    {
                        await HideScanModeDialog();
                    }
                    ShowViewModel<ScanningViewModel>(new { scanningMode = DllImport.ScanningMode.FULL_BODY });
                });
            }
        }

        private ICommand SelectObjectScanningModeCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    if (HideScanModeDialog != null)
                    {
                        await HideScanModeDialog();
                    }
                    ShowViewModel<ScanningViewModel>(new { scanningMode = DllImport.ScanningMode.OBJECT });
                });
            }
        }

        /// <summary>
        /// Cancel only closes the dialog and leaves the help screen as it is.
        /// </summary>
        private ICommand CancelScanningModeCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    if (HideScanModeDialog != null)
                    {
                        await HideScanModeDialog();
                    }
                });
            }
        }

        private readonly IAnalyticsService analyticsService;

        private IUserInteraction userInteraction;

        private IWebService webService;

        private INetworkService networkService;

        private ScanningApi.IScanningService scanningService;

        private int selectedTab = 0;
        #endregion
    }
}
