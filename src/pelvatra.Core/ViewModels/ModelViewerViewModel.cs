/*
 * Drives a 3D model viewer screen. It works out which mesh and texture files to show from a bundle
 * id, sample name and mesh type, loads them into the IModelViewer renderer, and offers commands,
 * menu buttons and panels for sharing, exporting, printing, deleting and recoloring hair. The
 * constructor stores the services and builds the menu buttons, color pickers and fixed panels.
 * Init must run after it, because Init sets the visibility of those buttons, fills in the bundle
 * and starts loading. All loading goes through LoadModelsAsync, which compares the requested
 * models with loadedModels under a lock on a thread-pool thread. IsProgressRingVisible is shared
 * state: loading and navigation set it, and while it is set the display mode cannot change and the
 * back command does nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using MvvmCross.Platform;
using static pelvatra.Core.SharedLibrary;
using MvvmCross.Plugins.Messenger;

using pelvatra.Core.Graphics;
using pelvatra.Core.Services.Samples;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.ViewModels.BaseViewModels;
using pelvatra.Core.ViewModels.DisplayItems;
using pelvatra.Core.ViewModels.DisplayItems.Panels;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Services.Application;
using pelvatra.UserInteractionPlugin;
using pelvatra.Core.Services.Web;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Messaging;
using pelvatra.Core.Services.Sharing.Export;
using pelvatra.Core.Services.Sharing;
using pelvatra.Core.Services.Samples.Hair;
using pelvatra.Core.Services.Media;

namespace pelvatra.Core.ViewModels
{
	/// <summary>
	/// View model for one model viewer screen; it also acts as the IDataBundleOwner that the
	/// DataBundleDisplayItem created in Init calls back into.
	/// </summary>
	public class ModelViewerViewModel : ViewModelWithPanels, IDataBundleOwner
	{
        #region Services
        /// <summary>
        /// Services passed in through the constructor, except modelViewer and sampleHairService,
        /// which the constructor resolves itself.
        /// </summary>
        IBundleService bundleService = null;
        ISampleService sampleService = null;
        IMvxFileStore fileStore = null;
        IMvxMessenger messenger = null;
        IFileHelperService fileHelperService = null;
        IUserInteraction userInteraction = null;
        IAnalyticsService analyticsService = null;
        IModelViewer modelViewer = null;
        IWebService webService = null;
        INetworkService networkService = null;
        ISystemUtilsService systemUtilsService = null;
        IUserService userService = null;
        IExportService exportService = null;
        IImageLoaderService imageLoaderService = null;
        /// <summary>
        /// Stays null when no ISampleHairService is registered; LoadPhotoBundle then loads nothing.
        /// </summary>
        ISampleHairService sampleHairService = null;
        IApplicationInfoService appInfoService = null;
        IEmailSharingService emailSharingService = null;
		ILicenseService licenseService = null;
		#endregion

		/// <summary>
		/// Holds the BundleChangedMessage subscription from Init; ShowViewModel clears it.
		/// </summary>
		MvxSubscriptionToken bundleChangeToken;

		/// <summary>
		/// Kept as fields so that Init can change their visibility once the mesh type is known.
		/// </summary>
		MenuButtonDisplayItem exportButton, shareButton, deleteButton;

        /// <summary>
        /// Menu buttons and color pickers are built here, before Init runs, because Init sets
        /// IsVisible on exportButton, shareButton and deleteButton.
        /// </summary>
        public ModelViewerViewModel(IBundleService bundleService, ISampleService sampleService,
                IMvxFileStore fileStore, IMvxMessenger messenger, IFileHelperService fileHelperService,
                IUserInteraction userInteraction, IAnalyticsService analyticsService, IWebService webService, 
				INetworkService networkService, ISystemUtilsService systemUtilsService, IUserService userService,
                IExportService exportService, IImageLoaderService imageLoaderService, IApplicationInfoService appInfoService,
                IEmailSharingService emailSharingService, ILicenseService licenseService)
		{
            this.bundleService = bundleService;
            this.sampleService = sampleService;
            this.fileStore = fileStore;
            this.messenger = messenger;
            this.fileHelperService = fileHelperService;
            this.userInteraction = userInteraction;
            this.analyticsService = analyticsService;
            this.webService = webService;
            this.networkService = networkService;
            this.systemUtilsService = systemUtilsService;
            this.userService = userService;
            this.exportService = exportService;
            this.imageLoaderService = imageLoaderService;
            this.appInfoService = appInfoService;
            this.emailSharingService = emailSharingService;
			this.licenseService = licenseService;

			// Resolve throws if no IModelViewer is registered, whereas TryResolve on the next line
			// leaves sampleHairService null.
			modelViewer = Mvx.Resolve<IModelViewer>();
            Mvx.TryResolve<ISampleHairService>(out sampleHairService);

            InitMenuButtons();
            InitColorPickers();

            // Panels that every mesh type can open; the SaveAndShare panel is added later in Init
            // because it needs the resolved file paths and model name.
            AddSupportedPanel(PanelType.ModelInfo, new ModelInfoDisplayItem(bundleService, analyticsService, () => ChangeActivePanel(PanelType.None)));
            AddSupportedPanel(PanelType.ShareToFacebook, new FacebookDialogDisplayItem(this, fileHelperService, fileStore, analyticsService,
                    userService, userInteraction, webService, bundleService, exportService));
			AddSupportedPanel(PanelType.ShareToSketchfab, new SketchfabDialogDisplayItem(this, userService, 
				Mvx.Resolve<ISketchfabService>(), analyticsService, bundleService, exportService, licenseService));
			AddSupportedPanel(PanelType.Export, new ExportDialogDisplayItem(this, userInteraction, userService, exportService, bundleService));
            AddSupportedPanel(PanelType.ModelProperties, new ModelPropertiesDisplayItem(this, webService, bundleService, analyticsService));
            AddSupportedPanel(PanelType.ExportToEmail, new ExportToEmailDisplayItem(this, exportService));
        }

        /// <summary>
        /// Entry point for navigation parameters. A real bundle has bundleId &gt;= 0; a sample
        /// model is passed by sampleModelName with the default bundleId of -1. Paths are resolved
        /// first, then the bundle and panels are set up, visibility flags are derived from
        /// meshType, and loading starts last.
        /// </summary>
        public void Init(int bundleId = -1, string sampleModelName = null, MeshType meshType = MeshType.Unknown)
        {
            BundleId = bundleId;

            ModelInfo meshInfo = GetMeshInfo(bundleId, sampleModelName, meshType);

            // Only a real bundle gets a DataBundle and a display item; for samples the bundle
            // field stays null, and later code (print, share, cloud) checks for that.
            if (bundleId >= 0)
            {
                bundle = bundleService.GetBundle(b => b.Id == bundleId);

                BundleDisplayItem = new DataBundleDisplayItem(this, bundleService, bundle, analyticsService,
                        userInteraction, fileStore, webService, networkService, userService, messenger, appInfoService);

                ModelInfoPanel.BundleId = bundleId;
                ModelPropertiesPanel.BundleId = bundleId;
            }
            else
            {
                ModelInfoPanel.ModelName = sampleModelName;
            }
            
            ModelFilePath = meshInfo.meshFile;
            TextureFilePath = meshInfo.textureFile;

            // Samples have no bundle, so the name passed in is used.
            ModelName = (bundle != null) ? bundle.Name : sampleModelName;
            CanEditModel = meshType != MeshType.SampleModel;
            IsOnlineMesh = meshType == MeshType.OnlineMesh;
            IsOpenHiresMeshButtonVisible = meshType == MeshType.OnlineMesh;
            // An online mesh counts as already showing its hires mesh, and texture mode is turned
            // off for it in the panel because its ModelInfo has an empty texture file.
            IsHiresMeshOpened = (meshType == MeshType.OnlineMesh);
            ModelPropertiesPanel.IsTextureModeEnabled = meshType != MeshType.OnlineMesh;
			IsCloudButtonVisible = meshType == MeshType.FinalModel;
            IsPhotoBundle = meshType == MeshType.PhotoFinalModel;

            // Reads the isPhotoBundle field, which the IsPhotoBundle setter has just assigned.
            if (isPhotoBundle || meshType == MeshType.FinalModel || meshType == MeshType.SampleModel)
            {
                AddSupportedPanel(PanelType.SaveAndShare, new ShareMenuDisplayItem(this, ModelFilePath, TextureFilePath, ModelName, bundleId));

                if (meshType == MeshType.FinalModel)
                {
                    // For final models the export button appears only when the export service
                    // reports fixed export, and the share button is hidden for partner-shop users.
                    exportButton.IsVisible = exportService.IsUserHasFixedExport;
                    shareButton.IsVisible = !exportService.IsUserPartnerShop;
                }
            }

            deleteButton.IsVisible = meshType != MeshType.SampleModel;

            // Runs after the FinalModel block so that online meshes always end up with no share
            // button.
            if (meshType == MeshType.OnlineMesh) shareButton.IsVisible = false;

            // Messages arrive on a thread-pool thread, so OnBundleUpdated runs off the UI thread.
            bundleChangeToken = messenger.SubscribeOnThreadPoolThread<BundleChangedMessage>(OnBundleUpdated);

            // Photo bundles build their own set of models (head plus hair variants) and ignore
            // meshInfo; every other type loads the single meshInfo resolved above.
            if (IsPhotoBundle) LoadPhotoBundle(BundleId);
            else LoadScanBundle(BundleId, meshInfo);
	    }

		public override void Start()
		{
			// Logs the screen view before the base class starts.
			analyticsService.TrackScreenView("Model viewer");

            base.Start ();
		}

        #region Properties

        public int BundleId { get; set; }

        public event Action<DialogType, object> ShowDialog;
        public event Action<DialogType> HideDialog;

		/// <summary>
		/// Stays null for sample models; Init and OnBundleUpdated are the only places it is
		/// assigned.
		/// </summary>
		DataBundle bundle = null;

        /// <summary>
        /// Kinds of dialog that the view shows when ShowDialog is raised.
        /// </summary>
        public enum DialogType
        {
            ProgressDialog,
            SketchfabProgressDialog,
            ColorPalleteDialog
        }

        /// <summary>
        /// Links a model description to the id the renderer returned for it. updatedTextureFile is
        /// set after hair recoloring so that exports use the new texture.
        /// </summary>
        class LoadedModel
        {
            public ModelInfo meshInfo;
            public int modelId;
            public string updatedTextureFile;
        }
        List<LoadedModel> loadedModels = new List<LoadedModel>();
        /// <summary>
        /// Guards loadedModels while LoadModelsAsync rebuilds it on a background thread.
        /// </summary>
        object loadedModelsMutex = new object();

        DataBundleDisplayItem bundleDisplayItem = null;
        public DataBundleDisplayItem BundleDisplayItem
        {
            get { return bundleDisplayItem; }
            set
            {
                bundleDisplayItem = value;
                RaisePropertyChanged(() => BundleDisplayItem);
            }
        }

        bool isOnlineMesh = false;
        public bool IsOnlineMesh
        {
            get { return isOnlineMesh; }
            set
            {
                isOnlineMesh = value;
                RaisePropertyChanged(() => IsOnlineMesh);
            }
        }

        bool isPhotoBundle = false;
        public bool IsPhotoBundle
        {
            get { return isPhotoBundle; }
            set
            {
                isPhotoBundle = value;
                RaisePropertyChanged(() => IsPhotoBundle);
            }
        }

        string modelFilePath;
        public string ModelFilePath
        {
            get { return modelFilePath; }
            set
            {
                modelFilePath = value;

                RaisePropertyChanged(() => ModelFilePath);
            }
        }

        string textureFilePath;
        public string TextureFilePath
        {
            get { return textureFilePath; }
            set
            {
                textureFilePath = value;

                RaisePropertyChanged(() => TextureFilePath);
            }
        }

        /// <summary>
        /// While the progress ring is visible, setting this property does nothing: no field change,
        /// no notification and no renderer call. Callers therefore have to wait until loading has
        /// finished.
        /// </summary>
        ModelMode modelDisplayMode = ModelMode.Texture;
        public ModelMode ModelDisplayMode
        {
            get { return modelDisplayMode; }
            set 
            { 
                if (IsProgressRingVisible) return;

                modelDisplayMode = value;
                RaisePropertyChanged(() => ModelDisplayMode);

                if (modelViewer != null)
                    modelViewer.ChangeModelMode(modelDisplayMode);
            }
        }

        string modelName = string.Empty;
        public string ModelName
        {
            get { return modelName; }
            set
            {
                modelName = value;

                RaisePropertyChanged(() => ModelName);
            }
        }

        List<SelectModelDisplayItem> hairModels;
        public List<SelectModelDisplayItem> HairModels
        {
            get { return hairModels; }
            set
            {
                hairModels = value;
                RaisePropertyChanged(() => HairModels);
            }
        }

        /// <summary>
        /// Built once in InitMenuButtons; it raises no change notification.
        /// </summary>
        public IList<MenuButtonDisplayItem> MenuButtons { get; set; }

        List<ColorPickerDisplayItem> colorPickers;

        public List<ColorPickerDisplayItem> ColorPickers
        {
            get { return colorPickers; }
            set
            {
                colorPickers = value;

                RaisePropertyChanged(() => ColorPickers);
            }
        }

        /// <summary>
        /// Navigation back is ignored while the progress ring is visible, which includes the time
        /// after a navigation has already begun.
        /// </summary>
        public ICommand BackCommand
        {
            get { return new MvxCommand(() =>
            {
                if (!IsProgressRingVisible) {
					ShowViewModel<GalleryViewModel>();
				}
            }); }
        }

        /// <summary>
        /// Loads a mesh file from the bundle into the viewer in place of the current models.
        /// LoadModelsAsync unloads any model not in the new set. A separate progress bar flag is
        /// shown for this operation and is cleared in finally even on failure.
        /// </summary>
        public ICommand OpenHiresMeshCommand
        {
            get { return new MvxCommand(async () =>
            {
                try
                {
                    Mvx.Trace("Started loading new model data...");
                    IsOpenMeshProgressBarVisible = true;

                    BundleFile meshBundleFile = IsHiresMeshOpened ? BundleFile.MODEL_MESH_PLY : BundleFile.MODEL_MESH_PLY;
    
                    // No texture and no encryption, so the viewer shows plain geometry.
                    ModelInfo meshInfo = new ModelInfo
                    {
                        meshFile = BundleFileUtility.GetFile(BundleId, meshBundleFile),
                        textureFile = string.Empty,
                        isEncrypted = false
                    };

                    await LoadModelsAsync("Hires mesh", meshInfo);
                }
                catch (Exception e)
                {
                    Mvx.Error("Exception during data reload: {0}", e);
                }
                finally
                {
                    IsOpenMeshProgressBarVisible = false;
                    Mvx.Trace("Finished loading new model data!");
                }
            }); }
        }

        /// <summary>
        /// Calls the static scanning SDK directly; it touches no state of this view model.
        /// </summary>
        public ICommand StopMeshCalculationCommand
        {
            get { return new MvxCommand(() =>
            {
                ScanningSdkMethods.StopMeshCalculation();
            }); }
        }

        public ICommand ShowModelPropertiesCommand
        {
            get
            {
                return new MvxCommand(() =>
                        ChangeActivePanel(PanelType.ModelProperties));
            }
        }

        bool isHairColorPanelVisible = false;
        public bool IsHairColorPanelVisible
        {
            get { return isHairColorPanelVisible; }
            set
            {
                isHairColorPanelVisible = value;
                RaisePropertyChanged(() => IsHairColorPanelVisible);
            }
        }

        public ICommand HairColorMenuButtonCommand
        {
            // Toggles the hair color panel; the button for it is added only for the GameAvatar app
            // type.
            get { return new MvxCommand(() =>  IsHairColorPanelVisible = !IsHairColorPanelVisible); }
        }

        /// <summary>
        /// Asks the network service for the bundle's web page URL and opens it. Failures are
        /// logged, not shown. The cloud button is visible only for final models, which always have
        /// a bundle.
        /// </summary>
        public ICommand GoToCloudCommand
        {
            get
            {
				return new MvxCommand(async () =>
				{
					try
					{
						string url = await networkService.GetModelUrlAsync(bundle.Code);

						webService.OpenWebPage(url);
					}
					catch (Exception e)
					{
						Mvx.Error(string.Format("ModelViewerViewModel- Exception during openning model's web page: {0}", e));
					}
				});
            }
        }

        public ICommand DisplayOnFullScreenCommand
        {
            get
            {
                return new MvxCommand(() =>
                        IsFullScreenDisplayMode = true);
            }
        }

        public ICommand ExitFromFullScreenCommand
        {
            get
            {
                return new MvxCommand(() =>
                        IsFullScreenDisplayMode = false );
            }
        }

        /// <summary>
        /// Asks for confirmation. On yes it starts the bundle deletion, records the event and
        /// returns to the gallery; on no nothing happens.
        /// </summary>
        public ICommand DeleteModelCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
					bool shouldDelete = await userInteraction.ConfirmAsync(Resources.Localization.DialogDeleteModelMessage,
							Resources.Localization.DialogDeleteModelTitle, Resources.Localization.Delete, Resources.Localization.NotNow);
					
					if (shouldDelete)
					{
						bundleService.DeleteBundleAsync(bundle.Id, true);
						analyticsService.TrackEvent(AnalyticsCategory.ModelModifying, "Delete", "From viewer");

						ShowViewModel<GalleryViewModel>();
					}
                });
            }
        }

        bool canEditModel = true;
        public bool CanEditModel
        {
            get { return canEditModel; }
            set
            {
                canEditModel = value;
                RaisePropertyChanged(() => CanEditModel);
            }
        }

        bool isProgressRingVisible = true;
        public bool IsProgressRingVisible
        {
            get { return isProgressRingVisible; }
            set
            {
                isProgressRingVisible = value;
                RaisePropertyChanged(() => IsProgressRingVisible);
            }
        }

        bool isOpenHiresMeshButtonVisible = false;
        public bool IsOpenHiresMeshButtonVisible
        {
            get { return isOpenHiresMeshButtonVisible; }
            set
            {
                isOpenHiresMeshButtonVisible = value;
                RaisePropertyChanged(() => IsOpenHiresMeshButtonVisible);
            }
        }

        bool isOpenMeshProgressBarVisible = false;
        public bool IsOpenMeshProgressBarVisible
        {
            get { return isOpenMeshProgressBarVisible; }
            set
            {
                isOpenMeshProgressBarVisible = value;
                RaisePropertyChanged(() => IsOpenMeshProgressBarVisible);
            }
        }

        bool isHiresMeshOpened = true;
        /// <summary>
        /// The setter notifies OpenOnlineMeshLabel instead of this property, so bindings to the
        /// label are refreshed.
        /// </summary>
        bool IsHiresMeshOpened
        {
            get { return isHiresMeshOpened; }
            set
            {
                isHiresMeshOpened = value;
                RaisePropertyChanged(() => OpenOnlineMeshLabel);
            }
        }

        bool isCloudButtonVisible = false;
        public bool IsCloudButtonVisible
        {
            get { return isCloudButtonVisible; }
            set
            {
                isCloudButtonVisible = value;
                RaisePropertyChanged(() => IsCloudButtonVisible);
            }
        }

        bool isFullScreenDisplayMode = false;

        public bool IsFullScreenDisplayMode
        {
            get { return isFullScreenDisplayMode; }
            set
            {
                isFullScreenDisplayMode = value;
                RaisePropertyChanged(() => IsFullScreenDisplayMode);
            }
        }

        /// <summary>
        /// Raising the event only when there are subscribers avoids a NullReferenceException when
        /// no view is attached.
        /// </summary>
        public void InvokeShowDialog(DialogType type, object dataContext)
        {
            if (ShowDialog != null)
                ShowDialog(type, dataContext);
        }

        public void InvokeHideDialog(DialogType type)
        {
            if (HideDialog != null)
                HideDialog(type);
        }

        /// <summary>
        /// Exposes the renderer so that views and dialogs can reach it; GenerateGifAnimationAsync
        /// uses it for the native renderer.
        /// </summary>
        public IModelViewer ModelRenderer
        {
            get { return modelViewer; }
        }

        /// <summary>
        /// Toggles the on-screen keyboard based on its current visibility.
        /// </summary>
        public ICommand ChangeKeyboardVisibility
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (systemUtilsService.IsKeyboardVisible)
                        systemUtilsService.HideKeyboard();
                    else
                        systemUtilsService.ShowKeyboard();
                });
            }
        }
        #endregion

		#region Updating license

		/// <summary>
		/// Shows a cancellable progress dialog and starts the license update in parallel. The
		/// service gets the dialog, a callback that opens the profile panel, a callback that opens
		/// the billing page and then closes the dialog, and a cancellation token. If the dialog
		/// closes with a false result, the token is cancelled. The method then returns whatever the
		/// update task returns.
		/// </summary>
		public async Task<bool> UpdateLicense()
		{
			var dialog = new ProgressDialogDisplayItem();
			var cancelSource = new CancellationTokenSource();
			dialog.Update(Resources.Localization.DialogUpdatingTheLicense, Resources.Localization.UpdateLicense, false, true,
				noButtonLabel: Resources.Localization.Cancel);
			InvokeShowDialog(DialogType.ProgressDialog, dialog);

			// Shared with the billing callback so that a dialog the user has already closed is not
			// closed again.
			bool canceled = false;
			Task<bool> updateTask = licenseService.UpdateLicense(dialog, () => OpenProfilePanel(), 
				async () =>
				{
					try
					{
						string url = await networkService.GetBillingUrlAsync();

						webService.OpenWebPage(url);

						if (!canceled) dialog.Close();
					}
					catch (Exception e)
					{
						Mvx.Error("Exception during updating license: {0}", e);
					}
				}, 
				cancelSource.Token);

			// WaitForCloseAsync returning false means the user dismissed the dialog with the
			// cancel button.
			canceled = !(await dialog.WaitForCloseAsync());

			if (canceled)
			{
				analyticsService.TrackEvent(AnalyticsCategory.Licensing, "License update canceled by user");
				cancelSource.Cancel();
			}

			// Even after cancellation the update task is awaited, so the caller gets its final
			// result, or its exception if the task faults.
			return await updateTask;
		}

		#endregion

        #region Loading Model Methods
        /// <summary>
        /// Makes the renderer show exactly newModels. Models already loaded that match one of them
        /// by IsTheSame are kept, the rest are removed, and new ones are loaded. For example, with
        /// A and B loaded and B and C requested, A is removed, B keeps its id, C is loaded, and
        /// loadedModels becomes B and C. The work runs on a thread-pool thread, exceptions are only
        /// logged, and the progress ring is hidden in finally.
        /// </summary>
        public async Task LoadModelsAsync(string modelName, params ModelInfo[] newModels)
        {
            try
            {
                Mvx.Trace("Load models");
                IsProgressRingVisible = true;
                await Task.Run(() => 
				{
					lock (loadedModelsMutex)
					{
						List<LoadedModel> needToStayModels = new List<LoadedModel>();

						foreach (LoadedModel loadedModel in loadedModels)
						{
							
							// Only models whose description matches one of the new ones survive;
							// the rest are freed in the renderer right away.
							if (newModels.Any(m => m.IsTheSame(loadedModel.meshInfo)))
							{
								needToStayModels.Add(loadedModel);
							}
							else
							{
								modelViewer.RemoveModelData(loadedModel.modelId);
							}
						}

						// needToStayModels already holds the kept models, so each requested model
						// is loaded at most once even if it matches a kept one.
						foreach (ModelInfo modelInfo in newModels)
						{
							if (!needToStayModels.Any(m => m.meshInfo.IsTheSame(modelInfo)))
							{
								int modelId = modelViewer.LoadModelData(modelInfo.meshFile, modelInfo.textureFile, modelInfo.isEncrypted);

								// A non-positive id counts as a failed load. The user is alerted,
								// and dismissing the alert navigates back to the gallery.
								if (modelId <= 0)
								{
									Mvx.Error("Couldn't open model in viewer! Model file: {0}, Texture file: {1}"
											, modelInfo.meshFile, modelInfo.textureFile);
									userInteraction.Alert("", () => ShowViewModel<GalleryViewModel>(), 
											Resources.Localization.CouldNotOpenModel, "OK");
								}

								needToStayModels.Add(new LoadedModel { meshInfo = modelInfo, modelId = modelId });
							}
						}

						// The list is replaced as a whole inside the lock, so there is no moment
						// when it is half-built.
						loadedModels = needToStayModels;
					
					}
                    analyticsService.TrackEvent(AnalyticsCategory.ViewerInteraction, "Open model", modelName);
                });
            }
            catch (Exception e)
            {
                 Mvx.Error("Exception during loading models: {0}", e);
            }
            finally
            {
                IsProgressRingVisible = false;
                Mvx.Trace("Finished reloading models!");
            }
        }

        /// <summary>
        /// Builds the list of models currently shown, for export, GIF rendering and email. Where a
        /// model's hair texture was recolored, updatedTextureFile replaces its texture path.
        /// </summary>
        public List<ModelInfo> GetShowedModels()
        {
            List<ModelInfo> showedModels = new List<ModelInfo>();
            foreach (LoadedModel model in loadedModels)
            {
                ModelInfo modelInfo = model.meshInfo;
                if (!string.IsNullOrWhiteSpace(model.updatedTextureFile))
                    modelInfo.textureFile = model.updatedTextureFile;

                showedModels.Add(modelInfo);
            }

            return showedModels;
        }

        /// <summary>
        /// Builds the list of hair choices for a photo bundle and loads the first one. It does
        /// nothing when the hair service is missing. async void: exceptions from the awaited load
        /// are already handled inside LoadModelsAsync.
        /// </summary>
        async void LoadPhotoBundle(int bundleId)
        {
            if (sampleHairService != null)
            {
                List<SelectModelDisplayItem> hairs = new List<SelectModelDisplayItem>();

                ModelInfo mainModel = new ModelInfo {
                    meshFile = BundleFileUtility.GetFile(bundleId, BundleFile.MODEL_PLY),
                    textureFile = BundleFileUtility.GetFile(bundleId, BundleFile.MODEL_TEXTURE),
                    isEncrypted = bundleService.IsBundleEncrypted(bundleId)
                };

                // Falls back to the older texture file name. If neither file exists, the texture
                // is set to null and the head is shown untextured.
                if (!fileStore.Exists(mainModel.textureFile))
                {
                    string oldFile = BundleFileUtility.GetFile(bundleId, BundleFile.MODEL_TEXTURE_OLD);
                    if (fileStore.Exists(oldFile))
                        mainModel.textureFile = oldFile;
                    else
                    {
                        Mvx.Error("Model texture file not found: {0}", mainModel.textureFile);

                        mainModel.textureFile = null;
                    }
                }

                // Each subfolder of the bundle's hair directory is one hair option, in descending
                // path order. The first folder in that order becomes the option loaded initially.
                foreach (string hairFolder in fileStore.GetFoldersIn(BundleFileUtility.GetDirectory(bundleId, BundleDir.HAIRS))
                        .OrderByDescending(s => s))
                {
                    string folderName = Path.GetFileName(hairFolder);
                    string previewImage = BundleFileUtility.GetBundleHairFile(bundleId, folderName, BundleHairFiles.DISPLAY_IMAGE);

                    ModelInfo hairModel = new ModelInfo
                    {
                        meshFile = BundleFileUtility.GetBundleHairFile(bundleId, folderName, BundleHairFiles.MESH),
                        textureFile = BundleFileUtility.GetBundleHairFile(bundleId, folderName, BundleHairFiles.TEXTURE),
                        isEncrypted = true,
                        modelType = ModelContentType.Hair
                    };

                    // Each hair option pairs the shared head model with its own hair mesh, which
                    // is always loaded as encrypted and tagged as Hair so that ChangeHairColor can
                    // find it.
                    hairs.Add(new SelectModelDisplayItem(this, folderName, previewImage, mainModel, hairModel));
                }

                // Adds a head-only option; when there are no hair folders it is hairs[0] and is
                // loaded first.
                hairs.Add(new SelectModelDisplayItem(this, "Bald head", 
                        BundleFileUtility.GetFile(bundleId, BundleFile.DISPLAY_IMAGE3D), mainModel));


                ModelInfo predictedHairModel = new ModelInfo
                {
                    meshFile = BundleFileUtility.GetFile(bundleId, BundleFile.MODEL_HEAD_PLY),
                    textureFile = BundleFileUtility.GetFile(bundleId, BundleFile.MODEL_HEAD_TEXTURE),
                    isEncrypted = bundleService.IsBundleEncrypted(bundleId)
                };

                // The predicted head is offered only when both its mesh and its texture exist. It
                // is a single model, without the main head.
                if (fileStore.Exists(predictedHairModel.meshFile) && fileStore.Exists(predictedHairModel.textureFile))
                    hairs.Add(new SelectModelDisplayItem(this, "Predicted head",
                        BundleFileUtility.GetFile(bundleId, BundleFile.DISPLAY_IMAGE_PREDICTED_HAIR), predictedHairModel));

                
                HairModels = hairs;

                // hairs always has at least the bald head entry, so hairs[0] exists here.
                await LoadModelsAsync(hairs[0].ModelName, hairs[0].Models);
            }
        }

        /// <summary>
        /// Loads the single resolved model. After loading finishes it switches to surface mode when
        /// there is no texture, as with online meshes and failed scans.
        /// </summary>
        void LoadScanBundle(int bundleId, ModelInfo model)
        {
            string previewImage = string.Empty;
            if (bundleId > 0)
                previewImage = BundleFileUtility.GetFile(bundleId, BundleFile.DISPLAY_IMAGE);

            // The continuation runs only after LoadModelsAsync's finally has hidden the progress
            // ring, so the ModelDisplayMode guard does not block the switch.
            LoadModelsAsync("Scan", model)
                .ContinueWith( (t) =>
                {
                    // in case of failed scan, just show untextured version
                    if (string.IsNullOrWhiteSpace(model.textureFile))
                        ModelDisplayMode = ModelMode.Surface;
                });
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Renders the shown models to model.gif in the temp folder, which is emptied first, while
        /// a non-dismissable progress dialog is shown. Returns the file path, or null if any step
        /// throws. The dialog is closed in finally either way.
        /// </summary>
        public async Task<String> GenerateGifAnimationAsync()
        {
            return await Task<String>.Run(() =>
            {
                ProgressDialogDisplayItem dialog = null;
                try
                {
                    dialog = new ProgressDialogDisplayItem()
                    {
                        Title = Resources.Localization.GeneratingGifAnimation,
                        YesButtonEnabled = false,
                        NoButtonEnabled = false,
                    };
                    InvokeShowDialog(DialogType.ProgressDialog, dialog);

                    string gifFolder = fileHelperService.GetTmpFolder();
                    fileStore.EnsureFolderExists(gifFolder);
                    fileStore.CleanDirectory(gifFolder);
                    string outputFile = Path.Combine(gifFolder, @"model.gif");

                    IModelToFileRenderer modelRenderer = Mvx.Resolve<IModelToFileRenderer>();
                    // GetShowedModels gives recolored hair textures, and the native renderer comes
                    // from the live viewer.
                    modelRenderer.RenderGif(GetShowedModels(), outputFile, ModelRenderer.GetNativeRenderer());
                    return outputFile;
                }
                catch (Exception e)
                {
                    Mvx.Trace("Exception during generating gif: {0}", e);
                    return null;
                }
                finally
                {
                    if (dialog != null)
                        dialog.Close();
                }
            });
        }

        /// <summary>
        /// Fire-and-forget: it returns at once and does the archiving on a thread-pool thread. The
        /// dialog closes before the email is sent or the error alert is shown.
        /// </summary>
        public void ShareModelByEmail()
        {
            Task.Run(async () =>
            {
                ProgressDialogDisplayItem dialog = new ProgressDialogDisplayItem()
                {
                    Title = Resources.Localization.Processing,
                    YesButtonEnabled = false,
                    NoButtonEnabled = false
                };

                InvokeShowDialog(DialogType.ProgressDialog, dialog);

                bool succeeded = await emailSharingService.CreateArchiveAsync(GetShowedModels());
                dialog.Close();

                if (succeeded)
                {
                    emailSharingService.SendArchiveByEmail(ModelName);
                    analyticsService.TrackEvent(AnalyticsCategory.Sharing, "Email", "OK");
                }
                else
                {
                    await userInteraction.AlertAsync(Resources.Localization.UnableShareModelByEmail,
                        Resources.Localization.ErrorOccured, "OK");
                    analyticsService.TrackEvent(AnalyticsCategory.Sharing, "Email", "Failed");
                }
            });
        }

        /// <summary>
        /// Recolors the loaded hair model's texture and swaps it in the renderer; it does nothing
        /// when no Hair model is loaded. The hair id is the name of the folder that holds the mesh
        /// file. The original texture, the new RGB bytes and the hair's stored color are passed to
        /// RecolorTexture, which writes the bundle's recolored hair texture file.
        /// </summary>
        public void ChangeHairColor(int colorCodeARGB)
        {
            LoadedModel hairModel = loadedModels.FirstOrDefault(m => m.meshInfo.modelType == ModelContentType.Hair);

            if (hairModel != null)
            {
                // Takes the low 24 bits as R, G, B and drops alpha; the byte casts keep the lowest
                // 8 bits of each shift. For 0xFF102030 this gives 0x10, 0x20 and 0x30.
                byte[] newHairColor = new byte[3] { (byte)(colorCodeARGB >> 16), (byte)(colorCodeARGB >> 8), (byte)(colorCodeARGB >> 0) };

                string currentHairID = Path.GetFileName( Path.GetDirectoryName (hairModel.meshInfo.meshFile));
                
                HairData hairData = sampleHairService.GetHairData(currentHairID);
                string outputFile = BundleFileUtility.GetFile(BundleId, BundleFile.MODEL_RECOLORED_HAIR_TEXTURE);
                ModelSavingMethods.RecolorTexture(outputFile, hairModel.meshInfo.textureFile, newHairColor, hairData.Info.color);

                modelViewer.ChangeModelTexture(hairModel.modelId, outputFile);
                // Recorded so that GetShowedModels and exports use the recolored texture instead
                // of the original.
                hairModel.updatedTextureFile = outputFile;
            }
        }

        #endregion

        #region Localiztion labels
        public String CalculatingHiresMeshLabel
        {
            get
            {
                return Resources.Localization.HiresMeshIsCalculated;
            }
        }

        public String OpenOnlineMeshLabel
        {
            get
            {
                return Resources.Localization.OpenHiresMesh;
            }
        }

        public String StopMeshCalculationButtonLabel
        {
            get
            {
                return Resources.Localization.Cancel;
            }
        }

        public String CloudButtonLabel
        {
            get
            {
                return Resources.Localization.Cloud;
            }
        }

        #endregion

        #region Nitty-griity methods

        /// <summary>
        /// Goes to the gallery with its profile panel open; also passed to the license service as a
        /// callback.
        /// </summary>
        public void OpenProfilePanel()
        {
            ShowViewModel<GalleryViewModel>(new { isProfilePanelOpened = true });		
	    }

        public void OpenPreview(int bundleId)
        {

        }

        public void OpenOnlineMesh(int bundleId)
        {

        }

        /// <summary>
        /// Opens a new viewer for a finished bundle as a final model. If model processing failed,
        /// it shows an alert instead; bundles in any other state are ignored.
        /// </summary>
        public async void OpenFinalModel(DataBundleDisplayItem bundleDisplayItem)
        {
            if (bundleDisplayItem.Bundle.State == BundleState.Finished)
            {
                if (bundleDisplayItem.ModelStatus == ModelStatus.Failed)
                {
                    await userInteraction.AlertAsync(Resources.Localization.DialogModelFailedMessage, Resources.Localization.DialogModelFailedTitle, Resources.Localization.OK);
                }
                else
                {
                    ShowViewModel<ModelViewerViewModel>(new
                        {
                            bundleId = bundleDisplayItem.Bundle.Id,
                            meshType = MeshType.FinalModel
                        });
                }
            }
        }
  
        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool HandleBundleClick(DataBundleDisplayItem bundleDisplayItem)
        {
            return false;
        }

        public void EditModelInfo(int bundleId)
        {
            
        }

        public void OnBundleSideChanged(DataBundleDisplayItem bundleDisplayItem, bool isFrontSideInView)
        {
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Keeps the shown bundle in sync; it runs on a thread-pool thread. Only Update messages
        /// for the current bundle are handled. Other change types for this bundle log a warning,
        /// and messages for other bundles or for samples are ignored.
        /// </summary>
        void OnBundleUpdated(BundleChangedMessage message)
        {
            if (bundle != null && message.BundleId == bundle.Id)
            {
                if (message.ChangingType == BundleChangingType.Update)
                {
                    DataBundle oldBundle = bundle;
                    bundle = bundleService.GetBundle(b => b.Id == message.BundleId);

					ModelName = bundle.Name;
                    BundleDisplayItem.Bundle = bundle;

                    // When the bundle moves from Postprocessing to Idle, the hires mesh button
                    // becomes visible.
                    if (oldBundle.State == BundleState.Postprocessing &&
                        bundle.State == BundleState.Idle)
                    {
                        IsOpenHiresMeshButtonVisible = true;
                    }
                }
                else
                {
                    Mvx.Warning("ModelViewerViewModel.OnBundleUpdated unexpected changing type {0} for bundle {1}", message.ChangingType, message.BundleId);
                }
            }
        }

		/// <summary>
		/// Share menu action. Online meshes get an alert and stop. Partner-shop users with a real
		/// bundle must confirm before the Export panel opens. All others, including samples, get
		/// the SaveAndShare panel.
		/// </summary>
		ICommand ShareCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
					if (IsOnlineMesh)
					{
						await userInteraction.AlertAsync(Resources.Localization.ShareOnlineMeshDialogMessage, Resources.Localization.ShareOnlineMeshDialogCaption, Resources.Localization.OK);
						return;
					}

					if (exportService.IsUserPartnerShop && bundle != null)
					{
						bool shouldContinue = await userInteraction.ConfirmAsync(string.Format(Resources.Localization.ExportWarningMessage, userService.CurrentUser.Email), 
                                                Resources.Localization.ExportTitle, Resources.Localization.Continue, Resources.Localization.Cancel);

						if (shouldContinue) ChangeActivePanel(PanelType.Export);
					}
					else
					{
						ChangeActivePanel(PanelType.SaveAndShare);
					}
				});
			}
		}

		/// <summary>
		/// Business accounts (corporate or individual) must confirm an export warning that shows
		/// their email; everyone else goes straight to the Export panel.
		/// </summary>
		ICommand ExportCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
                    bool shouldContinue = true;

					if (exportService.IsCorporateBusiness || exportService.IsIndividualBusiness)
					{
						shouldContinue = await userInteraction.ConfirmAsync(string.Format(Resources.Localization.ExportWarningMessage, 
                                userService.CurrentUser.Email), Resources.Localization.ExportTitle, Resources.Localization.Continue, 
                                Resources.Localization.Cancel);
					}

					if (shouldContinue) ChangeActivePanel(PanelType.Export);
				});
			}
		}

		/// <summary>
		/// Opens the bundle's print page. Samples have no bundle code, so they get an alert
		/// instead.
		/// </summary>
		ICommand PrintCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
					if (bundle == null)
					{
						await userInteraction.AlertAsync(Resources.Localization.ViewerSamplePrintingIsNotSupported, Resources.Localization.ViewerSamplePrinting, Resources.Localization.OK);

						return;
					}

					string url = await networkService.GetModelPrintUrlAsync(bundle.Code);

					webService.OpenWebPage(url);
					analyticsService.TrackEvent(AnalyticsCategory.LinkClick, "Print");
				});
			}
		}

        /// <summary>
        /// Hides the base ShowViewModel so that every navigation from this screen first shows the
        /// progress ring, which blocks the back command and mode changes, and drops the bundle
        /// subscription so this view model stops reacting to bundle messages.
        /// </summary>
        void ShowViewModel<TViewModel>(object parameter = null) where TViewModel : IMvxViewModel
		{
			IsProgressRingVisible = true;

			if (bundleChangeToken != null)
			{
				messenger.Unsubscribe<BundleChangedMessage>(bundleChangeToken);
                bundleChangeToken = null;
			}

			base.ShowViewModel<TViewModel>(parameter);
		}

		/// <summary>
		/// Uses the export service's label if it is not blank, otherwise the localized default.
		/// Passed as a function so the title is read when the button is drawn.
		/// </summary>
		string ExportButtonLabel()
		{
			string label = Resources.Localization.Export;
			if (!string.IsNullOrWhiteSpace(exportService.ExportButtonLabel)) label = exportService.ExportButtonLabel;

			return label;
		}

		/// <summary>
		/// Maps the mesh type to the files to load. Bundle types use the bundle's file layout and
		/// its encryption flag. Online meshes and samples are always treated as encrypted. Online
		/// meshes have an empty texture. Unknown types log a warning and return an empty ModelInfo.
		/// </summary>
		ModelInfo GetMeshInfo(int bundleId, string sampleModelName, MeshType meshType)
		{
            ModelInfo meshInfo = new ModelInfo();

			switch(meshType)
			{
			case MeshType.FinalModel:
				meshInfo.meshFile = BundleFileUtility.GetFile(bundleId, BundleFile.MODEL_MESH_PLY);
				meshInfo.textureFile = BundleFileUtility.GetFile(bundleId, BundleFile.MODEL_TEXTURE);
                meshInfo.isEncrypted = bundleService.IsBundleEncrypted(bundleId);
				break;
            case MeshType.PhotoFinalModel:
                meshInfo.meshFile = BundleFileUtility.GetFile(bundleId, BundleFile.MODEL_HEAD_PLY);
                meshInfo.textureFile = BundleFileUtility.GetFile(bundleId, BundleFile.MODEL_HEAD_TEXTURE);
                meshInfo.isEncrypted = bundleService.IsBundleEncrypted(bundleId);
                break;
			case MeshType.OnlineMesh:
				meshInfo.meshFile = BundleFileUtility.GetFile(bundleId, BundleFile.ONLINE_MESH);
				meshInfo.textureFile = string.Empty;
                meshInfo.isEncrypted = true;
				break;
			case MeshType.SampleModel:
				meshInfo.meshFile = sampleService.GetSampleMeshFile(sampleModelName);
				meshInfo.textureFile = sampleService.GetSampleTextureFile(sampleModelName);
                meshInfo.isEncrypted = true;
				break;
			default:
				Mvx.Warning("ModelViewerViewModel: can't get info for mesh type: {0}", meshType);
				break;
			}

			return meshInfo;
		}

		/// <summary>
		/// Share is always the first button. The Scanner app adds export and one more button; the
		/// GameAvatar app adds the hair color button. exportButton starts hidden until Init shows
		/// it.
		/// </summary>
		void InitMenuButtons()
		{
            bool isAndroid = false;

			exportButton = new MenuButtonDisplayItem
			{
				TitleFunc = ExportButtonLabel,
				Command = ExportCommand,
				IconName = "Share",
				IsVisible = false
			};

			shareButton = new MenuButtonDisplayItem
			{
				TitleFunc = () => isAndroid ? Resources.Localization.Share : Resources.Localization.ShareAndSave,
				Command = ShareCommand,
				IconName = "Share",
				IsVisible = true
			};

			deleteButton = new MenuButtonDisplayItem
			{
				TitleFunc = () => Resources.Localization.Delete,
				Command = DeleteModelCommand,
				IconName = "Delete",
				IsVisible = true
			};

			MenuButtonDisplayItem propertiesButton = new MenuButtonDisplayItem
			{
				TitleFunc = () => Resources.Localization.Properties,
				Command = ShowModelPropertiesCommand,
				IconName = "Properties",
			};

            MenuButtonDisplayItem hairColorButton = new MenuButtonDisplayItem
            {
                TitleFunc = () => Resources.Localization.HairColor,
                Command = HairColorMenuButtonCommand,
                IconName = "fill_color",
            };

			MenuButtons = new List<MenuButtonDisplayItem>();
			MenuButtons.Add(shareButton);

            if (appInfoService.GetAppType() == ApplicationType.Scanner)
            {
                MenuButtons.Add(exportButton);

                if (isAndroid) MenuButtons.Add(deleteButton);
                else MenuButtons.Add(propertiesButton);
            }

            if (appInfoService.GetAppType() == ApplicationType.GameAvatar)
            {
                MenuButtons.Add(hairColorButton);
            }
		}

		/// <summary>
		/// The first picker opens the palette dialog; the rest are fixed colors. unchecked is
		/// needed because ARGB values with alpha 0xFF are larger than int.MaxValue and become
		/// negative ints.
		/// </summary>
		void InitColorPickers()
		{
			List<ColorPickerDisplayItem> displayItems = new List<ColorPickerDisplayItem>();

			displayItems.Add(new ColorPickerFromPalleteDisplayItem(this, analyticsService));
			displayItems.Add(new ColorPickerDisplayItem(unchecked((int)0xFF090806), this, analyticsService));
			displayItems.Add(new ColorPickerDisplayItem(unchecked((int)0xFF3B3024), this, analyticsService));
			displayItems.Add(new ColorPickerDisplayItem(unchecked((int)0xFF554838), this, analyticsService));
			displayItems.Add(new ColorPickerDisplayItem(unchecked((int)0xFFB89778), this, analyticsService));
			displayItems.Add(new ColorPickerDisplayItem(unchecked((int)0xFF762608), this, analyticsService));

			ColorPickers = displayItems;
		}

        /// <summary>
        /// Unknown is Init's default; GetMeshInfo only warns for it and returns an empty ModelInfo.
        /// </summary>
        public enum MeshType { Unknown, FinalModel, OnlineMesh, SampleModel, PhotoFinalModel }
		#endregion

    }
}
