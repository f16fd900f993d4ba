/*
 * Wraps one DataBundle as a bindable card, exposing its image path, status text, progress flag,
 * labels and commands, and forwarding user actions to the owning view model and the bundle
 * service. Assigning Bundle drives the rest: it may turn the card to its front side, raises change
 * notifications for every property (which also refreshes the context menu and the status label),
 * then recomputes IsInProgress. The final-model command runs a sign-in check and then an
 * authorization check, serialized across all items by a static event, before sending the bundle to
 * render. Selection changes go out through the messenger, and side flips go to the parent view
 * model.
 */
using System;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.File;

using pelvatra.Core.Resources;
using pelvatra.Core.Services;
using pelvatra.Core.Messaging;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Web;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.ViewModels.BaseViewModels;
using pelvatra.UserInteractionPlugin;

namespace pelvatra.Core.ViewModels.DisplayItems
{
	public class DataBundleDisplayItem : MvxNotifyPropertyChanged
	{
		private IDataBundleOwner parentViewModel;

		private IBundleService bundleService;
		private IUserInteraction userInteraction;
		private IAnalyticsService analyticsService;
		private IMvxFileStore fileStore;
		private IUserService userService;
		private IMvxMessenger messenger;

		private DataBundle bundle;

		/// <summary>
		/// True for every bundle state except Idle and Finished; only OnBundleStateChanged sets it.
		/// </summary>
		private bool isInProgress = false;

		private string modelStatusLabel = string.Empty;
		
		private bool isChecked = false;
		/// <summary>
		/// Starts true, so the first assignment of a Finished bundle in the constructor returns
		/// early in the setter without calling the parent.
		/// </summary>
		private bool isFrontSideInView = true;
		private bool isSelectingMode = false;

		public DataBundleDisplayItem(IDataBundleOwner parentViewModel, IBundleService bundleService, DataBundle bundle, IAnalyticsService analyticsService, IUserInteraction userInteraction, IMvxFileStore fileStore, IWebService webService, INetworkService networkService, IUserService userService, IMvxMessenger messenger, IApplicationInfoService appInfoService)
		{
			this.analyticsService = analyticsService;
			this.bundleService = bundleService;

			this.parentViewModel = parentViewModel;
			this.userInteraction = userInteraction;
			this.fileStore = fileStore;
			this.userService = userService;
			this.messenger = messenger;

			// Goes through the property so that progress and status are computed at once;
			// ContextMenu is still null here, which is why RaiseAllPropertiesChanged checks it.
			this.Bundle = bundle;

            ContextMenu = new ModelContextMenuDisplayItem(this, webService, networkService, analyticsService, appInfoService);

			// Property change notifications raised from any thread are dispatched to the UI
			// thread.
			ShouldAlwaysRaiseInpcOnUserInterfaceThread(true);
		}


		public override void RaiseAllPropertiesChanged()
		{
            // Refreshes the context menu and recomputes the status label before the base class
            // raises a change for every property.
            if (ContextMenu != null)
                ContextMenu.RaiseAllPropertiesChanged();
            UpdateModelStatus();
			base.RaiseAllPropertiesChanged ();
		}

		#region Properties

		public DataBundle Bundle 
		{ 
			get
			{
				return bundle;
			}
			set
			{
				// Stays null on the first assignment from the constructor, when there is no
				// previous bundle.
				BundleState? prevState = null;
				if (bundle != null)
					prevState = bundle.State;
				bundle = value;
				// The value must not be null, since its State is read at once; finished bundles
				// are always shown front side.
				if (bundle.State == BundleState.Finished)
					IsFrontSideInView = true;
				RaiseAllPropertiesChanged ();
				OnBundleStateChanged(bundle.State, prevState);
			} 
		}
		
