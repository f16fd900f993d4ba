/*
 * Drives the scanning screen. It shows start-up tips, starts the scanning service on a background
 * task, turns the service's events into bound properties, warnings and tips, and returns to the
 * gallery when scanning ends. Init picks the tips and then either initializes the service at once
 * or waits for HideInitTipsCommand. OnNewFrame then moves the state from Initializing to Starting,
 * ScanningCommand moves it to Scanning, and StopScanning or CloseApplication takes it through
 * Stopping to Stopped. CapturingState is the shared state that the handlers and background loops
 * check, and each change to it refreshes the tip text. The countdown timer and the free-memory
 * monitor run as background loops; they end on cancellation or when the state reaches Stopping or
 * Stopped.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using pelvatra.UserInteractionPlugin;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Media;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Notifications;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.Graphics;
using pelvatra.Core.DllImport;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Exceptions;
using pelvatra.Core.Resources;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;
using pelvatra.Core.ViewModels.DisplayItems;

namespace pelvatra.Core.ViewModels
{
	/// <summary>
	/// Event subscriptions to the scanning and notification services are added in Init and
	/// InitializeScanningServiceAsync. They are removed only by StopScanning, so an instance
	/// detaches from those services only when it is stopped through that method.
	/// </summary>
	public class ScanningViewModel : MvxViewModel
	{
        #region Private fields

        private IBundleService bundleService;
        private IAnalyticsService analyticsService;
        private INotificationService notificationService;
        private IAppParamsService appParamsService;
        private IFileHelperService fileHelperService;
        private IUserInteraction userInteraction;
        private IImageLoaderService imageLoaderService;
        private ISystemUtilsService systemUtilsService;

        /// <summary>
        /// Id of the bundle created for this scan. A value of 0 means no bundle is kept, and
        /// StopScanning passes that on to the gallery as displayMyModelTab = false.
        /// </summary>
        private int currentBundleId = 0;
        private bool isCaptureDataSetMode = false;
        private DrawFrameHandler frameHandler;
        private uint countKeyFrames = 0;
        /// <summary>
        /// Progress in whole percent, as last computed by OnPercentsChanged. It must be above 20
        /// before surface tips and warnings appear, and it selects the scanning tip text.
        /// </summary>
        private int percentsComplete = 0;
        /// <summary>
        /// Set once the user agrees to start without a detected face, so StartScanning asks only
        /// once per view model.
        /// </summary>
        private bool canStartWithoutFoundFace = false;

        private ApplicationParameters appParams;
        /// <summary>
        /// Cancels the countdown loop started by StartScanningTimer; stays null until a scan
        /// begins.
        /// </summary>
        private CancellationTokenSource countdownTaskToken = null;
        private ObservableCollection<ScanningTip> displayedTips = new ObservableCollection<ScanningTip>();

        private bool canHideInitTips = false;
        /// <summary>
        /// Static, so the single rotating tip advances across view model instances. A value of -1
        /// means no tip has been picked yet in this process.
        /// </summary>
        private static int displayedInitTipNumber = -1;
        private bool showAllInitTips = false;
        private bool useSuperresMesh = false;
        private ScanningMode scanningMode;

        /// <summary>
        /// Number of key frames needed before the start/finish button is enabled again after a scan
        /// begins.
        /// </summary>
        private const int MIN_KEYFRAMES = 4;
        private ImagePtr faceImagePtr, fakeFaceImagePtr;

        /// <summary>
        /// Starts at Initializing; OnNewFrame or OnGrabbingFailed move it to Starting.
        /// </summary>
        private CapturingState capturingState = CapturingState.Initializing;
        private IScanningService scanningService;
        private IScanRenderer scanRenderer;

        #region Warnings

        private string warningTitle = string.Empty;
        private string warningText = string.Empty;
        private bool isWarningVisible = false;
        private bool isCapturing = false;
        private bool isSensorDisconnected = false;
        private string percentsLabel = "0%";
        private double grabbingFps = 0, displayRefreshFps = 0;
        private int lastKeyframeTimeMs = 0;
        private int numKf = 0;
        private bool isRemainingTimeShown = false;
        private string remainingTime = string.Empty;
        private bool isLastSeconds = false;
        private string tipMessage = string.Empty;

        /// <summary>
        /// Handles returned by the notification service, kept so the same warning can be hidden
        /// later.
        /// </summary>
        private Warning scanningNotStartedWarning = null;
        private Warning sensorDisconnectedWarning = null;
        private Warning trackingLostWarning = null;
        private Warning tooFastWarning = null;

        /// <summary>
        /// Each surface tip is shown at most once per view model.
        /// </summary>
        private bool isShownTipForRedSurface = false;
        private bool isShownTipForBlueSurface = false;

        /// <summary>
        /// Non-null while the matching warning is shown, which also keeps it from being shown
        /// twice.
        /// </summary>
        private Warning tooNearWarning = null;
        private Warning tooFarWarning = null;

        #endregion

        #region Tips

        private bool needToShowTips = true;
        private bool isStartButtonEnabled = true;
        private string startButtonLabel = Localization.ScanStart;
        private int showedTipNumber = 0;
        private bool skipInitTipButtonVisible = false;
        private bool isInitializationStarted = false;

        /// <summary>
        /// Built in the constructor with four entries. ShowedTipNumber treats the last index as the
        /// point where skipping becomes possible.
        /// </summary>
        private ScanningTip[] availableTips;
        /// <summary>
        /// Handle of the most recent tip shown by UpdateTipsMessage, used to hide it when no tip
        /// applies.
        /// </summary>
        private Tip currentTip = null;

        #endregion

        /// <summary>
        /// Once true it stays true, so the low-memory alert fires at most once per view model.
        /// </summary>
        private bool noRamWarningIsShown = false;

        #endregion

        #region Ctors

        public ScanningViewModel(
            IScanningService scanningService,
            IBundleService bundleService,
            IAnalyticsService analyticsService,
            INotificationService notificationService,
            IAppParamsService appParamsService,
            IFileHelperService fileHelperService,
            IUserInteraction userInteraction,
            IImageLoaderService imageLoaderService,
            ISystemUtilsService systemUtilsService)
        {
            this.scanningService = scanningService;
            this.bundleService = bundleService;
            this.analyticsService = analyticsService;
            this.notificationService = notificationService;
            this.appParamsService = appParamsService;
            this.fileHelperService = fileHelperService;
            this.userInteraction = userInteraction;
            this.imageLoaderService = imageLoaderService;
            this.systemUtilsService = systemUtilsService;

            availableTips = new ScanningTip[]
            {
                new ScanningTip() { TipType = TipsType.TipLight, Label = Localization.TipLight },
                new ScanningTip() { TipType = TipsType.TipDistance, Label = Localization.TipDistance },
                new ScanningTip() { TipType = TipsType.TipGlasses, Label = Localization.TipGlasses },
                new ScanningTip() { TipType = TipsType.TipStandStill, Label = Localization.TipStandStill },
            };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Stores the options, subscribes to notification events and chooses the start-up tips. On
        /// a first run (first scan neither done nor launched), all four tips are listed and the
        /// service is initialized only when HideInitTipsCommand runs. Otherwise one tip is shown,
        /// hiding becomes allowed after 3.5 s, and initialization starts right away. Because the
        /// method is async void, callers cannot await it.
        /// </summary>
        public async void Init(ScanningMode scanningMode, bool captureDataset, bool useSuperMesh)
        {
            this.scanningMode = scanningMode;
            this.isCaptureDataSetMode = captureDataset;
            this.useSuperresMesh = useSuperMesh;

            // Dataset capture always turns off the super-resolution mesh, whatever useSuperMesh
            // was.
            if (captureDataset)
                useSuperresMesh = false;

            appParams = appParamsService.GetParameters();
            NeedToShowTips = appParams.ShowTipsDuringScanning;
            NeedToShowQuitDialog = appParams.ShowQuitDialogDuringScanning;
            notificationService.WarningShown += ShowWarning;
            notificationService.WarningHidden += HideWarning;
            notificationService.TipShown += ShowTip;
            notificationService.TipHidden += HideTip;

            showAllInitTips = !appParams.IsFirstScanDone && !appParams.IsFirstScanLaunched;
            if (showAllInitTips)
            {
                foreach (var tip in availableTips)
                    displayedTips.Add(tip);
            }
            else
            {
                // Picks a random start index the first time, then steps through the tips in order
                // and wraps to 0. With four tips and a first pick of 2, later screens show 3, then
                // 0, then 1.
                if (displayedInitTipNumber == -1)
                {
                    displayedInitTipNumber = new Random(DateTime.Now.Millisecond).Next(availableTips.Length);
                }
                else
                {
                    displayedInitTipNumber++;
                    if (displayedInitTipNumber == availableTips.Length)
                        displayedInitTipNumber = 0;
                }

                displayedTips.Add(availableTips[displayedInitTipNumber]);
                // After 3500 ms canHideInitTips becomes true, and the next frame moves the state
                // to Starting.
                HideInitTipsAfter(3500);

                await InitializeScanningServiceAsync();
            }
        }

        public override void Start()
        {
            // Records the screen view before the base start logic runs.
            analyticsService.TrackScreenView("Scanning");

            base.Start();
        }

        /// <summary>
        /// Stops the service with saveBundle left at true, but unlike StopScanning it neither
        /// unsubscribes events nor navigates. It is skipped when nothing is running (Stopped or
        /// NotInitialized).
        /// </summary>
        public async void CloseApplication()
        {
            if (CapturingState != CapturingState.Stopped && CapturingState != CapturingState.NotInitialized)
            {
                CapturingState = CapturingState.Stopping;
                IsCapturing = false;
                await DeinitializeScanningServiceAsync();
            }
        }

        #endregion

        #region Public properties

        public CapturingState CapturingState
        {
            get
            {
                return capturingState;
            }
            set
            {
                // Every assignment raises the change notification and recomputes the tip, so
                // setting the same value again still refreshes the tip.
                capturingState = value;
           
                RaisePropertyChanged(() => CapturingState);

                UpdateTipsMessage();
            }
        }

        public ScanningMode ScanningMode
        {
            get
            {
                return scanningMode;
            }
        }

        #region Warnings

        public string WarningTitle
        {
            get
            {
                return warningTitle;
            }
            set
            {
                warningTitle = value;
                RaisePropertyChanged(() => WarningTitle);
            }
        }

        public string WarningText
        {
            get
            {
                return warningText;
            }
            set
            {
                warningText = value;
                RaisePropertyChanged(() => WarningText);
            }
        }

        public bool IsWarningVisible
        {
            get
            {
                return isWarningVisible;
            }
            set
            {
                isWarningVisible = value;
                RaisePropertyChanged(() => IsWarningVisible);
            }
        }

        public bool IsCapturing
        {
            get
            {
                return isCapturing;
            }
            set
            {
                isCapturing = value;
                RaisePropertyChanged(() => IsCapturing);
            }
        }

        public bool IsSensorDisconnected
        {
            get
            {
                return isSensorDisconnected;
            }
            set
            {
                isSensorDisconnected = value;

                RaisePropertyChanged(() => IsSensorDisconnected);
            }
        }

        public string PercentsLabel
        {
            get
            {
                return percentsLabel;
            }
            set
            {
                percentsLabel = value;

                RaisePropertyChanged(() => PercentsLabel);
            }
        }

        public double GrabbingFps
        {
            get
            {
                return grabbingFps;
            }
            set
            {
                grabbingFps = value;

                RaisePropertyChanged(() => GrabbingFps);
            }
        }

        public double DisplayRefreshFps
        {
            get
            {
                return displayRefreshFps;
            }
            set
            {
                displayRefreshFps = value;

                RaisePropertyChanged(() => DisplayRefreshFps);
            }
        }

        public int LastKeyframeTimeMs
        {
            get
            {
                return lastKeyframeTimeMs;
            }
            set
            {
                lastKeyframeTimeMs = value;

                RaisePropertyChanged(() => LastKeyframeTimeMs);
            }
        }

        public int NumSnapshots
        {
            get
            {
                return numKf;
            }
            set
            {
                numKf = value;

                RaisePropertyChanged(() => NumSnapshots);
            }
        }

        public bool IsRemainingTimeShown
        {
            get
            {
                return isRemainingTimeShown;
            }
            set
            {
                isRemainingTimeShown = value;

                RaisePropertyChanged(() => IsRemainingTimeShown);
            }
        }

        public string RemainingTimeLabel
        {
            get
            {
                return Localization.TimeLeft;
            }
        }

        public string RemainingTime
        {
            get
            {
                return remainingTime;
            }
            set
            {
                remainingTime = value;

                RaisePropertyChanged(() => RemainingTime);
            }
        }

        public bool IsLastSeconds
        {
            get
            {
                return isLastSeconds;
            }
            set
            {
                isLastSeconds = value;

                RaisePropertyChanged(() => IsLastSeconds);
            }
        }

        public string TipMessage
        {
            get
            {
                return tipMessage;
            }
            set
            {
                tipMessage = value;

                RaisePropertyChanged(() => TipMessage);
            }
        }

        #endregion

        #region Tips

        public bool NeedToShowTips
        {
            get
            {
                return needToShowTips;
            }
            set
            {
                needToShowTips = value;
                // Persists the choice through SaveParameters on every set, passing it as the
                // second argument with all others null. Init's assignment therefore saves it too.
                appParamsService.SaveParameters(null, needToShowTips, null, null, null, null, null, null, null, null, null, null);

                RaisePropertyChanged(() => NeedToShowTips);
            }
        }

        public bool NeedToShowQuitDialog { get; set; }

        public bool IsStartButtonEnabled
        {
            get
            {
                return isStartButtonEnabled;
            }
            set
            {
                isStartButtonEnabled = value;

                RaisePropertyChanged(() => IsStartButtonEnabled);
            }
        }

        public string StartButtonLabel
        {
            get
            {
                return startButtonLabel;
            }
            set
            {
                startButtonLabel = value;

                RaisePropertyChanged(() => StartButtonLabel);
            }
        }

        /// <summary>
        /// Index into DisplayedTips of the tip being viewed. Reaching the last index of
        /// availableTips (3 with four tips) reveals the skip button, which stays visible until
        /// HideInitTipsCommand hides it. The computed Next/Prev visibility properties are re-raised
        /// because they derive from this value.
        /// </summary>
        public int ShowedTipNumber
        {
            get
            {
                return showedTipNumber;
            }
            set
            {
                showedTipNumber = value;

                if (showedTipNumber == (availableTips.Length - 1))
                    SkipInitTipButtonVisible = true;

                RaisePropertyChanged(() => ShowedTipNumber);
                RaisePropertyChanged(() => NextInitTipButtonVisible);
                RaisePropertyChanged(() => PrevInitTipButtonVisible);
            }
        }

        public bool SkipInitTipButtonVisible
        {
            get
            {
                return skipInitTipButtonVisible;
            }
            set
            {
                skipInitTipButtonVisible = value;

                RaisePropertyChanged(() => SkipInitTipButtonVisible);
            }
        }

        /// <summary>
        /// True while a later tip exists; with four displayed tips, that is for indexes 0 to 2.
        /// </summary>
        public bool NextInitTipButtonVisible
        {
            get
            {
                return ShowedTipNumber < (DisplayedTips.Count - 1);
            }
        }

        public bool PrevInitTipButtonVisible
        {
            get
            {
                return ShowedTipNumber > 0;
            }
        }

        /// <summary>
        /// Set by InitializeScanningServiceAsync before its background work begins.
        /// </summary>
        public bool IsInitializationStarted
        {
            get
            {
                return isInitializationStarted;
            }
            set
            {
                isInitializationStarted = value;

                RaisePropertyChanged(() => IsInitializationStarted);
            }
        }

        public ObservableCollection<ScanningTip> DisplayedTips
        {
            get
            {
                return displayedTips;
            }
        }

        public string CloseInitTipsButtonLabel
        {
            get
            {
                return Localization.ScanGotIt;
            }
        }

        #endregion

		#endregion

        #region Public commands

        /// <summary>
        /// A new command object is created on each get. While scanning, it finishes the scan and
        /// keeps the bundle. Otherwise it tries to start, but only when the sensor reports as
        /// connected. The countdown timer also executes it when time runs out.
        /// </summary>
        public ICommand ScanningCommand
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        if (capturingState == CapturingState.Scanning)
                        {
                            Mvx.Trace("Scanning finished!");
                            StopScanning(true);
                        }
                        else if(scanningService.IsSensorConnected)
                        {
                            StartScanning();
                        }
                    });
            }
        }

        public ICommand BackCommand
        {
            get
            {
                // Ignored while stopping. The quit dialog is shown only when the setting allows
                // it, a scan is running and a view has subscribed to ShowQuitDialog. In every
                // other case the scan is dropped without saving.
                return new MvxCommand(async () =>
                    {
                        if (capturingState == CapturingState.Stopping)
                            return;

                        if (NeedToShowQuitDialog && capturingState == CapturingState.Scanning && ShowQuitDialog != null)
                            await ShowQuitDialog(new StopScanningDialogDisplayItem(this, appParamsService));
                        else
                            StopScanning(false);
                    });
            }
        }

        public ICommand TipsButtonCommand
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        // Toggling goes through the NeedToShowTips setter, so the new value is
                        // saved as well.
                        NeedToShowTips = !NeedToShowTips;
                    });
            }
        }

        /// <summary>
        /// Ends the start-up tips. It lets OnNewFrame leave Initializing, saves true as the fifth
        /// argument of SaveParameters, hides the skip button and starts the scanning service.
        /// </summary>
        public ICommand HideInitTipsCommand
        {
            get
            {
                return new MvxCommand(async () =>
                    {
                        canHideInitTips = true;

                        appParamsService.SaveParameters(null, null, null, null, true, null, null, null, null, null, null, null);

                        SkipInitTipButtonVisible = false;

                        await InitializeScanningServiceAsync();
                    });
            }
        }

        public ICommand ShowNextInitTipCommand
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        // Bounds are checked against DisplayedTips so the index never leaves the
                        // range 0 to Count-1.
                        if (ShowedTipNumber < (DisplayedTips.Count - 1))
                            ShowedTipNumber = ShowedTipNumber + 1;
                    });
            }
        }

        public ICommand ShowPrevInitTipCommand
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        if (ShowedTipNumber > 0)
                            ShowedTipNumber = ShowedTipNumber - 1;
                    });
            }
        }

        /// <summary>
        /// Receives the user's choice from the quit dialog. The dialog is hidden first, then the
        /// scan is dropped without saving unless the user chose to continue.
        /// </summary>
        public async void CloseQuitDialog(bool continueScanning)
        {
            if (HideQuitDialog != null)
                await HideQuitDialog();

            if(!continueScanning)
                StopScanning(false);
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised and awaited by BackCommand and CloseQuitDialog. Each is optional and is skipped
        /// when nothing has subscribed.
        /// </summary>
        public event Func<object, Task> ShowQuitDialog;
        public event Func<Task> HideQuitDialog;

        #endregion

        #region Private methods

        /// <summary>
        /// Shutdown steps shared by StopScanning and CloseApplication. It cancels the countdown,
        /// hides notifications and stops capturing. When saving, it polls every 50 ms until the
        /// service leaves STAGE_SCANNING, so the face images and the first-scan flag are handled
        /// only after that. Setting Stopped last also clears the tip and ends the memory monitor
        /// loop.
        /// </summary>
        private async Task DeinitializeScanningServiceAsync(bool saveBundle = true)
        {
            if (countdownTaskToken != null)
                countdownTaskToken.Cancel();

            IsRemainingTimeShown = false;
            notificationService.HideAll();
            scanningService.StopCapturing(saveBundle);

            while (saveBundle && scanningService.Stage == ScanningStage.STAGE_SCANNING)
            {
                await Task.Delay(50);
            }

            ReleaseFaceDetectorImages();

            // Mark the first scan as done.
            if (saveBundle && !appParams.IsFirstScanDone)
                appParamsService.SaveParameters(null, null, null, true, null, null, null, null, null, null, null, null);

            // A dropped scan clears the bundle id, so the gallery does not open on the model tab.
            if (!saveBundle)
                currentBundleId = 0;

            CapturingState = CapturingState.Stopped;
        }

        /// <summary>
        /// Guarded so that a second call while stopping or stopped does nothing. The timer, back
        /// button, quit dialog, memory monitor and failed hardware check can all reach this method.
        /// Events are detached only after the service has stopped. Navigation to the gallery then
        /// runs on a worker thread, with the model tab selected when a bundle id remains.
        /// </summary>
        private async void StopScanning(bool saveBundle)
        {
            if (CapturingState != CapturingState.Stopping && CapturingState != CapturingState.Stopped)
            {
                CapturingState = CapturingState.Stopping;
                IsCapturing = false;
                await DeinitializeScanningServiceAsync(saveBundle);

                scanningService.GrabbingFailed -= OnGrabbingFailed;
                scanningService.TrackingLost -= OnTrackingLost;
                scanningService.MovingTooFast -= OnMovingTooFast;
                scanningService.ScannedSurfaceChanged -= OnScannedSurfaceChanged;
                scanningService.PercentsChanged -= OnPercentsChanged;
                scanningService.FaceStatusChanged -= UpdateFaceDetectorTips;
                scanningService.KeyFramesCountChanged -= OnKeyFramesCountChanged;
                scanningService.PerformanceMetersChanged -= OnPerformanceMetersChanged;

                notificationService.WarningShown -= ShowWarning;
                notificationService.WarningHidden -= HideWarning;
                notificationService.TipShown -= ShowTip;
                notificationService.TipHidden -= HideTip;

                Mvx.Trace("Returning back to gallery...");
                await Task.Run(() => ShowViewModel<GalleryViewModel>(new { displayMyModelTab = currentBundleId != 0 }));
            }
        }

        /// <summary>
        /// Handlers for the notification service that copy the current warning and tip into bound
        /// properties.
        /// </summary>
        private void ShowWarning(string caption, string message)
        {
            WarningTitle = caption;
            WarningText = message;
            IsWarningVisible = true;
        }

        private void HideWarning()
        {
            IsWarningVisible = false;
        }

        private void ShowTip(string message)
        {
            TipMessage = message;
        }

        private void HideTip()
        {
            TipMessage = string.Empty;
        }

        /// <summary>
        /// Runs a once-per-second countdown of 3 minutes in BUST mode and 4 minutes otherwise. The
        /// time display appears at 45 s left and IsLastSeconds is set at 15 s. At zero the scan is
        /// finished through ScanningCommand. Cancellation is checked only at the top of each tick,
        /// so the loop can take up to a second to end after a stop.
        /// </summary>
        private void StartScanningTimer()
        {
            countdownTaskToken = new CancellationTokenSource();

            Task.Run(async () =>
                {
                    DateTime finishTime = DateTime.Now + new TimeSpan(0, scanningMode == ScanningMode.BUST ? 3 : 4, 0);
                    while (true)
                    {
                        if (countdownTaskToken.IsCancellationRequested)
                        {
                            IsRemainingTimeShown = false;
                            break;
                        }

                        TimeSpan delta = finishTime - DateTime.Now;

                        // With 2 minutes 5 seconds left, this yields 2:05.
                        RemainingTime = delta.ToString("m\\:ss");

                        if (delta.TotalSeconds <= 0)
                        {
                            ScanningCommand.Execute(null);
                            IsRemainingTimeShown = false;
                            break;
                        }

                        if (delta.TotalSeconds <= 15 && !IsLastSeconds)
                        {
                            IsLastSeconds = true;
                        }

                        if(delta.TotalSeconds <= 45 && !IsRemainingTimeShown)
                        {
                            IsRemainingTimeShown = true;
                        }

                        await Task.Delay(1000);
                    }
                }, countdownTaskToken.Token);
        }

        /// <summary>
        /// Checks the face detector before beginning. A fake face asks for confirmation once, and
        /// agreeing only relabels the button, so the scan starts on the next press. A face too far
        /// away shows a warning instead. Otherwise BeginScanning decides: on success the state
        /// becomes Scanning, the countdown starts and the button is disabled until MIN_KEYFRAMES
        /// key frames arrive; on failure a warning is shown.
        /// </summary>
        private async void StartScanning()
        {
            bool doStart = false;

            if (scanningService.FaceStatus == FaceState.FACE_STATE_FAKE && !canStartWithoutFoundFace)
            {
                doStart = await userInteraction.ConfirmAsync(Localization.FaceNotFoundMessage,
                    Localization.FaceNotFoundTitle, Localization.ContinueWithoutFace, Localization.GoBack);

                if (doStart)
                {
                    canStartWithoutFoundFace = true;
                    StartButtonLabel = Localization.ScanStartAnyway;
                }
            }
            else if (scanningService.FaceStatus == FaceState.FACE_STATE_FAR)
            {
                scanningNotStartedWarning = notificationService.ShowWarning(Localization.UnableStartScanningTitle,
                    Localization.UnableToStartScanningTooFarMessage, 5000, 10);
            }
            else if (scanningService.BeginScanning())
            {
                CapturingState = CapturingState.Scanning;
                StartButtonLabel = Localization.ScanFinish;
                analyticsService.TrackEvent(AnalyticsCategory.Scanning, string.Format("Start scanning. Mode: {0}, Face status: {1}",
                    scanningMode, scanningService.FaceStatus));
                StartScanningTimer();
                IsStartButtonEnabled = false;
                // Resets the count for the new scan; OnKeyFramesCountChanged then overwrites it
                // from service events.
                countKeyFrames = 0;

                // Hides any warning left from an earlier failed attempt.
                if (scanningNotStartedWarning != null)
                    notificationService.HideWarning(scanningNotStartedWarning);

                Mvx.Trace("Scanning started!");
            }
            else
            {
                scanningNotStartedWarning = notificationService.ShowWarning(Localization.UnableStartScanningTitle,
                    Localization.UnableStartScanningMessage, 5000, 10);
            }
        }

        /// <summary>
        /// Draw callback handed to the service through DrawingParams. Frames after stopping are
        /// ignored. The first frame after the start-up tips may be hidden moves Initializing to
        /// Starting. The renderer is resolved from the container on first use and cached; if it
        /// cannot be resolved, the frame is skipped and resolution is tried again on the next
        /// frame.
        /// </summary>
        private void OnNewFrame()
        {
            if (capturingState == CapturingState.Stopping || capturingState == CapturingState.Stopped)
                return;

            if (capturingState == CapturingState.Initializing && canHideInitTips)
            {
                ChangeStateToStarting();
            }

            if (scanRenderer == null)
                if (!Mvx.TryResolve<IScanRenderer>(out scanRenderer))
                {
                    Mvx.Warning("Cannot resolve IScanRenderer!");
                    return;
                }

            scanRenderer.DrawImage();
        }

        /// <summary>
        /// Receives true when grabbing fails and false when it recovers, and the sensor warning
        /// stays up until the recovery call hides it. Either value received during Initializing
        /// moves the state to Starting, even if the start-up tips are still shown.
        /// </summary>
        private void OnGrabbingFailed(bool isFailed)
        {
            IsSensorDisconnected = isFailed;

            if (isFailed)
            {
                sensorDisconnectedWarning = notificationService.ShowWarning(Localization.SensorIsNotResponding,
                        Localization.AppIsTryingToRecover, int.MaxValue, 1000);
                analyticsService.TrackEvent(AnalyticsCategory.Scanning, "Grabbing failed");

                string error = scanningService.GetLastError();
                // A null or empty error text is logged as an empty description.
                Mvx.Error(string.Format("Grabbing failed. Description: {0}", string.IsNullOrEmpty(error) ? "" : error));
            }
            else
            {
                if (sensorDisconnectedWarning != null)
                    notificationService.HideWarning(sensorDisconnectedWarning);
            }

            if (capturingState == CapturingState.Initializing)
                ChangeStateToStarting();
        }

        /// <summary>
        /// Setting Starting also shows the face-detector tip. Face detector images are loaded for
        /// every mode except FULL_BODY.
        /// </summary>
        private void ChangeStateToStarting()
        {
            CapturingState = CapturingState.Starting;
            IsCapturing = true;

            if (scanningMode != ScanningMode.FULL_BODY)
                LoadFaceDetectorImages();
        }

        private void OnTrackingLost(bool isLost)
        {
            // Shows a warning while tracking is lost and hides it when the service reports
            // recovery.
            if (isLost)
            {
                trackingLostWarning = notificationService.ShowWarning(Localization.ScanningInterrupted,
                    Localization.RetraceYourSteps, int.MaxValue, 100);
            }
            else if (trackingLostWarning != null)
            {
                notificationService.HideWarning(trackingLostWarning);
            }
        }

        private void OnMovingTooFast(bool tooFast)
        {
            // Only the true case is handled; the warning is not hidden here when movement slows.
            if(tooFast)
                tooFastWarning = notificationService.ShowWarning("", Localization.MoveSlower, 3000, 50);
        }

        /// <summary>
        /// Shows surface tips and warnings only after progress passes 20%. A value between 20 and
        /// 60 (exclusive) shows the red or blue tip once per view model. A value of 60 or more
        /// shows a lasting too-near or too-far warning; dropping below 60 hides it and clears the
        /// handle so it can appear again. Example at 30%: near 65 shows the too-near warning, and a
        /// later near 45 hides it and shows the red-area tip if it was not shown before.
        /// </summary>
        private void OnScannedSurfaceChanged(float nearSurface, float farSurface)
        {
            if (nearSurface > 20 && nearSurface < 60 && !isShownTipForRedSurface && percentsComplete > 20)
            {
                notificationService.ShowTip(Localization.TipRedAreas, 7000, 50);

                isShownTipForRedSurface = true;
            }

            if (farSurface > 20 && farSurface < 60 && !isShownTipForBlueSurface && percentsComplete > 20)
            {
                notificationService.ShowTip(Localization.TipBlueAreas, 7000, 50);
                isShownTipForBlueSurface = true;
            }

            if (nearSurface >= 60 && tooNearWarning == null && percentsComplete > 20)
            {
                tooNearWarning = notificationService.ShowWarning(Localization.TipTooClose, Localization.TipTakeStepBack, Int32.MaxValue, 10);
            }
            else if (nearSurface < 60 && tooNearWarning != null)
            {
                notificationService.HideWarning(tooNearWarning);
                tooNearWarning = null;
            }

            if (farSurface >= 60 && tooFarWarning == null && percentsComplete > 20)
            {
                tooFarWarning = notificationService.ShowWarning(Localization.TipTooFar, Localization.TipMoveCloser, Int32.MaxValue, 10);
            }
            else if (farSurface < 60 && tooFarWarning != null)
            {
                notificationService.HideWarning(tooFarWarning);
                tooFarWarning = null;
            }
        }

        private void UpdateFaceDetectorTips(FaceState faceStatus)
        {
            UpdateTipsMessage();
        }

        /// <summary>
        /// Rounds progress and snaps to 100 when two readings in a row reach 97. Example: 96.6
        /// after 90 gives 97, since the previous value was below 97. The next reading of 97.2 gives
        /// 100, because the stored value is already 97 or more. A later reading that rounds below
        /// 97, such as 96.4, replaces the 100 with 96.
        /// </summary>
        private void OnPercentsChanged(float percents)
        {
            int roundedPercents = (int)Math.Round(percents);

            if (roundedPercents >= 97 && !(percentsComplete < 97))
                percentsComplete = 100;
            else
                percentsComplete = roundedPercents;

            PercentsLabel = string.Format("{0}%", percentsComplete);

            UpdateTipsMessage();
        }

        private void OnKeyFramesCountChanged(uint keyFramesCount)
        {
            // Re-enables the button that StartScanning disabled once at least 4 key frames exist;
            // it never disables it.
            if (keyFramesCount >= MIN_KEYFRAMES && !IsStartButtonEnabled)
            {
                IsStartButtonEnabled = true;
            }

            countKeyFrames = keyFramesCount;
        }

        private void OnPerformanceMetersChanged(double grabFps, double drawFps, int lastKeyframeTimeUs, int nkf)
        {
            GrabbingFps = grabFps;
            DisplayRefreshFps = drawFps;
            // The service reports microseconds and integer division truncates, so 15999 becomes 15
            // ms.
            LastKeyframeTimeMs = lastKeyframeTimeUs / 1000;
            NumSnapshots = nkf;
        }

        /// <summary>
        /// Chooses the tip for the current state and progress and shows it, or hides the previous
        /// tip when none applies. Only Starting and Scanning produce text. While scanning: below
        /// 50% the walk-around tip; from 50 to 94 the levels tip in FULL_BODY mode below 75% and
        /// the details tip otherwise; 95 and above the captured tip. For example, FULL_BODY at 80%
        /// gives the details tip.
        /// </summary>
        private void UpdateTipsMessage()
        {
            string tip = string.Empty;

            switch (CapturingState)
            {
                case CapturingState.Starting:
                    {
                        tip = GetTipForStartingState();
                        break;
                    }
                case CapturingState.Scanning:
                    {
                        if (percentsComplete < 50)
                        {
                            tip = Localization.TipSlowlyWalkAround;
                        }
                        else if (percentsComplete >= 50 && percentsComplete < 95)
                        {
                            if (scanningMode == ScanningMode.FULL_BODY && percentsComplete < 75)
                            {
                                tip = Localization.TipScanDifferentLevels;
                            }
                            else
                            {
                                tip = Localization.TipDoNotForgetScanAllDetails;
                            }
                        }
                        else
                        {
                            tip = Localization.TipWhenYouCaptured;
                        }
                        break;
                    }
                default:
                    // No tips are for other states.
                    tip = string.Empty;
                    break;
            }

            // Each call with text shows a tip and keeps only its handle in currentTip.
            if (!string.IsNullOrEmpty(tip))
                currentTip = notificationService.ShowTip(tip, Int32.MaxValue, 10);
            else if (currentTip != null)
            {
                notificationService.HideTip(currentTip);
                currentTip = null;
            }
        }

        /// <summary>
        /// Maps the face status to a start-up tip. A status not listed yields an empty string,
        /// which makes UpdateTipsMessage hide the tip.
        /// </summary>
        private string GetTipForStartingState()
        {
            string tip = string.Empty;

            switch (scanningService.FaceStatus)
            {
                case FaceState.FACE_STATE_NO_DEPTH:
                    tip = Localization.TipNoDepth;
                    break;
                case FaceState.FACE_STATE_NOT_FOUND:
                case FaceState.FACE_STATE_FAKE:
                    tip = Localization.TipPointCameraToFace;
                    break;
                case FaceState.FACE_STATE_FAR:
                    tip = Localization.TipFaceTooFar;
                    break;
                case FaceState.FACE_STATE_FOUND:
                    tip = Localization.TipClickStart;
                    break;
            }

            return tip;
        }

        /// <summary>
        /// Runs on a worker thread, so property changes and alerts inside it are raised from that
        /// thread. Without supported hardware it alerts, sets NotInitialized and leaves through
        /// StopScanning, which passes its guard from that state and returns to the gallery.
        /// Otherwise it creates a bundle, points capture output and metadata at the bundle's
        /// directories, subscribes to the service events and starts capturing. A non-OK status
        /// shows a warning and sets NotInitialized, while OK starts the memory monitor.
        /// </summary>
        private Task InitializeScanningServiceAsync()
        {
            IsInitializationStarted = true;

            return Task.Run(() =>
            {
                if(!scanningService.IsHardwareSupported)
                {
                    Mvx.Error("Hardware is not supported!");
                    userInteraction.Alert(Localization.HardwareNotSupported, null, Localization.ScanCouldNotStartScanning);
                    CapturingState = CapturingState.NotInitialized;
                    StopScanning(false);
                    return;
                }

                Mvx.Trace("Create new bundle...");
                currentBundleId = bundleService.CreateNewBundle(scanningMode).Id;
                string outputDir = BundleFileUtility.GetDirectory(currentBundleId, BundleDir.CAPTURED_DATA);
                string metadataDir = BundleFileUtility.GetDirectory(currentBundleId, BundleDir.METADATA);

                // Subscribed before StartCapturing, so events raised while capture starts are
                // handled; StopScanning removes them.
                scanningService.GrabbingFailed += OnGrabbingFailed;
                scanningService.TrackingLost += OnTrackingLost;
                scanningService.MovingTooFast += OnMovingTooFast;
                scanningService.ScannedSurfaceChanged += OnScannedSurfaceChanged;
                scanningService.PercentsChanged += OnPercentsChanged;
                scanningService.FaceStatusChanged += UpdateFaceDetectorTips;
                scanningService.KeyFramesCountChanged += OnKeyFramesCountChanged;
                scanningService.PerformanceMetersChanged += OnPerformanceMetersChanged;

                // Kept in a field as well as passed in DrawingParams, so the view model holds a
                // reference to the delegate for as long as it lives.
                frameHandler = OnNewFrame;

                ScanningParamsExt scanningParams = new ScanningParamsExt();
                scanningParams.baseParams.outputDirectory = outputDir;
                scanningParams.imageDirectory = metadataDir;
                scanningParams.baseParams.scanningMode = scanningMode;
                scanningParams.superresMesh = useSuperresMesh;
                scanningParams.grabbingFps = appParams.ScanningFPS;

                DrawingParams drawingParams = new DrawingParams();
                drawingParams.drawInExternalWindow = false;
                drawingParams.drawHandler = frameHandler;

                // The bundle id and the dataset flag are passed along with the parameters.
                ScanningSdkStatus sdkScanningStatus = scanningService.StartCapturing(currentBundleId, scanningParams, drawingParams, isCaptureDataSetMode);

                if (sdkScanningStatus != ScanningSdkStatus.SCANNING_SDK_OK)
                {
                    Mvx.Error("Couldn't start capturing.");

                    if (sdkScanningStatus == ScanningSdkStatus.SCANNING_SDK_DEVICE_NOT_FOUND)
                        notificationService.ShowWarning(Localization.SensorIsNotResponding, Localization.ScanInitializationFailed, int.MaxValue, 100);
                    else
                        notificationService.ShowWarning(Localization.ScanCouldNotStartScanning, Localization.PleaseTryAgain, int.MaxValue, 100);

                    CapturingState = CapturingState.NotInitialized;
                }
                else
                {
                    StartFreeMemoryDetectingTask();
                }
            });
        }

        /// <summary>
        /// Polls free RAM once a second until the state reaches Stopping or Stopped, ignoring
        /// readings of 0 or less. The first reading under 150 MB awaits an alert, then records the
        /// event and stops the scan with the bundle saved; the flag keeps this from happening
        /// again.
        /// </summary>
        private void StartFreeMemoryDetectingTask()
        {
            Task.Run(async () =>
            {
                while (CapturingState != CapturingState.Stopped && CapturingState != CapturingState.Stopping)
                {
                    long mbytes = systemUtilsService.GetFreeMBytesRAM();
                    Mvx.Trace("Free RAM: {0} MBytes", mbytes);

                    if (mbytes > 0)
                    {
                        if (mbytes < 150 && !noRamWarningIsShown)
                        {
                            noRamWarningIsShown = true;

                            // Resolves an IUserInteraction from the container rather than using
                            // the injected field, and drops the local after use.
                            IUserInteraction userInteraction = Mvx.Resolve<IUserInteraction>();
                            await userInteraction.AlertAsync(Localization.DialogNoRamDescription, Localization.DialogNoRamTitle, "OK");

                            analyticsService.TrackEvent(AnalyticsCategory.Application, "No RAM");
                            StopScanning(true);
                            userInteraction = null;
                        }
                    }

                    await Task.Delay(1000);
                }
            });
        }

        private void HideInitTipsAfter(int milliseconds)
        {
            // Sets canHideInitTips after the delay without changing the state; OnNewFrame acts on
            // it at the next frame.
            Task.Run(() => Task.Delay(milliseconds).ContinueWith(t => canHideInitTips = true));
        }

        /// <summary>
        /// Loads both face-outline images and passes them to the native scanning library only when
        /// both have data. The pointers stay in fields until ReleaseFaceDetectorImages hands them
        /// back to the loader.
        /// </summary>
        private void LoadFaceDetectorImages()
        {
            faceImagePtr = imageLoaderService.LoadImage(FileNames.GetFile(FileType.FACE_DETECTOR_IMAGE));
            fakeFaceImagePtr = imageLoaderService.LoadImage(FileNames.GetFile(FileType.FAKE_FACE_DETECTOR_IMAGE));

            if (faceImagePtr.Data != IntPtr.Zero && fakeFaceImagePtr.Data != IntPtr.Zero)
            {
                SharedLibrary.ScanningSdkMethods.SetFaceBoundingImagesData(faceImagePtr.Data, faceImagePtr.Width, faceImagePtr.Height,
                    fakeFaceImagePtr.Data, fakeFaceImagePtr.Width, fakeFaceImagePtr.Height);
            }
        }

        /// <summary>
        /// The null checks cover FULL_BODY mode and stops before Starting, where the images were
        /// never loaded. An image with no data is not released.
        /// </summary>
        private void ReleaseFaceDetectorImages()
        {
            if (faceImagePtr != null && faceImagePtr.Data != IntPtr.Zero)
                imageLoaderService.ReleaseImage(faceImagePtr);
            if (fakeFaceImagePtr != null && fakeFaceImagePtr.Data != IntPtr.Zero)
                imageLoaderService.ReleaseImage(fakeFaceImagePtr);
        }

        #endregion
    }
}
