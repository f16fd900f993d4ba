/*
 * Drives the gallery screen. It lists the user's stored scan bundles and the sample models, runs a
 * multi-select delete mode, launches the scanning, photo, viewer and help screens, and raises
 * dialog events for the view to render. Init builds the bundle list from the bundle service, and
 * messenger messages, received on thread-pool threads and applied on the main thread through the
 * dispatcher, keep it current. The menu swaps between two fixed button lists by selecting mode,
 * and several view flags are recomputed each time the bundle collection changes. Every navigation
 * through the private ShowViewModel drops the messenger subscriptions, which only Init creates
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.File;
using System.Collections.ObjectModel;
using pelvatra.UserInteractionPlugin;
using pelvatra.Core.Messaging;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Services.Web;
using pelvatra.Core.Services.Samples;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Resources;
using pelvatra.Core.ViewModels.BaseViewModels;
using pelvatra.Core.ViewModels.DisplayItems;
using pelvatra.Core.ScanningApi;
using pelvatra.Core.DllImport;
using pelvatra.Core.Services.Application;
using pelvatra.Core.ViewModels.DisplayItems.Panels;

namespace pelvatra.Core.ViewModels {
    /// <summary>
    /// Implements IDataBundleOwner, and passes itself to each bundle, sample, panel and
    /// update-dialog display item it creates so those items can call back into it.
    /// </summary>
    public class GalleryViewModel : ViewModelWithPanels, IDataBundleOwner {
        public enum DialogType { ScanMode, Update, ProgressDialog, GameAvatarHelpDialog, License }
        /// <summary>
        /// The view subscribes to render a dialog of the given type with the given data context.
        /// When nothing is subscribed, InvokeShowDialogAsync does nothing.
        /// </summary>
        public event Func<DialogType, object, Task> ShowDialogAsync;
        /// <summary>
        /// The view subscribes to close a dialog and hand back its data context. The scan-mode
        /// commands read the scan options from that returned object.
        /// </summary>
        public event Func<DialogType, Task<object>> HideDialogAsync;

        private readonly IMvxMessenger messenger;
        private readonly IUserService userService;
        private readonly IBundleService bundleService;
        private readonly IBundleLoaderService bundleLoader;
        private readonly ISampleService sampleService;
        private readonly IUserInteraction userInteraction;
        private readonly IAnalyticsService analyticsService;
        private readonly IMvxFileStore fileStore;
        private readonly IAppParamsService appParamsService;
        private readonly INetworkService networkService;
        private readonly IWebService webService;
        private readonly IFileHelperService fileHelperService;
        private readonly ISystemUtilsService systemUtilsService;
		private readonly IScanningService scanningService;
		private readonly IApplicationInfoService appInfoService;
        private readonly ILocalCalculationService localCalculationService;

        /// <summary>
        /// Tokens from Init's three subscriptions. ShowViewModel unsubscribes them but does not
        /// null them, and a later Init overwrites them with new tokens.
        /// </summary>
        private MvxSubscriptionToken bundleChangeToken;
        private MvxSubscriptionToken userChangeToken;
        private MvxSubscriptionToken bundleSelectionChangeToken;
        private ObservableCollection<DataBundleDisplayItem> dataBundles = null;
        /// <summary>
        /// Caches the item found by the last Update message, so repeated progress updates for the
        /// same bundle skip a linear search. Delete handling clears it so it never points at a
        /// removed item.
        /// </summary>
        private DataBundleDisplayItem lastUpdatedItem = null;

        private ObservableCollection<SampleDisplayItem> sampleModels = new ObservableCollection<SampleDisplayItem>();
        /// <summary>
        /// The one bundle item currently flipped to its back side, or null. OnBundleSideChanged
        /// keeps at most one item flipped.
        /// </summary>
        private DataBundleDisplayItem openedBundle = null;

        private List<MenuButtonDisplayItem> mainMenuButtons;
        private List<MenuButtonDisplayItem> checkMenuButtons;

        /// <summary>
        /// Direct references into the button lists, fixed by list index in the constructor, so
        /// their visibility and titles can be refreshed without searching the lists.
        /// </summary>
        private MenuButtonDisplayItem selectMenuButton = null;
        private MenuButtonDisplayItem selectAllMenuButton = null;

        /// <summary>
        /// True after Select All has checked every bundle. It drives the title of the first
        /// selecting-mode button and is cleared when any bundle reports that it was unselected.
        /// </summary>
        private bool IsAllBundlesSelected { get; set; }
        private bool isSelectingMode = false;
        private int selectedTab = 0;
        /// <summary>
        /// Static, so the selected tab survives the view model being recreated. The constructor
        /// restores it.
        /// </summary>
        private static int lastTabNumber = 0;
        /// <summary>
        /// Static, so the cloud sync, update check and license prompt in OnViewLoaded happen on the
        /// first gallery view of the process only.
        /// </summary>
        private static bool isFirstTimeViewing = true;
        private IList<MenuButtonDisplayItem> menuButtons = null;
        private bool isFirstBundleMode = false;

        /// <summary>
        /// Snapshot read once in the constructor. ChangeIsFirstModelMode mutates it in place next
        /// to persisting the change, while OnViewLoaded reads the license flag fresh from the
        /// service.
        /// </summary>
        private ApplicationParameters appParams;




        #region Constructors

        public GalleryViewModel(
            IMvxMessenger messenger,
            IUserService userService,
            IBundleService bundleService,
            IBundleLoaderService bundleLoader,
            ISampleService sampleService,
            IUserInteraction userInteraction,
            IAnalyticsService analyticsService,
            IMvxFileStore fileStore,
            IAppParamsService appParamsService,
            INetworkService networkService,
            IWebService webService,
            IFileHelperService fileHelperService,
            ISystemUtilsService systemUtilsService,
			IScanningService scanningService,
			IApplicationInfoService appInfoService,
            ILocalCalculationService localCalculationService) {
            Mvx.Trace ("Constructing a GalleryViewModel...");
            this.messenger = messenger;
            this.userService = userService;
            this.bundleService = bundleService;
            this.bundleLoader = bundleLoader;
            this.sampleService = sampleService;
            this.userInteraction = userInteraction;
            this.analyticsService = analyticsService;
            this.fileStore = fileStore;
            this.appParamsService = appParamsService;
            this.networkService = networkService;
            this.webService = webService;
            this.fileHelperService = fileHelperService;
            this.systemUtilsService = systemUtilsService;
			this.scanningService = scanningService;
			this.appInfoService = appInfoService;
            this.localCalculationService = localCalculationService;

            // Must be read before the menu buttons and panels are built, because the bundle-list
            // flags below read it.
            appParams = appParamsService.GetParameters ();

            // Setup menu buttons
            mainMenuButtons = new List<MenuButtonDisplayItem>
            {
                new MenuButtonDisplayItem {
                    // Titles are functions rather than strings, so a RaiseAllPropertiesChanged on
                    // a button re-reads the current localization or selection state.
                    TitleFunc = () => Localization.Profile,
                    Command = ShowProfileCommand,
                    IconName = "Profile",
					IsVisible = appInfoService.GetAppType() == ApplicationType.Scanner
				},
                new MenuButtonDisplayItem {
                    TitleFunc = () => Localization.Select,
                    Command = SelectingModeClickCommand,
                    IconName = "Select"
                },
                new MenuButtonDisplayItem {
                	TitleFunc = () => Localization.Settings,
                	Command = ShowSettingsPanelCommand,
                	IconName = "Settings"
                },
                new MenuButtonDisplayItem {
                    TitleFunc = () => Localization.Help,
                    Command = ShowHelpViewCommand,
                    IconName = "Help"
                }
            };
            // Index 1 is the Select button in the list above. Reordering that list requires
            // changing this index, or the wrong button's visibility will be toggled.
            selectMenuButton = mainMenuButtons[1];


            checkMenuButtons = new List<MenuButtonDisplayItem> {
                new MenuButtonDisplayItem {
                        // Evaluated on every refresh. For example, after Select All sets
                        // IsAllBundlesSelected to true, refreshing this button makes it read
                        // UnselectAll.
                        TitleFunc = () => IsAllBundlesSelected ? Localization.UnselectAll : Localization.SelectAll,
                        Command = SelectAllBundlesCommand,
                        IconName = "SelectAll"
                    },
                    new MenuButtonDisplayItem {
                        TitleFunc = () => Localization.Delete,
                        Command = DeleteSelectedBundlesCommand,
                        IconName= "Delete"
                    }
            };
            // Index 0 is the Select All button. It is kept so its title can be refreshed after
            // selection changes.
            selectAllMenuButton = checkMenuButtons[0];

            MenuButtons = mainMenuButtons;

            AddSupportedPanel(PanelType.Profile, new ProfileDisplayItem (this));
            AddSupportedPanel(PanelType.Settings, new SettingsDisplayItem (this));
            AddSupportedPanel(PanelType.ModelInfo, new ModelInfoDisplayItem (bundleService, analyticsService, () => ChangeActivePanel(PanelType.None)));

            // selectedTab starts at 0, so this only takes effect when the stored tab differs. At
            // this point dataBundles is still null, so ChangeSelectButtonVisibility hides the
            // Select button.
            SelectedTab = lastTabNumber;
        }



        #endregion

        #region Public methods

        /// <summary>
        /// Has to run before the view touches DataBundles or IsSelectingMode, because the
        /// collection is only created here. It then starts the loader, the sample loading and the
        /// three messenger subscriptions.
        /// </summary>
        public void Init(bool displayMyModelTab = false, bool isProfilePanelOpened = false)
        {
            Mvx.Trace ("Initializing GalleryViewModel...");

            if (displayMyModelTab)
                SelectedTab = 0;

            if (isProfilePanelOpened)
                ChangeActivePanel(PanelType.Profile);

            // The bundle-count check below depends on the list this builds.
            CreateBundleList();

            // When exactly one bundle exists and the first model has not yet been marked ready,
            // each property change on that item re-evaluates first-bundle mode. This lets the mode
            // end and be persisted once the bundle finishes.
            if (dataBundles.Count == 1 && !appParams.IsFirstModelReady) {
                dataBundles [0].PropertyChanged += (o, e) => ChangeIsFirstModelMode();
                IsFirstBundleMode = true;
            }

            Mvx.Trace ("Initializing bundle loader...");
            bundleLoader.Init ();

            // Not awaited. Samples appear one by one on the main thread while Init returns.
            CreateSampleModelsListAsync();

            // Handlers run on thread-pool threads. Each one marshals its collection or UI changes
            // through the dispatcher.
            bundleChangeToken = messenger.SubscribeOnThreadPoolThread<BundleChangedMessage>(UpdateBundle);
            userChangeToken = messenger.SubscribeOnThreadPoolThread<UserChangedMessage>(HandleUserChanged);
            bundleSelectionChangeToken = messenger.SubscribeOnThreadPoolThread<BundleSelectionChangedMessage>(
                BundleSelectionChanged);

            Mvx.Resolve<IBundleCapturedDataCleaningService>().Init();
        }

        public override void Start()
        {
            analyticsService.TrackScreenView("Gallery");
            base.Start();
        }

        /// <summary>
        /// async void, so the view cannot await it and any exception escapes to the synchronization
        /// context. The database alert is awaited before the first-view work starts.
        /// </summary>
        public async void OnViewLoaded() {

            //Check if DB is connected, show alert
            IDataStore dataStore = null;
            // TryResolve leaves dataStore null when no store is registered, and then the
            // connection check is skipped.
            Mvx.TryResolve<IDataStore>(out dataStore);
            if (dataStore != null && !dataStore.IsConnectionEstablished)
            {
                await userInteraction.AlertAsync(Localization.UnableToEstablishConnectionWithDBMessage, Localization.UnableToEstablishConnectionWithDBTitle);
            }

			if (isFirstTimeViewing)
			{
                // Bundles are synced with the cloud only when a user is signed in.
                if (userService.CurrentUser != null)
                    bundleService.SyncAllBundlesWithCloud();

                CheckForUpdatesAsync();

                // Parameters are read again here rather than from the cached appParams snapshot.
                if(!appParamsService.GetParameters().IsLicenseAccepted)
                    await InvokeShowDialogAsync(DialogType.License, new LicenseDialogDisplayItem ());
			}

			// Cleared after the first view, whatever the earlier steps did, so later views of any
			// gallery instance skip that block.
			isFirstTimeViewing = false;
        }

        /// <summary>
        /// Returns true when the back press was consumed by leaving selecting mode, and false to
        /// let the caller handle it normally.
        /// </summary>
        public bool HandleBackButtonPress() {
            if (IsSelectingMode) {
                IsSelectingMode = false;
                return true;
            }
            return false;
        }

        public ObservableCollection<DataBundleDisplayItem> DataBundles {
            get { return dataBundles; }
            set { dataBundles = value; RaisePropertyChanged(() => DataBundles); }
        }

        public ObservableCollection<SampleDisplayItem> SampleModels {
            get { return sampleModels; }
            set { sampleModels = value; RaisePropertyChanged(() => SampleModels); }
        }

        /// <summary>
        /// The setter requires dataBundles to exist. Any assignment, even of the same value,
        /// unchecks every bundle, turns it front side up, copies the mode onto it and swaps the
        /// menu list.
        /// </summary>
        public bool IsSelectingMode {
            get { return isSelectingMode; }
            set {
                isSelectingMode = value;
                foreach (var item in dataBundles) {
                    item.IsChecked = false;
                    item.IsFrontSideInView = true;
                    item.IsSelectingMode = isSelectingMode;
                }
                MenuButtons = isSelectingMode ? checkMenuButtons : mainMenuButtons;
                RaisePropertyChanged(() => IsSelectingMode);
            }
        }

        /// <summary>
        /// Setting a different tab stores it in the static lastTabNumber, updates the Select button
        /// and re-raises IsIntroViewActive, which depends on the tab. Setting the same tab raises
        /// nothing.
        /// </summary>
        public int SelectedTab {
            get { return selectedTab; }
            set {
                if (selectedTab != value) {
                    selectedTab = value;
                    lastTabNumber = selectedTab;
                    ChangeSelectButtonVisibility();
                    RaisePropertyChanged(() => IsIntroViewActive);
                    RaisePropertyChanged(() => SelectedTab);
                }
            }
        }

        /// <summary>
        /// True only on tab 0 with an empty list before the first scan was ever done. Once
        /// IsFirstScanDone is set, an empty list shows the add-scan button instead.
        /// </summary>
        public bool IsIntroViewActive {
            get {
                return dataBundles != null && dataBundles.Count == 0 && selectedTab == 0
                    && appParams != null && !appParams.IsFirstScanDone;
            }
        }

        public bool IsAddNewScanButtonVisible {
            get{
                return dataBundles != null && dataBundles.Count == 0 && appParams != null && appParams.IsFirstScanDone;
            }
        }

        public IList<MenuButtonDisplayItem> MenuButtons {
            get { return menuButtons; }
            set { menuButtons = value; RaisePropertyChanged(() => MenuButtons); }
        }

        public bool IsFirstBundleMode {
            get { return isFirstBundleMode; }
            set { isFirstBundleMode = value; RaisePropertyChanged(() => IsFirstBundleMode); }
        }

        /// <summary>
        /// A new command instance is built on each read of this property. The same holds for every
        /// command property below.
        /// </summary>
        public ICommand ShowSettingsPanelCommand
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        // The sensor status check starts only when the settings panel is not
                        // already the active one, and it is not awaited.
                        if (ActivePanel != PanelType.Settings)
                            SettingsPanel.CheckSensorStatusAsync();
                        ChangeActivePanel(PanelType.Settings);
                    }
                );
            }
        }

        public void OpenHowToScanPage()
        {
            ShowViewModel<HelpViewModel>();
        }

        public void OpenGuiGuidePage()
        {
            ShowViewModel<HelpViewModel>();
        }

        public void OpenVideoTutorialPage()
        {
            ShowViewModel<HelpViewModel>();
        }


        public ICommand ShowHelpViewCommand
        {
            get {
                return new MvxCommand(async () =>
                    {
                        // The GameAvatar app type shows its own help dialog. Every other type
                        // navigates to the help screen.
                        if (appInfoService.GetAppType() == ApplicationType.GameAvatar) {
                            await InvokeShowDialogAsync (GalleryViewModel.DialogType.GameAvatarHelpDialog, null);
                        } else {
                            ShowViewModel<HelpViewModel>();
                        }
                    });
            }
        }

        public void OpenSampleModel(Sample sampleModel)
        {
            ShowViewModel<ModelViewerViewModel>(new {
                sampleModelName = sampleModel.Name,
                meshType = ModelViewerViewModel.MeshType.SampleModel
            });
        }

        public ICommand ExitFromSelectingModeCommand
        {
            get
            {
                return new MvxCommand(() => IsSelectingMode = false);
            }
        }

        public ICommand DeleteSelectedBundlesCommand
        {
            get
            {
                return new MvxCommand(async () =>
                    {
                        // Does nothing unless at least one bundle is checked.
                        int count = dataBundles.Count(item => item.IsChecked);
                        if (count > 0)
                        {
                            bool isOK = await userInteraction.ConfirmAsync(Localization.DialogDeleteModelMessage,
                                            Localization.DialogDeleteModelTitle, Localization.Delete, Localization.NotNow);
                            if (isOK) {
                                // DeleteSelectedBundlesAsync removes the checked items from the
                                // list synchronously, before its first await. Leaving selecting
                                // mode right after therefore only touches the remaining items.
                                DeleteSelectedBundlesAsync();
                                IsSelectingMode = false;
                            }
                        }
                    });
            }
        }

        public ICommand SelectAllBundlesCommand
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        // Toggles from the stored flag, not from the items. For example, with 3
                        // bundles and the flag false, all 3 become checked, the flag becomes true
                        // and the button is refreshed to read UnselectAll.
                        var isAllSelected = IsAllBundlesSelected;
                        foreach (var item in dataBundles) {
                            item.IsChecked = !isAllSelected;
                        }
                        IsAllBundlesSelected = !isAllSelected;
                        selectAllMenuButton.RaiseAllPropertiesChanged();
                    }
                );
            }
        }

        public ICommand SelectingModeClickCommand
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        // Entering selecting mode closes any open panel. Leaving it leaves panels
                        // alone.
                        IsSelectingMode = !IsSelectingMode;
                        if (IsSelectingMode)
                            ChangeActivePanel(PanelType.None);
                    });
            }
        }

        public ICommand ScanCommand
        {
            get
            {
                return new MvxCommand(async () =>
                    {
                        // A new scan is refused while a scan is running or a local calculation is
                        // in progress.
                        if (scanningService.IsRunning || localCalculationService.IsCalculating()) {
                            await userInteraction.AlertAsync(Localization.DialogPleaseWaitUntilFinishedCalculating, Localization.DialogAnotherModelBeingProcessedNow, Localization.OK);
                            return;
                        }

                        // When the space check fails, the user gets an alert, the event is tracked
                        // and no dialog is shown.
                        if (IsFreeDiskSpaceEnough()) {
                            await InvokeShowDialogAsync(DialogType.ScanMode, new ScanModeDialogDisplayItem(
                                SelectBustScanningModeCommand,
                                SelectFullBodyScanningModeCommand,
                                SelectObjectScanningModeCommand,
                                CancelScanningModeCommand));
                        } else {
                            await userInteraction.AlertAsync(Localization.DialogNoFreeSpaceDescription,
                                            Localization.DialogNoFreeSpaceTitle);
                            analyticsService.TrackEvent(AnalyticsCategory.Application, "No HDD space");
                        }
                    });
            }
        }

        public ICommand PhotoCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    ShowViewModel<PhotoViewModel>();
                });
            }
        }

        /// <summary>
        /// The `?.` plus `== true` pattern makes every option false when the dialog object is null
        /// or not a ScanModeDialogDisplayItem, for example when no view handles HideDialogAsync.
        /// </summary>
        private void StartScanning(ScanModeDialogDisplayItem scanModeDialog, ScanningMode mode)
        {
            ShowViewModel<ScanningViewModel>(new
            {
                scanningMode = mode,
                captureDataset = scanModeDialog?.CaptureDataset == true,
                usePlatformCamera = scanModeDialog?.UsePlatformCamera == true,
                useSuperMesh = scanModeDialog?.UseSuperMesh == true
            });
        }

        public ICommand SelectBustScanningModeCommand
        {
            get {
                return new MvxCommand(async () => {
                    // The dialog is closed first, and its returned data context supplies the
                    // options chosen in it.
                    var scanModeDialog = await InvokeHideDialogAsync(DialogType.ScanMode);
                    StartScanning(scanModeDialog as ScanModeDialogDisplayItem, ScanningMode.BUST);
                });
            }
        }

        public ICommand SelectFullBodyScanningModeCommand
        {
            get {
                return new MvxCommand(async () => {
                    var scanModeDialog = await InvokeHideDialogAsync(DialogType.ScanMode);
                    StartScanning(scanModeDialog as ScanModeDialogDisplayItem, ScanningMode.FULL_BODY);
                });
            }
        }

        public ICommand SelectObjectScanningModeCommand
        {
            get {
                return new MvxCommand(async () => {
                    var scanModeDialog = await InvokeHideDialogAsync(DialogType.ScanMode);
                    StartScanning(scanModeDialog as ScanModeDialogDisplayItem, ScanningMode.OBJECT);
                });
            }
        }

        public ICommand CancelScanningModeCommand
        {
            get {
                return new MvxCommand(async () => {
                    await InvokeHideDialogAsync(DialogType.ScanMode);
                });
            }
        }

        public ICommand ShowProfileCommand {
            get {
                return new MvxCommand(() => {
                    Mvx.Trace("Show profile!");

                    ChangeActivePanel(PanelType.Profile);
                });
            }
        }

        public ICommand GoToCloudCommand {
            get {
                return new MvxCommand(async () =>
                    {
                        // Any failure getting or opening the URL is logged and swallowed. The
                        // analytics event is tracked only when both steps succeed.
                        try {
                            var url = await networkService.GetProfileInfoUrlAsync();
                            webService.OpenWebPage(url);
                            analyticsService.TrackEvent(AnalyticsCategory.LinkClick, "GoToCloud");
                        }
                        catch (Exception ex) {
                            Mvx.Error("Exception during openning accounts web page: {0}", ex);
                        }
                    });
            }
        }

        public ICommand OpenBustVideoCommand {
            get {
                return new MvxCommand(() => {
                    ShowViewModel<HelpViewModel>(new { openedVideoIndex = (int)HelpViewModel.HelpType.Bust });
                });
            }
        }

        public ICommand OpenFullbodyVideoCommand {
            get {
                return new MvxCommand(() => {
                    ShowViewModel<HelpViewModel>(new { openedVideoIndex = (int)HelpViewModel.HelpType.Fullbody });
                });
            }
        }

        public ICommand ChangeKeyboardVisibility {
            get {
                return new MvxCommand(() => {
                    if (systemUtilsService.IsKeyboardVisible)
                        systemUtilsService.HideKeyboard();
                    else
                        systemUtilsService.ShowKeyboard();
                });
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper for callers that cannot await. The same goes for
        /// HideUpdateDialog.
        /// </summary>
        public async void ShowDialog(DialogType dialogType, object displayItem) {
            await InvokeShowDialogAsync(dialogType, displayItem);
        }

        public async void HideUpdateDialog() {
            await InvokeHideDialogAsync(DialogType.Update);
        }

        /// <summary>
        /// Flips the currently opened bundle back to its front side and forgets it. Does nothing
        /// when none is opened.
        /// </summary>
        public void TurnOffAllBundles() {
            if (openedBundle != null) {
                openedBundle.IsFrontSideInView = true;
                openedBundle = null;
            }
        }

        #endregion


        #region Overriden methods

        /// <summary>
        /// Cascades a full refresh to the three panels, every bundle and sample item and the
        /// current menu buttons, then to the view model itself. DataBundles must already exist.
        /// </summary>
        public override void RaiseAllPropertiesChanged() {
            SettingsPanel.RaiseAllPropertiesChanged();
            ProfilePanel.RaiseAllPropertiesChanged();
            ModelInfoPanel.RaiseAllPropertiesChanged();
            foreach (var db in DataBundles)
            {
                db.RaiseAllPropertiesChanged();
            }
            foreach (var sm in SampleModels)
            {
                sm.RaiseAllPropertiesChanged();
            }
            foreach (var menu in MenuButtons)
            {
                menu.RaiseAllPropertiesChanged();
            }
            base.RaiseAllPropertiesChanged();
        }

        #endregion

        #region Localized labels

        public string AddScanLabel {
            get { return Localization.AddScan; }
        }

        #endregion


        #region Public methods
        public void OpenProfilePanel()
        {
            ChangeActivePanel(PanelType.Profile);
        }

        public void OpenOnlineMesh(int id)
        {
            analyticsService.TrackEvent(AnalyticsCategory.ViewerInteraction, "Open mesh preview");

            ShowViewModel<ModelViewerViewModel>(new
            {
                bundleId = id,
                meshType = ModelViewerViewModel.MeshType.OnlineMesh
            });
        }

        /// <summary>
        /// Only Finished bundles open. A failed model shows an alert instead, and photo bundles
        /// open in the photo final-model mesh mode.
        /// </summary>
        public async void OpenFinalModel(DataBundleDisplayItem bundleDisplayItem)
        {
            if (bundleDisplayItem.Bundle.State == BundleState.Finished)
            {
                if (bundleDisplayItem.ModelStatus == ModelStatus.Failed) {
                    await userInteraction.AlertAsync(Localization.DialogModelFailedMessage, Localization.DialogModelFailedTitle, Localization.OK);
                } else {
                    var photoMode = bundleDisplayItem.Bundle.BundleType == BundleType.PhotoBundle;
                    ShowViewModel<ModelViewerViewModel>(new
                        {
                            bundleId = bundleDisplayItem.Bundle.Id,
                            meshType = photoMode ? ModelViewerViewModel.MeshType.PhotoFinalModel : ModelViewerViewModel.MeshType.FinalModel
                        }
                    );
                }
            }
        }

		/// <summary>
		/// Returns true when the click was handled here. In selecting mode the item's check is
		/// toggled. A Finished bundle opens its model. A photo bundle that is not Finished is
		/// always reported as handled, but it only offers the send confirmation when its state is
		/// Idle.
		/// </summary>
		public bool HandleBundleClick (DataBundleDisplayItem bundleDisplayItem) {
			if (IsSelectingMode) {
				bundleDisplayItem.IsChecked = !bundleDisplayItem.IsChecked;
				return true;
			} else if (bundleDisplayItem.Bundle.State == BundleState.Finished) {
				OpenFinalModel (bundleDisplayItem);
                return true;
            } else if (bundleDisplayItem.Bundle.BundleType == BundleType.PhotoBundle) {
				
				if (bundleDisplayItem.Bundle.State == BundleState.Idle) {
                    // The confirmation runs on a background task, so this method returns true at
                    // once without waiting for the user's answer.
                    Task.Run (async () => {
                        var send = await userInteraction.ConfirmAsync ("", Localization.DialogSendToCloudTitle, Localization.SendToCloud, Localization.Cancel);
                        if (send) bundleDisplayItem.FinalModelButtonCommand.Execute (null);
                    });
				}	
				return true;
			}
            return false;
		}

        public void EditModelInfo(int bundleId)
        {
            // The bundle id is set before the panel becomes active, so the panel works on the
            // requested bundle.
            ModelInfoPanel.BundleId = bundleId;
            ChangeActivePanel(PanelType.ModelInfo);
        }

        /// <summary>
        /// Tracks which single bundle shows its back side. For example, if A is opened and B turns
        /// to its back, B becomes openedBundle and A is forced front side up. If A itself turns
        /// front, openedBundle becomes null.
        /// </summary>
        public void OnBundleSideChanged(DataBundleDisplayItem bundleDisplayItem, bool isFrontSideInView)
        {
            if (bundleDisplayItem == openedBundle) {
                if (isFrontSideInView)
                    openedBundle = null;
            } else {
                var closedBundle = openedBundle;
                if (!isFrontSideInView) {
                    openedBundle = bundleDisplayItem;

                    if (closedBundle != null) {
                        closedBundle.IsFrontSideInView = true;
                    }
                } else {
                    if (openedBundle == bundleDisplayItem)
                        openedBundle = null;
                }
            }
        }
        #endregion


        public string MyModelsLabel {
            get { return Localization.GalleryMyModels; }
        }

        public string SamplesLabel {
            get { return Localization.GallerySamples; }
        }

        public string CloudButtonLabel {
            get { return Localization.OnlineProfile; }
        }

        public string NewScanButtonLabel {
            get { return Localization.GalleryNewScanButton; }
        }

        public string IntroLabelLine1 {
            get { return Localization.GalleryIntroLine1; }
        }

        public string IntroLabelLine2 {
            get { return Localization.GalleryIntroLine2; }
        }

        public string IntroLabelLine3 {
            get { return Localization.GalleryIntroLine3; }
        }

        public string IntroLabelLine4 {
            get { return Localization.GalleryIntroLine4; }
        }

        public string BustVideoButtonLabel {
            get { return Localization.GalleryBustVideo; }
        }

        public string FullbodyVideoButtonLabel {
            get { return Localization.GalleryFullBodyVideo; }
        }

        public string FirstScanLabelPart1 {
            get { return Localization.GalleryFirstScanPart1; }
        }

        public string FirstScanLabelPart2 {
            get { return Localization.GalleryFirstScanPart2; }
        }

        public string SelectLabel {
            get { return Localization.Select; }
        }

        public string GalleryLabel {
            get { return Localization.Gallery; }
        }


        #region Private methods
        private void CreateBundleList()
        {
            // Assigned through the property so the view is notified of the new collection.
            DataBundles = new ObservableCollection<DataBundleDisplayItem>();

     
            // Excludes bundles being deleted and those whose state is at or beyond LastState.
            List<DataBundle> storedBundles = bundleService.GetBundles(b => 
                                                                     b.State != BundleState.Deleting && b.State<BundleState.LastState);
            foreach (var b in storedBundles)
            {
                // Inserting at index 0 reverses the service's order. If GetBundles returns A, B,
                // C, the gallery shows C, B, A.
                dataBundles.Insert(0, new DataBundleDisplayItem(this, bundleService, b, analyticsService, userInteraction, fileStore, webService, networkService,userService, messenger, appInfoService));
            }
            // Subscribed after the initial fill, so those inserts do not trigger recomputation.
            // The single call that follows computes the flags once for the filled list.
            dataBundles.CollectionChanged += (o, e) => OnBundlesCollectionChanged();
            OnBundlesCollectionChanged();
        }

        private async void CreateSampleModelsListAsync()
        {
            // The sample service is enumerated off the main thread. Each item is appended to the
            // bound collection on the main thread, which preserves the service's order.
            await Task.Run (() => {
                try {
                    foreach (var sample in sampleService.GetSamples()) {
                        Dispatcher.RequestMainThreadAction (() => 
                            sampleModels.Insert(sampleModels.Count, new SampleDisplayItem(this) { SampleModel = sample }));
                    }
                }
                catch (Exception ex) {
                    // Covers failures while enumerating samples. The inserts run later on the main
                    // thread, outside this try.
                    Mvx.Error("Error occurred in sample models loader: {0}", ex.ToString());
                }
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread. The bundle is loaded here, and the collection is only
        /// touched inside dispatched actions.
        /// </summary>
        private void UpdateBundle(BundleChangedMessage message)
        {
            try {
                var bundle = bundleService.GetBundle(b => b.Id == message.BundleId);
                switch (message.ChangingType)
                {
                    case BundleChangingType.Create:
                        Dispatcher.RequestMainThreadAction(() =>
                            {
                                Mvx.Trace("Add bundle {0} {1} {2}", bundle.Id, bundle.State, bundle.Progress);
                                // New bundles are appended at the end here, while Update messages
                                // for unknown bundles insert at the top.
                                dataBundles.Add(new DataBundleDisplayItem(this, bundleService, bundle, analyticsService, userInteraction, fileStore, webService,networkService, userService, messenger, appInfoService));
                            });
                        break;
                    case BundleChangingType.Update:
                        Dispatcher.RequestMainThreadAction(() =>
                            {
                                DataBundleDisplayItem itemToUpdate = null;
                                // Reuses the cached item when the message is for the same bundle
                                // as last time. Otherwise it searches the list and caches the
                                // result, which may be null.
                                if (lastUpdatedItem != null && lastUpdatedItem.Bundle.Id == message.BundleId)
                                    itemToUpdate = lastUpdatedItem;
                                else
                                {
                                    itemToUpdate = dataBundles.FirstOrDefault(item => item.Bundle.Id == message.BundleId);
                                    lastUpdatedItem = itemToUpdate;
                                }
                                    

                                // An update for a bundle not yet in the list adds it at the top
                                // rather than dropping the message.
                                if (itemToUpdate != null)
                                    itemToUpdate.Bundle = bundle;
                                else
                                {
                                    Mvx.Trace("Insert bundle {0} {1} {2}", bundle.Id, bundle.State, bundle.Progress);
                                    dataBundles.Insert(0, new DataBundleDisplayItem(this, bundleService, bundle, analyticsService, userInteraction, fileStore, webService,networkService, userService, messenger, appInfoService));
                                }
                            });
                        break;
                    case BundleChangingType.Delete:
                        Dispatcher.RequestMainThreadAction(() =>
                            {
                                var displayItem = dataBundles.FirstOrDefault(item => item.Bundle.Id == message.BundleId);
                                if (displayItem != null)
                                {
                                    dataBundles.Remove(displayItem);
                                    // The cache is cleared after any removal, not just when it
                                    // held the removed item.
                                    lastUpdatedItem = null;
                                }
                            });
                        break;
                }
            }
            catch (TaskCanceledException ex) {
                Mvx.Trace("Caught TaskCanceledException: {0}", ex);
            }
            catch (Exception ex) {
                Mvx.Error("Unexpected exeception during updating bundle in gallery view: {0}", ex);
            }
        }

        /// <summary>
        /// Marshals to the main thread, then refreshes the settings panel and every bundle item so
        /// they show the new user state.
        /// </summary>
        private void HandleUserChanged(UserChangedMessage msg)
        {
            Dispatcher.RequestMainThreadAction(() =>
                {
                    SettingsPanel.RaiseAllPropertiesChanged();
                    foreach (var b in dataBundles)
                        b.RaiseAllPropertiesChanged();
                });
        }

        private void BundleSelectionChanged(BundleSelectionChangedMessage msg)
        {
            // Only the transition from all-selected matters. One unselected bundle clears the
            // flag, and the Select All title goes back to SelectAll. Checking items one by one
            // never sets the flag.
            if (!msg.IsSelected && IsAllBundlesSelected)
            {
                IsAllBundlesSelected = false;
                selectAllMenuButton.RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Despite its name this method is synchronous. It starts the update check on a new dialog
        /// item and returns without waiting for it.
        /// </summary>
        private void CheckForUpdatesAsync()
        {
            var updateDialog = new UpdateDialogDisplayItem (this);
            updateDialog.CheckForUpdatesAsync();
        }

        private void ChangeSelectButtonVisibility()
        {
            // The Select button shows only on tab 0 and only when at least one bundle is listed. A
            // null list, which happens during construction, hides it.
            selectMenuButton.IsVisible = (dataBundles != null && dataBundles.Count > 0) && SelectedTab == 0;
        }

        /// <summary>
        /// First-bundle mode holds only while exactly one unfinished bundle exists and the first
        /// model has not been marked ready. When the mode ends with bundles present, the ready flag
        /// is set in memory and persisted, so the mode never returns. For example, one bundle
        /// turning Finished, or a second bundle arriving, saves the flag. An empty list saves
        /// nothing.
        /// </summary>
        private void ChangeIsFirstModelMode() {
            var isFirstModelMode = dataBundles.Count == 1
                            && dataBundles [0].Bundle.State != BundleState.Finished
                            && !appParams.IsFirstModelReady;
            if (!isFirstModelMode && !appParams.IsFirstModelReady && dataBundles.Count > 0) {
                appParams.IsFirstModelReady = true;
                appParamsService.SaveParameters (isFirstModelReady: true);
            }
            IsFirstBundleMode = isFirstModelMode;
        }

        /// <summary>
        /// Each change to the bundle collection recomputes the Select button, first-bundle mode and
        /// the two empty-list views.
        /// </summary>
        private void OnBundlesCollectionChanged() {
            ChangeSelectButtonVisibility();
            ChangeIsFirstModelMode ();
            RaisePropertyChanged(() => IsAddNewScanButtonVisible);
            RaisePropertyChanged(() => IsIntroViewActive);
        }

        /// <summary>
        /// Checks the free disk space.
        /// </summary>
        /// <returns><c>true</c>, if free disk space enough, <c>false</c> otherwise.</returns>
        private bool IsFreeDiskSpaceEnough() {
            // A result of zero or less is treated as unknown. A warning is logged and scanning is
            // allowed. A positive result must exceed the 300000000 threshold, so 250000000 refuses
            // the scan and 400000000 allows it.
            long freeSpace = systemUtilsService.GetFreeDiskSpace();
            if (freeSpace > 0) {
                return freeSpace > 300000000L;
            }

            Mvx.Warning("Couldn't check free disk space");
            return true;
        }

        private async void DeleteSelectedBundlesAsync()
        {
            // ToList snapshots the checked items, so removing them from the bound collection does
            // not disturb the loop.
            var bundlesToDelete = dataBundles.Where(item => item.IsChecked).ToList();
            foreach (var item in bundlesToDelete)
            {
                dataBundles.Remove(item);
            }
            // The service deletions are started on a background task, and the analytics event
            // records how many bundles were selected.
            await Task.Run(() =>
                {
                    foreach (var item in bundlesToDelete)
                    {
                        bundleService.DeleteBundleAsync(item.Bundle.Id);
                    }

                    analyticsService.TrackEvent(AnalyticsCategory.ModelModifying, "Delete", bundlesToDelete.Count.ToString());
                });
        }

        /// <summary>
        /// Invokes the show dialog handlers.
        /// </summary>
        /// <param name="dialogType">Dialog type.</param>
        /// <param name="dataContext">Data context.</param>
        private async Task InvokeShowDialogAsync(DialogType dialogType, object dataContext) {
            // With several subscribers, invoking the multicast delegate runs them all but awaits
            // only the task of the last one.
            if (ShowDialogAsync != null)
                await ShowDialogAsync(dialogType, dataContext);
        }

        /// <summary>
        /// Invokes the hide dialog handlers.
        /// </summary>
        /// <param name="dialogType">Dialog type.</param>
        private async Task<object> InvokeHideDialogAsync(DialogType dialogType) {
            if (HideDialogAsync != null)
                return await HideDialogAsync(dialogType);
            // A null return means no view handled the hide. The scan-mode callers then start
            // scanning with every option false.
            return null;
        }

        /// <summary>
        /// Hides the base ShowViewModel so every navigation from this class first unsubscribes all
        /// three messenger handlers. Bundle changes made while another screen is shown reach this
        /// instance only if Init subscribes again.
        /// </summary>
        private void ShowViewModel<TViewModel>(object parameterValuesObject = null) where TViewModel : IMvxViewModel
        {
            if (bundleChangeToken != null)
                messenger.Unsubscribe<BundleChangedMessage>(bundleChangeToken);

            if (userChangeToken != null)
                messenger.Unsubscribe<UserChangedMessage>(userChangeToken);

            if (bundleSelectionChangeToken != null)
            {
                messenger.Unsubscribe<BundleSelectionChangedMessage>(bundleSelectionChangeToken);
            }
            base.ShowViewModel<TViewModel>(parameterValuesObject);
        }
        #endregion
    }
}