		public string ImageFile
		{
			get
			{
				// Lookup order: for photo bundles the image with hair, then the 3D image, the
				// preview, then the plain image, else empty; for example, a scan bundle with only
				// a preview on disk yields the preview path.
				if (bundle == null)
					return string.Empty;

				string file = string.Empty;
				if (bundle.BundleType == BundleType.PhotoBundle)
				{
					file = BundleFileUtility.GetFile(bundle.Id, BundleFile.DISPLAY_IMAGE_WITH_HAIR);
					if (fileStore.Exists(file))
						return file;
				}

				file = BundleFileUtility.GetFile(bundle.Id, BundleFile.DISPLAY_IMAGE3D);
				if (fileStore.Exists(file))
					return file;

				string imagePreviewFile = BundleFileUtility.GetFile(bundle.Id, BundleFile.DISPLAY_IMAGEPREVIEW);
				if (fileStore.Exists(imagePreviewFile))
					return imagePreviewFile;

				string scanFile = BundleFileUtility.GetFile(bundle.Id, BundleFile.DISPLAY_IMAGE);
				if (fileStore.Exists(scanFile))
					return scanFile;
				
				return string.Empty;			
			}
		}

		public string DisplayStatus
		{
			get
			{
				// Requires a non-null bundle.
				return bundleService.GetDisplayStatus(bundle.State, bundle.ServerState);
			}
		}
        #endregion
        
        #region Commands
        public ICommand PreviewMeshButtonCommand
		{
			get	
			{ 
				// Each get builds a new command instance.
				return new MvxCommand(() => 
				{
					parentViewModel.OpenOnlineMesh(Bundle.Id);
				});
			}
		}

		public ICommand FinalModelButtonCommand
		{
			get	
			{ 
				return new MvxCommand(async () => 
				{ 
					// Only Idle and Finished bundles react; any other state does nothing.
					if (Bundle.State == BundleState.Idle)
					{
                        // The state is moved to Authorization while the checks run and reset to
                        // Idle if they fail.
                        bundleService.UpdateStateAndProgress(Bundle.Id, BundleState.Authorization);
                        bool isAuthorized = await CheckUserStatusAsync();
                        if (!isAuthorized)
						{
							bundleService.UpdateStateAndProgress(Bundle.Id, BundleState.Idle);
							return;
						}

						// The anonymous model count is reduced by one before the render request is
						// sent.
						if (userService.IsUserAnonymous)
							userService.DecreaseModelsForAnonymousAccount(1);
						Mvx.Trace("Send to render for bundle #{0}", Bundle.Id);
						bundleService.SendToRender(Bundle.Id, userService.CurrentUser.Email);
						if (Bundle.BundleType == BundleType.ScanBundle)
							analyticsService.TrackEvent(AnalyticsCategory.CloudProcessing, "Send to render", string.Format("Anonymous: {0}.", userService.IsUserAnonymous));
						else
							analyticsService.TrackEvent(AnalyticsCategory.CloudProcessing, "Send to render", null);
					}
					else if (Bundle.State == BundleState.Finished)
					{
						parentViewModel.OpenFinalModel(this);
					}
				});
			}
		}

		/// <summary>
		/// Shared by every item and created signaled, so only one check sequence runs at a time
		/// across all cards.
		/// </summary>
		private static AutoResetEvent checkUserEvent = new AutoResetEvent(true);

		async Task<bool> CheckUserAuthorizationAsync()
		{
			var updateUserInfoResult = await userService.UpdateUserInfoAsync();
			// Checked in order: unauthorized logs out and offers the profile panel, a failed
			// update shows its error, and an inactive account shows an alert; any of these returns
			// false.
			if (!updateUserInfoResult.IsAuthorized)
			{
                userService.LogOut();
				if (await userInteraction.ConfirmAsync(Localization.BundleUserUnauthorized, Localization.BundleCouldNotStartComputations, Localization.GoToProfile, Localization.NotNow))
					parentViewModel.OpenProfilePanel();
				return false;
			}

			if (!updateUserInfoResult.IsOk)
			{
				await userInteraction.AlertAsync(updateUserInfoResult.ErrorMessage, Localization.BundleCouldNotStartComputations);
				return false;
			}

			if (!userService.IsUserActivated)
			{
				await userInteraction.AlertAsync(Localization.BundleAccountIsNotActivated, Localization.BundleCouldNotStartComputations, Localization.OK);
				return false;
			}

			return true;
		}

