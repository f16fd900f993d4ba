/*
 * Drives a panel that renders the shown models into a video file, signs the user into a Facebook
 * account and publishes either the video or a GIF link built from it, with a title, description
 * and privacy choice. CheckLoggedInUser restores login state from the cached user's token or the
 * one stored in the user service, and every interactive login writes its token back to that
 * service. Uploads read VideoFilePath, which is set when a render succeeds and emptied again after
 * a successful share. Uploads run as async void methods that report only through a progress dialog
 * the calling command has already shown.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using pelvatra.Core.Graphics;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Media;
using pelvatra.Core.Services.Sharing;
using pelvatra.Core.Services.Sharing.Export;
using pelvatra.UserInteractionPlugin;
using pelvatra.Core.Services.Web;

using Localization=pelvatra.Core.Resources.Localization;

namespace pelvatra.Core.ViewModels.DisplayItems.Panels {
    /// <summary>
    /// Setters raise change notifications so a bound view follows the login state, the visibility
    /// of the share controls and the current video path.
    /// </summary>
    public class FacebookDialogDisplayItem : BasePanelDisplayItem {
        /// <summary>
        /// Checking is set only while CheckLoggedInUser awaits the service. The other two values
        /// follow whether a user object came back.
        /// </summary>
        public enum UserStatuses {
            Checking,
            LoggedIn,
            NotLoggedIn
        }

        private readonly ModelViewerViewModel viewModel;
        private readonly IFileHelperService fileHelperService;
        private readonly IMvxFileStore fileStore;
        private readonly IAnalyticsService analyticsService;
        private readonly IFacebookService facebookService;
        private readonly IUserService userService;
        private readonly IUserInteraction userInteraction;
        private readonly IWebService webService;
        private readonly IBundleService bundleService;
        private readonly IExportService exportService;
        private readonly IImageLoaderService imageLoaderService;

        /// <summary>
        /// Null whenever nobody is signed in. Its Token is reused by later checks and uploads, so
        /// LogOutCommand and failed lookups reset it.
        /// </summary>
        private FacebookUser facebookUser = null;

        /// <summary>
        /// Counter that gives each render its own file name. It only grows, so regenerating never
        /// overwrites the previous file.
        /// </summary>
        private int videoIndex = 0;
        /// <summary>
        /// Stays -1 until UpdateFields supplies a value. It is handed to the export service after a
        /// successful video upload.
        /// </summary>
        private int bundleId = -1;

        private UserStatuses userStatus = UserStatuses.NotLoggedIn;

        private string title = string.Empty;
        private string description = string.Empty;

        /// <summary>
        /// Index into PrivacyModes, cast directly to PrivacyMode at upload. The cast relies on
        /// PrivacyModes listing its entries in the same order as the PrivacyMode values.
        /// </summary>
        private int privacySelectedItem = 0;

        private string userName = string.Empty;
        private string userEmail = string.Empty;
        private string pictureUrl = string.Empty;

        private string videoFilePath = string.Empty;

        private string userPageLink = string.Empty;

        private bool isShareControlsDisplayed = false;

        public FacebookDialogDisplayItem(ModelViewerViewModel viewModel, IFileHelperService fileHelperService, IMvxFileStore fileStore, IAnalyticsService analyticsService, IUserService userService, IUserInteraction userInteraction, IWebService webService, IBundleService bundleService, IExportService exportService) {
            this.viewModel = viewModel;
            this.fileHelperService = fileHelperService;
            this.fileStore = fileStore;
            this.analyticsService = analyticsService;
            this.userService = userService;
            this.userInteraction = userInteraction;
            this.webService = webService;
            this.bundleService = bundleService;
            this.exportService = exportService;

            facebookService = Mvx.Resolve<IFacebookService>();
            imageLoaderService = Mvx.Resolve<IImageLoaderService>();

            // The default PrivacySelectedItem of 0 selects the first entry here, the everyone
            // option.
            PrivacyModes = new string[] {
                Localization.FacebookPrivacyEveryone,
                Localization.FacebookPrivacyFriendsOfFriends,
                Localization.FacebookPrivacyFriends,
                Localization.FacebookPrivacySelf
            };

            // Removes files left by earlier renders whenever a panel is built. A failure is only
            // logged, so construction still completes.
            try {
                fileStore.CleanDirectory(fileHelperService.GetVideoFolder());
            } catch (Exception e) {
                Mvx.Error("Exception during cleaning video folder: {0}", e);
            }
        }

        public UserStatuses UserStatus {
            get { return userStatus; }
            private set {
                userStatus = value;
                RaisePropertyChanged(() => UserStatus);
            }
        }

        public string SharingVideoDescriptionLabel {
            get { return Localization.FacebookShareAsVideoFile; }
        }

        public string SharingGifDescriptionLabel {
            get { return Localization.FacebookShareAsGifFile; }
        }

        public string TitleLabel {
            get { return Localization.FacebookTitle; }
        }

        public string VerifyingAccountLabel {
            get { return Localization.FacebookVerifyingAccount; }
        }

        public string LogInTitle {
            get { return Localization.NotLoggedIn; }
        }

        public string LogInButtonTitle {
            get { return Localization.LogIn; }
        }

        public string LogInWithFacebookButtonTitle {
            get { return Localization.LogInWithFacebook; }
        }

        public string LogOutLabel {
            get { return Localization.LogOut; }
        }

        public string GenerateButtonLabel {
            get { return Localization.FacebookGenerate; }
        }

        public string RegenerateButtonLabel {
            get { return Localization.FacebookRegenerate; }
        }

        public string ShareButtonLabel {
            get { return Localization.Share; }
        }

        public string UploadButtonLabel {
            get { return Localization.FacebookUpload; }
        }

        public string CancelButtonLabel {
            get { return Localization.Cancel; }
        }

        public string Title {
            get { return title; }
            set {
                title = value;
                RaisePropertyChanged(() => Title);
                // IsShareButtonEnabled is derived from Title and has no setter of its own, so it
                // needs a notification whenever Title changes.
                RaisePropertyChanged(() => IsShareButtonEnabled);
            }
        }

        public string DescriptionLabel {
            get { return Localization.Description; }
        }

        public string Description {
            get { return description; }
            set {
                description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// False for null or empty titles. A title of only spaces still enables the button.
        /// </summary>
        public bool IsShareButtonEnabled {
            get { return !string.IsNullOrEmpty(Title); }
        }

        public string PrivacyLabel {
            get { return Localization.FacebookWhoCanSeePublication; }
        }

        public string[] PrivacyModes { get; private set; }

        public int PrivacySelectedItem {
            get { return privacySelectedItem; }
            set {
                privacySelectedItem = value;
                RaisePropertyChanged(() => PrivacySelectedItem);
            }
        }

        public string UserName {
            get { return userName; }
            private set {
                userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        public string UserEmail {
            get { return userEmail; }
            private set {
                userEmail = value;
                RaisePropertyChanged(() => UserEmail);
            }
        }

        public string PictureUrl {
            get { return pictureUrl; }
            private set {
                pictureUrl = value;
                RaisePropertyChanged(() => PictureUrl);
            }
        }

        public string VideoFilePath {
            get { return videoFilePath; }
            set {
                videoFilePath = value;
                RaisePropertyChanged(() => VideoFilePath);
            }
        }

        public string UserPageLink {
            get { return userPageLink; }
            set {
                userPageLink = value;
                RaisePropertyChanged(() => UserPageLink);
            }
        }

        public bool IsShareControlsDisplayed {
            get { return isShareControlsDisplayed; }
            set {
                isShareControlsDisplayed = value;
                RaisePropertyChanged(() => IsShareControlsDisplayed);
            }
        }

        /// <summary>
        /// Callers cannot await the outcome and instead observe it through UserStatus
        /// notifications. The status passes through Checking and ends at LoggedIn or NotLoggedIn.
        /// </summary>
        public async void CheckLoggedInUser() {
            UserStatus = UserStatuses.Checking;

            // A token from a login made earlier in this panel takes priority over the stored one.
            // A null result means the token no longer yields a user.
            facebookUser = await facebookService.GetLoggedInUserAsync(facebookUser != null ? facebookUser.Token : userService.FacebookToken);

            if (facebookUser != null) {
                UserName = facebookUser.Name;
                UserEmail = facebookUser.Email;
                PictureUrl = facebookUser.PictureUrl;
                UserPageLink = facebookUser.Link;
                UserStatus = UserStatuses.LoggedIn;
            } else {
                UserStatus = UserStatuses.NotLoggedIn;
            }
        }

        /// <summary>
        /// Unlike CheckLoggedInUser, a failed login here also clears the stored token and alerts
        /// the user. On success the token is persisted, so a later CheckLoggedInUser can restore
        /// the session.
        /// </summary>
        private async Task LogInAsync() {
            facebookUser = await facebookService.LogInNewUserAsync();
            if (facebookUser != null) {
                UserName = facebookUser.Name;
                UserEmail = facebookUser.Email;
                PictureUrl = facebookUser.PictureUrl;
                UserPageLink = facebookUser.Link;
                UserStatus = UserStatuses.LoggedIn;
                userService.UpdateFacebookToken(facebookUser.Token);
            } else {
                UserStatus = UserStatuses.NotLoggedIn;
                userService.UpdateFacebookToken(string.Empty);
                // Awaited so that callers such as ShareCommand continue only after the user
                // dismisses the alert.
                await userInteraction.AlertAsync(Localization.FacebookCouldNotLogin, Localization.ShareToFacebook, "OK");
            }
        }

        /// <summary>
        /// Rendering runs on a thread-pool task. The method returns the renderer's result, or false
        /// when anything inside throws, including image loading or renderer resolution.
        /// </summary>
        private async Task<bool> GenerateVideoAsync(string videoFolder, string videoFile) {
            try {
                return await Task.Run(() => {
                    ImagePtr logoImage = imageLoaderService.LoadImage(FileNames.GetFile(FileType.LOGO_IMAGE));
                    bool isCommercialModel = viewModel.BundleId > 0 ? bundleService.IsBundleEncrypted(viewModel.BundleId) : true;
                    // The renderer is resolved fresh for each call and disposed by the using block
                    // once rendering returns.
                    using (var renderer = Mvx.Resolve<IModelToFileRenderer>()) {
                        try {
                            return renderer.RenderModelVideo(viewModel.GetShowedModels(), videoFile, logoImage.Data, logoImage.Width, logoImage.Height, viewModel.ModelRenderer.GetNativeRenderer());
                        } finally {
                            imageLoaderService.ReleaseImage(logoImage);
                        }
                    }
                });
            } catch (Exception e) {
                Mvx.Error("Exception during rendering video: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Pre-increments the counter, so the first call yields pelvatra_sharing_1.avi in the given
        /// folder and the next yields pelvatra_sharing_2.avi.
        /// </summary>
        private string GetNextVideoFile(string videoFolder) {
            ++videoIndex;
            return Path.Combine(videoFolder, string.Format("pelvatra_sharing_{0}.avi", videoIndex));
        }

        /// <summary>
        /// Every read of the property builds a new command object. The lambda awaits the login so
        /// its alert path completes in order.
        /// </summary>
        public ICommand LogInCommand {
            get {
                return new MvxCommand(async () => await LogInAsync());
            }
        }

        /// <summary>
        /// Local state and the stored token are cleared before the service signs out, so a
        /// following CheckLoggedInUser falls back to an empty stored token.
        /// </summary>
        public ICommand LogOutCommand {
            get {
                return new MvxCommand(() => {
                    facebookUser = null;
                    UserStatus = UserStatuses.NotLoggedIn;
                    userService.UpdateFacebookToken(string.Empty);
                    facebookService.LogOutUser();
                });
            }
        }

        /// <summary>
        /// The progress dialog is shown before rendering starts. On failure it switches to an error
        /// message and the command waits until the user closes it. On success it closes, and
        /// VideoFilePath points at the new file.
        /// </summary>
        public ICommand GenerateCommand {
            get {
                return new MvxCommand(async () => {
                    ProgressDialogDisplayItem progressDialog = new ProgressDialogDisplayItem {
                        Title = Localization.ShareToFacebook,
                        Description = Localization.FacebookRenderingVideo,
                        YesButtonEnabled = false
                    };
                    viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, progressDialog);

                    string videoFolder = fileHelperService.GetVideoFolder();
                    // Each render gets a fresh name, so older videos stay on disk until the next
                    // panel construction cleans the folder.
                    string videoFile = GetNextVideoFile(videoFolder);
                    bool result = await GenerateVideoAsync(videoFolder, videoFile);
                    if (!result) {
                        progressDialog.Update(Localization.ContactToSupport, Localization.FacebookCouldNotRenderVideo, true, null, null, null);
                        analyticsService.TrackEvent(AnalyticsCategory.Sharing, "Facebook", "Video generation failed");
                        await progressDialog.WaitForCloseAsync();
                    } else {
                        progressDialog.Close();
                        VideoFilePath = videoFile;
                    }
                });
            }
        }

        /// <summary>
        /// Only reveals the upload controls. When nobody is signed in it first offers a login and
        /// shows the controls only if that login produced a user, so declining the prompt leaves
        /// them hidden.
        /// </summary>
        public ICommand ShareCommand {
            get {
                return new MvxCommand(async () => {
                    if (UserStatus != UserStatuses.LoggedIn) {
						bool result = await userInteraction.ConfirmAsync(Localization.FacebookShouldLogIn, Localization.ShareToFacebook, Localization.OK, Localization.Cancel);
                        if (result) {
                            await LogInAsync();
                            IsShareControlsDisplayed = facebookUser != null;
                        }
                    } else {
                        IsShareControlsDisplayed = true;
                    }
                });
            }
        }

        /// <summary>
        /// UserStatus is checked again after the optional login because LogInAsync sets it.
        /// Declining the prompt or a failed login skips the upload entirely.
        /// </summary>
        public ICommand ShareGifCommand {
            get {
                return new MvxCommand(async () => {
                    if (UserStatus != UserStatuses.LoggedIn) {
						bool result = await userInteraction.ConfirmAsync(Localization.FacebookShouldLogIn, Localization.ShareToFacebook, Localization.OK, Localization.Cancel);
                        if (result) {
                            await LogInAsync();
                        }
                    }
                    if (UserStatus == UserStatuses.LoggedIn) {
                        ProgressDialogDisplayItem progressDialog = new ProgressDialogDisplayItem {
                            Title = Localization.ShareToFacebook,
                            Description = Localization.FacebookSharingGif,
                            YesButtonEnabled = false,
                            NoButtonEnabled = false
                        };
                        viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, progressDialog);
                        // Not awaited: the method reports its outcome only through the progress
                        // dialog it receives.
                        UploadGifFileAsync(progressDialog);
                    }
                });
            }
        }

        /// <summary>
        /// The upload yields an identifier, which is formatted into a link and then shared. A blank
        /// identifier counts as failure without attempting the share. Exceptions are caught here
        /// because an async void method has no caller to receive them.
        /// </summary>
        private async void UploadGifFileAsync(ProgressDialogDisplayItem progressDialog) {
            try {
                bool success = false;

                string guid = await facebookService.UploadGifFileAsync(VideoFilePath);
                if (!string.IsNullOrWhiteSpace(guid)) {
                    string url = string.Format("http://i.giphy.com/{0}.gif", guid);
                    success = await facebookService.TryShareLinkAsync(url);
                }

                if (success) {
                    progressDialog.Update(Localization.FacebookSharingComplete, null, true, false, Localization.OK, null);
                    analyticsService.TrackEvent(AnalyticsCategory.Sharing, "Facebook", "OK");
                    // On success the active panel is set to the sharing panel type, the controls
                    // are hidden and the path is cleared, so another share needs a new render.
                    viewModel.ChangeActivePanel(ModelViewerViewModel.PanelType.ShareToFacebook);
                    IsShareControlsDisplayed = false;
                    VideoFilePath = string.Empty;
                } else {
                    progressDialog.Update(Localization.FacebookSharingFailed, Localization.FacebookCouldNotShare, true, false, Localization.OK, null);
                    analyticsService.TrackEvent(AnalyticsCategory.Sharing, "Facebook", "Failed");
                }
            } catch (Exception e) {
                Mvx.Error("Exception: {0}", e);
                progressDialog.Update(Localization.FacebookSharingFailed, Localization.FacebookCouldNotShare, true, false, Localization.OK, null);
                analyticsService.TrackEvent(AnalyticsCategory.Sharing, "Facebook", "Failed");
            }
        }

        /// <summary>
        /// The cached user is re-validated first, and a null result from that check falls into the
        /// login prompt. If there is still no user after the prompt, the status and controls are
        /// reset and nothing is uploaded.
        /// </summary>
        public ICommand UploadCommand {
            get {
                return new MvxCommand(async () => {
                    if (facebookUser != null) {
                        facebookUser = await facebookService.GetLoggedInUserAsync(facebookUser.Token);
                    }
                    if (facebookUser == null) {
						bool result = await userInteraction.ConfirmAsync(Localization.FacebookShouldLogIn, Localization.ShareToFacebook, Localization.OK, Localization.Cancel);
                        if (result) {
                            await LogInAsync();
                        }

                        if (facebookUser == null) {
                            UserStatus = UserStatuses.NotLoggedIn;
                            IsShareControlsDisplayed = false;
                            return;
                        }
                    }

                    // A false result from WaitForCloseAsync cancels the running upload through
                    // this source.
                    CancellationTokenSource cancelSource = new CancellationTokenSource();
                    ProgressDialogDisplayItem progressDialog = new ProgressDialogDisplayItem {
                        Title = Localization.ShareToFacebook,
                        Description = Localization.FacebookSharingVideo,
                        YesButtonEnabled = false,
                        NoButtonEnabled = true,
                        NoButtonLabel = Localization.Cancel
                    };
                    viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, progressDialog);
                    // Started without awaiting, so this command can wait on the dialog at the same
                    // time as the upload runs.
                    UploadVideoAsync(progressDialog, cancelSource.Token);
                    bool progressResult = await progressDialog.WaitForCloseAsync();
                    if (!progressResult) {
                        cancelSource.Cancel();
                    }
                });
            }
        }

        private async void UploadVideoAsync(ProgressDialogDisplayItem progressDialog, CancellationToken cancelToken) {
            try {
                // Title and Description are read at upload time, so edits made after generating
                // the video are included.
                bool success = await facebookService.TryShareModelAsync(facebookUser.Token, VideoFilePath, Title, Description, (PrivacyMode)PrivacySelectedItem, cancelToken);
                if (success) {
                    progressDialog.Update(Localization.FacebookSharingComplete, null, true, false, Localization.OK, null);
                    analyticsService.TrackEvent(AnalyticsCategory.Sharing, "Facebook", "OK");
                    viewModel.ChangeActivePanel(ModelViewerViewModel.PanelType.ShareToFacebook);
                    IsShareControlsDisplayed = false;
					VideoFilePath = string.Empty;
					// bundleId is the value last given to UpdateFields, or -1 if it was never
					// called.
					exportService.ExportBundleForNonCommercial(bundleId);
                } else {
                    // A false result after cancellation is treated as the user's own choice, so no
                    // failure message or analytics event is produced.
                    if (!cancelToken.IsCancellationRequested) {
                        progressDialog.Update(Localization.FacebookSharingFailed, Localization.FacebookCouldNotShare, true, false, Localization.OK, null);
                        analyticsService.TrackEvent(AnalyticsCategory.Sharing, "Facebook", "Failed");
                    }
                }
            } catch (Exception e) {
                Mvx.Error("Exception: {0}", e);
                progressDialog.Update(Localization.FacebookSharingFailed, Localization.FacebookCouldNotShare, true, false, Localization.OK, null);
                analyticsService.TrackEvent(AnalyticsCategory.Sharing, "Facebook", "Failed");
            }
        }

        /// <summary>
        /// Hides the share controls but keeps VideoFilePath, so sharing can resume without
        /// rendering again.
        /// </summary>
        public ICommand CancelCommand {
            get {
                return new MvxCommand(() => {
                    IsShareControlsDisplayed = false;
                });
            }
        }

        public ICommand OpenUserPageCommand {
            get {
                // Opens the link from the last successful login or check. The link is empty before
                // either has happened.
                return new MvxCommand(() => webService.OpenWebPage(UserPageLink));
            }
        }

        /// <summary>
        /// Overwrites any user edits with the model's values. Setting Title also refreshes
        /// IsShareButtonEnabled.
        /// </summary>
        public void UpdateFields(int bundleId, string modelName, string modelDescription) {
            this.bundleId = bundleId;
            Title = modelName;
            Description = modelDescription;
        }
    }
}