		async Task<bool> CheckIfUserIsLoggedInAsync()
		{
			// Both values are read up front because the anonymous count is shown in the dialog
			// below.
			var anonymousModelsCount = userService.CountModelsForAnonymousAccount();
			var canUseAnonymousAccount = userService.CanUseAnonymousAccount();
            
			// A logged-in user who is not anonymous passes without any dialog.
			if (!(!userService.IsLoggedIn || userService.IsUserAnonymous))
				return true;

			if (!canUseAnonymousAccount)
			{
				if (await userInteraction.ConfirmAsync(Localization.BundleNotRegisterAccount, Localization.BundleSignInOrRegisterAccount, Localization.GoToProfile, Localization.NotNow))
					parentViewModel.OpenProfilePanel();
				return false;
			}

			// Choosing Create account opens the profile and aborts; choosing Proceed continues as
			// anonymous.
			if (await userInteraction.ConfirmAsync(string.Format(Localization.DialogProcessWithoutRegistrationDescription, anonymousModelsCount), Localization.DialogProcessWithoutRegistrationTitle, Localization.CreateAccount, Localization.Proceed))
			{
				parentViewModel.OpenProfilePanel();
				return false;
			}

			// Only users who are not logged in at all get an anonymous sign-up; users already
			// signed in anonymously skip it.
			if (!userService.IsLoggedIn)
			{
				var signupAnonymousResult = await userService.SignUpAnonymous();
				if (!signupAnonymousResult.IsOk)
				{
					await userInteraction.AlertAsync(signupAnonymousResult.ErrorMessage, Localization.BundleCouldNotStartComputations);
					return false;
				}
			}
			return true;
		}

		async Task<bool> CheckUserStatusAsync()
		{
			// Runs on a pool thread so that the blocking WaitOne never blocks the UI thread;
			// authorization is checked only after the sign-in check passes.
			return await Task.Run(async () =>
			{
				checkUserEvent.WaitOne();
				bool isAuthorized = await CheckIfUserIsLoggedInAsync();
				if (isAuthorized)
					isAuthorized = await CheckUserAuthorizationAsync();
				checkUserEvent.Set();
				return isAuthorized;
			});
		}

		public ICommand CalculateLocallyCommand
		{
			get	
			{ 
				return new MvxCommand(() => 
				{
					bundleService.CalculateLocally(bundle.Id);
				});
			}
		}


		public ICommand BundleClickCommand
		{
			get	
			{ 
				return new MvxCommand(() => 
				{
					// The parent gets the first chance to handle the click; the card flips only
					// when the parent declines.
					bool isHandled = parentViewModel.HandleBundleClick(this);
					if (!isHandled)
					{
						IsFrontSideInView = !IsFrontSideInView;
					}
				});
			}
		}

        public ICommand BundleRightClickCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // A right click always shows the front side before opening the context menu.
                    IsFrontSideInView = true;
                    ContextMenu.IsContextMenuShown = true;
                });
            }
        }

		public ICommand DeleteModelCommand
		{
			get	
			{ 
				// The delete task is started but not awaited.
				return new MvxCommand(() => bundleService.DeleteBundleAsync(Bundle.Id, true));
			}
		}

		public ICommand EditModelInfoCommand
		{
			get	
			{ 
				return new MvxCommand(() => 
					{
                        ContextMenu.IsContextMenuShown = false;
						parentViewModel.EditModelInfo(Bundle.Id);
					});
			}
		}
		
		public ICommand ViewModelCommand
		{
			get	
			{ 
				return new MvxCommand(() => 
				{ 
					// Finished bundles act as a click; bundles that are neither Deleting nor Idle
					// open the online mesh; Idle and Deleting do nothing.
					if (Bundle.State == BundleState.Finished)
						parentViewModel.HandleBundleClick(this);
					else if (Bundle.State != BundleState.Deleting && Bundle.State != BundleState.Idle)
						parentViewModel.OpenOnlineMesh(Bundle.Id);
				});
			}
		}

		public ICommand OpenOnlineMeshCommand
		{
			get	
			{ 
				return new MvxCommand(() => 
				{
					parentViewModel.OpenOnlineMesh(Bundle.Id);
				});
			}
		}

		public bool BeforeCloudProcessing
		{
			get
			{
				// True only for Idle bundles, before any cloud request.
				return Bundle.State == BundleState.Idle;
			}
		}

		#endregion

		public string LocalCalculationButtonLabel
		{
			get
			{
				return Localization.BundleCalculateLocally;
			}
		}

		public string LocalCalculationLabel
		{
			get
			{
				return Localization.BundleLocalComputationsTip;
			}
		}


		public string OnlineMeshButtonLabel
		{
			get
			{
				return "Online mesh";
			}
		}

		public string PreviewMeshLabel
		{
			get
			{
				return Localization.PreviewMesh;
			}
		}

		public string PreviewMeshTip
		{
			get
			{
				return Localization.PreviewMeshTip;
			}
		}

		public string OpenFinalModelButtonLabel
		{
			get
			{
				return Localization.BundleOpenHiResModel;
			}
		}

		public bool IsInProgress
		{
			get
			{
				return isInProgress;
			}
			private set
			{
				isInProgress = value;
				RaisePropertyChanged (() => IsInProgress);
			}
		}
		
		public string EditModelInfoLabel
		{
			get
			{
				return Localization.EditModelInfo;
			}
		}

		public ModelStatus ModelStatus
		{
			get
			{
				// Finished and computed locally gives HiRes; Finished with server state Completed
				// gives HiRes; other finished bundles give LoRes; every other state gives Idle.
				if (Bundle.State == BundleState.Finished)
				{
					return Bundle.IsComputedLocally ? ModelStatus.HiRes : Bundle.ServerState == BundleServerState.Completed ? ModelStatus.HiRes : ModelStatus.LoRes;
				}
				return ModelStatus.Idle;
			}
		}

		public string ModelStatusLabel
		{
			get
			{
				return modelStatusLabel;
			}
			set
			{
				modelStatusLabel = value;
				RaisePropertyChanged (() => ModelStatusLabel);
			}
		}

		public bool IsChecked
		{
			get
			{
				return isChecked;
			}
			set
			{
				isChecked = value;
				RaisePropertyChanged (() => IsChecked);
				// Publishes on every set, even when the value is unchanged.
				messenger.Publish (new BundleSelectionChangedMessage (this, Bundle.Id, isChecked));
			}
		}

		public bool IsFrontSideInView
		{
			get
			{
				return isFrontSideInView;
			}
			set
			{
				// Equal values return early, so the parent is told only about real flips.
				if (isFrontSideInView == value)
					return;
				
				isFrontSideInView = value;
				RaisePropertyChanged (() => IsFrontSideInView);
				// The parent is called after the new value is stored and raised.
				parentViewModel.OnBundleSideChanged (this, IsFrontSideInView);
			}
		}

		public bool IsSelectingMode
		{
			get
			{
				return isSelectingMode;
			}
			set
			{
				// Raises a change on every set, even when the value is unchanged.
				isSelectingMode = value;
				RaisePropertyChanged (() => IsSelectingMode);
			}
		}

		public string OwnedLabel
		{
			get
			{
				return Localization.ModelIsOwned;
			}
		}

        public ModelContextMenuDisplayItem ContextMenu
        {
            get;
            private set;
        }

		#region Utility methods
		private void OnBundleStateChanged(BundleState state, BundleState? prevState)
		{
			// Only Idle and Finished count as not in progress; every other state turns the flag
			// on.
			if (state == BundleState.Idle || state == BundleState.Finished)
				IsInProgress = false;
			else
				IsInProgress = true;
	
			UpdateModelStatus();
		}

		private void UpdateModelStatus()
		{
			// ModelStatus is computed from the bundle, so the label is refreshed here from its
			// current value; Idle falls through to an empty label.
			switch (ModelStatus)
			{
				case ModelStatus.Failed:
					ModelStatusLabel = Localization.BundleFailed;
				break;
				case ModelStatus.HiRes:
					ModelStatusLabel = Localization.BundleHiRes;
				break;
				case ModelStatus.LoRes:
					ModelStatusLabel = Localization.BundleLoRes;
				break;
				default:
				ModelStatusLabel = string.Empty;
				break;
			}

			// ModelStatus has no setter, so its change is raised explicitly for bindings.
			RaisePropertyChanged (() => ModelStatus);
		}
		#endregion
	}
}
