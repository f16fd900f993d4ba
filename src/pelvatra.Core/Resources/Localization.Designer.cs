namespace pelvatra.Core.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Localization {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localization() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("pelvatra.Core.Resources.Localization", global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(Localization)).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Accept {
            get {
                return ResourceManager.GetString("Accept", resourceCulture);
            }
        }
        
        public static string AddScan {
            get {
                return ResourceManager.GetString("AddScan", resourceCulture);
            }
        }
        
        public static string AllDataWillBeLost {
            get {
                return ResourceManager.GetString("AllDataWillBeLost", resourceCulture);
            }
        }
        
        public static string AlreadyHaveAccount {
            get {
                return ResourceManager.GetString("AlreadyHaveAccount", resourceCulture);
            }
        }
        
        public static string AppIsTryingToRecover {
            get {
                return ResourceManager.GetString("AppIsTryingToRecover", resourceCulture);
            }
        }
        
        public static string Apply {
            get {
                return ResourceManager.GetString("Apply", resourceCulture);
            }
        }
        
        public static string AreYouSureWantToQuit {
            get {
                return ResourceManager.GetString("AreYouSureWantToQuit", resourceCulture);
            }
        }
        
        public static string BundleAccountIsNotActivated {
            get {
                return ResourceManager.GetString("BundleAccountIsNotActivated", resourceCulture);
            }
        }
        
        public static string BundleCalculateLocally {
            get {
                return ResourceManager.GetString("BundleCalculateLocally", resourceCulture);
            }
        }
        
        public static string BundleCloudProcessingTip {
            get {
                return ResourceManager.GetString("BundleCloudProcessingTip", resourceCulture);
            }
        }
        
        public static string BundleCouldNotStartComputations {
            get {
                return ResourceManager.GetString("BundleCouldNotStartComputations", resourceCulture);
            }
        }
        
        public static string BundleFailed {
            get {
                return ResourceManager.GetString("BundleFailed", resourceCulture);
            }
        }
        
        public static string BundleHiRes {
            get {
                return ResourceManager.GetString("BundleHiRes", resourceCulture);
            }
        }
        
        public static string BundleHiResModel {
            get {
                return ResourceManager.GetString("BundleHiResModel", resourceCulture);
            }
        }
        
        public static string BundleLocalComputationsTip {
            get {
                return ResourceManager.GetString("BundleLocalComputationsTip", resourceCulture);
            }
        }
        
        public static string BundleLoRes {
            get {
                return ResourceManager.GetString("BundleLoRes", resourceCulture);
            }
        }
        
        public static string BundleLoResPreview {
            get {
                return ResourceManager.GetString("BundleLoResPreview", resourceCulture);
            }
        }
        
        public static string BundleNotRegisterAccount {
            get {
                return ResourceManager.GetString("BundleNotRegisterAccount", resourceCulture);
            }
        }
        
        public static string BundleOpenHiResModel {
            get {
                return ResourceManager.GetString("BundleOpenHiResModel", resourceCulture);
            }
        }
        
        public static string BundleSendToCloud {
            get {
                return ResourceManager.GetString("BundleSendToCloud", resourceCulture);
            }
        }
        
        public static string BundleSignInOrRegisterAccount {
            get {
                return ResourceManager.GetString("BundleSignInOrRegisterAccount", resourceCulture);
            }
        }
        
        public static string BundleStateAuthorization {
            get {
                return ResourceManager.GetString("BundleStateAuthorization", resourceCulture);
            }
        }
        
        public static string BundleStateCompleted {
            get {
                return ResourceManager.GetString("BundleStateCompleted", resourceCulture);
            }
        }
        
        public static string BundleStateCompressing {
            get {
                return ResourceManager.GetString("BundleStateCompressing", resourceCulture);
            }
        }
        
        public static string BundleStateComputing {
            get {
                return ResourceManager.GetString("BundleStateComputing", resourceCulture);
            }
        }
        
        public static string BundleStateDecompressing {
            get {
                return ResourceManager.GetString("BundleStateDecompressing", resourceCulture);
            }
        }
        
        public static string BundleStateDeleting {
            get {
                return ResourceManager.GetString("BundleStateDeleting", resourceCulture);
            }
        }
        
        public static string BundleStateDownloading {
            get {
                return ResourceManager.GetString("BundleStateDownloading", resourceCulture);
            }
        }
        
        public static string BundleStateFailed {
            get {
                return ResourceManager.GetString("BundleStateFailed", resourceCulture);
            }
        }
        
        public static string BundleStateIdle {
            get {
                return ResourceManager.GetString("BundleStateIdle", resourceCulture);
            }
        }
        
        public static string BundleStateLocalCalculation {
            get {
                return ResourceManager.GetString("BundleStateLocalCalculation", resourceCulture);
            }
        }
        
        public static string BundleStatePending {
            get {
                return ResourceManager.GetString("BundleStatePending", resourceCulture);
            }
        }
        
        public static string BundleStatePostprocessing {
            get {
                return ResourceManager.GetString("BundleStatePostprocessing", resourceCulture);
            }
        }
        
        public static string BundleStateQueued {
            get {
                return ResourceManager.GetString("BundleStateQueued", resourceCulture);
            }
        }
        
        public static string BundleStateRegistering {
            get {
                return ResourceManager.GetString("BundleStateRegistering", resourceCulture);
            }
        }
        
        public static string BundleStateSending {
            get {
                return ResourceManager.GetString("BundleStateSending", resourceCulture);
            }
        }
        
        public static string BundleStateTimedOut {
            get {
                return ResourceManager.GetString("BundleStateTimedOut", resourceCulture);
            }
        }
        
        public static string BundleStateThumbnailing {
            get {
                return ResourceManager.GetString("BundleStateThumbnailing", resourceCulture);
            }
        }
        
        public static string BundleStateUnknown {
            get {
                return ResourceManager.GetString("BundleStateUnknown", resourceCulture);
            }
        }
        
        public static string BundleStateUploading {
            get {
                return ResourceManager.GetString("BundleStateUploading", resourceCulture);
            }
        }
        
        public static string BundleUserUnauthorized {
            get {
                return ResourceManager.GetString("BundleUserUnauthorized", resourceCulture);
            }
        }
        
        public static string BuyALicense {
            get {
                return ResourceManager.GetString("BuyALicense", resourceCulture);
            }
        }
        
        public static string CameraInitializationError {
            get {
                return ResourceManager.GetString("CameraInitializationError", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string ChangePassword {
            get {
                return ResourceManager.GetString("ChangePassword", resourceCulture);
            }
        }
        
        public static string ChangeServer {
            get {
                return ResourceManager.GetString("ChangeServer", resourceCulture);
            }
        }
        
        public static string Cloud {
            get {
                return ResourceManager.GetString("Cloud", resourceCulture);
            }
        }
        
        public static string ContactToSupport {
            get {
                return ResourceManager.GetString("ContactToSupport", resourceCulture);
            }
        }
        
        public static string Continue {
            get {
                return ResourceManager.GetString("Continue", resourceCulture);
            }
        }
        
        public static string ContinueScanning {
            get {
                return ResourceManager.GetString("ContinueScanning", resourceCulture);
            }
        }
        
        public static string ContinueWithoutFace {
            get {
                return ResourceManager.GetString("ContinueWithoutFace", resourceCulture);
            }
        }
        
        public static string CopyToClipboard {
            get {
                return ResourceManager.GetString("CopyToClipboard", resourceCulture);
            }
        }
        
        public static string CouldNotMoveModels {
            get {
                return ResourceManager.GetString("CouldNotMoveModels", resourceCulture);
            }
        }
        
        public static string CouldNotOpenModel {
            get {
                return ResourceManager.GetString("CouldNotOpenModel", resourceCulture);
            }
        }
        
        public static string CreateAccount {
            get {
                return ResourceManager.GetString("CreateAccount", resourceCulture);
            }
        }
        
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        public static string DialogAnotherModelBeingProcessedNow {
            get {
                return ResourceManager.GetString("DialogAnotherModelBeingProcessedNow", resourceCulture);
            }
        }
        
        public static string DialogComplete {
            get {
                return ResourceManager.GetString("DialogComplete", resourceCulture);
            }
        }
        
        public static string DialogDeleteModelMessage {
            get {
                return ResourceManager.GetString("DialogDeleteModelMessage", resourceCulture);
            }
        }
        
        public static string DialogDeleteModelTitle {
            get {
                return ResourceManager.GetString("DialogDeleteModelTitle", resourceCulture);
            }
        }
        
        public static string DialogErrorDuringLicenseUpdate {
            get {
                return ResourceManager.GetString("DialogErrorDuringLicenseUpdate", resourceCulture);
            }
        }
        
        public static string DialogFreeExports {
            get {
                return ResourceManager.GetString("DialogFreeExports", resourceCulture);
            }
        }
        
        public static string DialogInvalidLicense {
            get {
                return ResourceManager.GetString("DialogInvalidLicense", resourceCulture);
            }
        }
        
        public static string DialogLicenseUpdated {
            get {
                return ResourceManager.GetString("DialogLicenseUpdated", resourceCulture);
            }
        }
        
        public static string DialogModelFailedMessage {
            get {
                return ResourceManager.GetString("DialogModelFailedMessage", resourceCulture);
            }
        }
        
        public static string DialogModelFailedTitle {
            get {
                return ResourceManager.GetString("DialogModelFailedTitle", resourceCulture);
            }
        }
        
        public static string DialogMoveModelsDescription {
            get {
                return ResourceManager.GetString("DialogMoveModelsDescription", resourceCulture);
            }
        }
        
        public static string DialogMoveModelsTitle {
            get {
                return ResourceManager.GetString("DialogMoveModelsTitle", resourceCulture);
            }
        }
        
        public static string DialogNeedBeSignedIn {
            get {
                return ResourceManager.GetString("DialogNeedBeSignedIn", resourceCulture);
            }
        }
        
        public static string DialogNeedConnectScannerToUpdateLicense {
            get {
                return ResourceManager.GetString("DialogNeedConnectScannerToUpdateLicense", resourceCulture);
            }
        }
        
        public static string DialogNeedLicenseToProceed {
            get {
                return ResourceManager.GetString("DialogNeedLicenseToProceed", resourceCulture);
            }
        }
        
        public static string DialogNoConnection {
            get {
                return ResourceManager.GetString("DialogNoConnection", resourceCulture);
            }
        }
        
        public static string DialogNoFreeModelExportsAreAvailable {
            get {
                return ResourceManager.GetString("DialogNoFreeModelExportsAreAvailable", resourceCulture);
            }
        }
        
        public static string DialogNoFreeSpaceDescription {
            get {
                return ResourceManager.GetString("DialogNoFreeSpaceDescription", resourceCulture);
            }
        }
        
        public static string DialogNoFreeSpaceTitle {
            get {
                return ResourceManager.GetString("DialogNoFreeSpaceTitle", resourceCulture);
            }
        }
        
        public static string DialogNoRamDescription {
            get {
                return ResourceManager.GetString("DialogNoRamDescription", resourceCulture);
            }
        }
        
        public static string DialogNoRamTitle {
            get {
                return ResourceManager.GetString("DialogNoRamTitle", resourceCulture);
            }
        }
        
        public static string DialogNotPossibleDownloadWithoutInternet {
            get {
                return ResourceManager.GetString("DialogNotPossibleDownloadWithoutInternet", resourceCulture);
            }
        }
        
        public static string DialogPlatformCameraInitializationMessage {
            get {
                return ResourceManager.GetString("DialogPlatformCameraInitializationMessage", resourceCulture);
            }
        }
        
        public static string DialogPlatformCameraInitializationTitle {
            get {
                return ResourceManager.GetString("DialogPlatformCameraInitializationTitle", resourceCulture);
            }
        }
        
        public static string DialogPleaseWaitUntilFinishedCalculating {
            get {
                return ResourceManager.GetString("DialogPleaseWaitUntilFinishedCalculating", resourceCulture);
            }
        }
        
        public static string DialogPreviewInProgressMessage {
            get {
                return ResourceManager.GetString("DialogPreviewInProgressMessage", resourceCulture);
            }
        }
        
        public static string DialogPreviewInProgressTitle {
            get {
                return ResourceManager.GetString("DialogPreviewInProgressTitle", resourceCulture);
            }
        }
        
        public static string DialogProcessWithoutRegistrationDescription {
            get {
                return ResourceManager.GetString("DialogProcessWithoutRegistrationDescription", resourceCulture);
            }
        }
        
        public static string DialogProcessWithoutRegistrationTitle {
            get {
                return ResourceManager.GetString("DialogProcessWithoutRegistrationTitle", resourceCulture);
            }
        }
        
        public static string DialogSendToCloudTitle {
            get {
                return ResourceManager.GetString("DialogSendToCloudTitle", resourceCulture);
            }
        }
        
        public static string DialogSuccess {
            get {
                return ResourceManager.GetString("DialogSuccess", resourceCulture);
            }
        }
        
        public static string DialogUnableUpdateTheLicense {
            get {
                return ResourceManager.GetString("DialogUnableUpdateTheLicense", resourceCulture);
            }
        }
        
        public static string DialogUpdateLicense {
            get {
                return ResourceManager.GetString("DialogUpdateLicense", resourceCulture);
            }
        }
        
        public static string DialogUpdatingTheLicense {
            get {
                return ResourceManager.GetString("DialogUpdatingTheLicense", resourceCulture);
            }
        }
        
        public static string DialogYouHaveFreeExportsLeft {
            get {
                return ResourceManager.GetString("DialogYouHaveFreeExportsLeft", resourceCulture);
            }
        }
        
        public static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        public static string DoNotAskAgain {
            get {
                return ResourceManager.GetString("DoNotAskAgain", resourceCulture);
            }
        }
        
        public static string DontHaveAccount {
            get {
                return ResourceManager.GetString("DontHaveAccount", resourceCulture);
            }
        }
        
        public static string DownloadingNewVersion {
            get {
                return ResourceManager.GetString("DownloadingNewVersion", resourceCulture);
            }
        }
        
        public static string DoYouAcceptLicense {
            get {
                return ResourceManager.GetString("DoYouAcceptLicense", resourceCulture);
            }
        }
        
        public static string EditModelInfo {
            get {
                return ResourceManager.GetString("EditModelInfo", resourceCulture);
            }
        }
        
        public static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        public static string EmailTo {
            get {
                return ResourceManager.GetString("EmailTo", resourceCulture);
            }
        }
        
        public static string EnterYour {
            get {
                return ResourceManager.GetString("EnterYour", resourceCulture);
            }
        }
        
        public static string ErrorOccured {
            get {
                return ResourceManager.GetString("ErrorOccured", resourceCulture);
            }
        }
        
        public static string ExploreProfileOptions {
            get {
                return ResourceManager.GetString("ExploreProfileOptions", resourceCulture);
            }
        }
        
        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        public static string ExportCheckSubscription {
            get {
                return ResourceManager.GetString("ExportCheckSubscription", resourceCulture);
            }
        }
        
        public static string ExportComplete {
            get {
                return ResourceManager.GetString("ExportComplete", resourceCulture);
            }
        }
        
        public static string ExportError {
            get {
                return ResourceManager.GetString("ExportError", resourceCulture);
            }
        }
        
        public static string ExportInProgress {
            get {
                return ResourceManager.GetString("ExportInProgress", resourceCulture);
            }
        }
        
        public static string ExportTitle {
            get {
                return ResourceManager.GetString("ExportTitle", resourceCulture);
            }
        }
        
        public static string ExportToEmail {
            get {
                return ResourceManager.GetString("ExportToEmail", resourceCulture);
            }
        }
        
        public static string ExportType {
            get {
                return ResourceManager.GetString("ExportType", resourceCulture);
            }
        }
        
        public static string ExportWarningMessage {
            get {
                return ResourceManager.GetString("ExportWarningMessage", resourceCulture);
            }
        }
        
        public static string FacebookCouldNotLogin {
            get {
                return ResourceManager.GetString("FacebookCouldNotLogin", resourceCulture);
            }
        }
        
        public static string FacebookCouldNotObtainCredentials {
            get {
                return ResourceManager.GetString("FacebookCouldNotObtainCredentials", resourceCulture);
            }
        }
        
        public static string FacebookCouldNotRenderVideo {
            get {
                return ResourceManager.GetString("FacebookCouldNotRenderVideo", resourceCulture);
            }
        }
        
        public static string FacebookCouldNotShare {
            get {
                return ResourceManager.GetString("FacebookCouldNotShare", resourceCulture);
            }
        }
        
        public static string FacebookGenerate {
            get {
                return ResourceManager.GetString("FacebookGenerate", resourceCulture);
            }
        }
        
        public static string FacebookPrivacyEveryone {
            get {
                return ResourceManager.GetString("FacebookPrivacyEveryone", resourceCulture);
            }
        }
        
        public static string FacebookPrivacyFriends {
            get {
                return ResourceManager.GetString("FacebookPrivacyFriends", resourceCulture);
            }
        }
        
        public static string FacebookPrivacyFriendsOfFriends {
            get {
                return ResourceManager.GetString("FacebookPrivacyFriendsOfFriends", resourceCulture);
            }
        }
        
        public static string FacebookPrivacySelf {
            get {
                return ResourceManager.GetString("FacebookPrivacySelf", resourceCulture);
            }
        }
        
        public static string FacebookRegenerate {
            get {
                return ResourceManager.GetString("FacebookRegenerate", resourceCulture);
            }
        }
        
        public static string FacebookRenderingVideo {
            get {
                return ResourceManager.GetString("FacebookRenderingVideo", resourceCulture);
            }
        }
        
        public static string FacebookShareAsGifFile {
            get {
                return ResourceManager.GetString("FacebookShareAsGifFile", resourceCulture);
            }
        }
        
        public static string FacebookShareAsVideoFile {
            get {
                return ResourceManager.GetString("FacebookShareAsVideoFile", resourceCulture);
            }
        }
        
        public static string FacebookSharingComplete {
            get {
                return ResourceManager.GetString("FacebookSharingComplete", resourceCulture);
            }
        }
        
        public static string FacebookSharingFailed {
            get {
                return ResourceManager.GetString("FacebookSharingFailed", resourceCulture);
            }
        }
        
        public static string FacebookSharingGif {
            get {
                return ResourceManager.GetString("FacebookSharingGif", resourceCulture);
            }
        }
        
        public static string FacebookSharingVideo {
            get {
                return ResourceManager.GetString("FacebookSharingVideo", resourceCulture);
            }
        }
        
        public static string FacebookShouldLogIn {
            get {
                return ResourceManager.GetString("FacebookShouldLogIn", resourceCulture);
            }
        }
        
        public static string FacebookTitle {
            get {
                return ResourceManager.GetString("FacebookTitle", resourceCulture);
            }
        }
        
        public static string FacebookUpload {
            get {
                return ResourceManager.GetString("FacebookUpload", resourceCulture);
            }
        }
        
        public static string FacebookUser {
            get {
                return ResourceManager.GetString("FacebookUser", resourceCulture);
            }
        }
        
        public static string FacebookVerifyingAccount {
            get {
                return ResourceManager.GetString("FacebookVerifyingAccount", resourceCulture);
            }
        }
        
        public static string FacebookWhoCanSeePublication {
            get {
                return ResourceManager.GetString("FacebookWhoCanSeePublication", resourceCulture);
            }
        }
        
        public static string FacebookWouldYouLikeShare {
            get {
                return ResourceManager.GetString("FacebookWouldYouLikeShare", resourceCulture);
            }
        }
        
        public static string FaceNotFoundMessage {
            get {
                return ResourceManager.GetString("FaceNotFoundMessage", resourceCulture);
            }
        }
        
        public static string FaceNotFoundTitle {
            get {
                return ResourceManager.GetString("FaceNotFoundTitle", resourceCulture);
            }
        }
        
        public static string FreeExportLimitReached {
            get {
                return ResourceManager.GetString("FreeExportLimitReached", resourceCulture);
            }
        }
        
        public static string Gallery {
            get {
                return ResourceManager.GetString("Gallery", resourceCulture);
            }
        }
        
        public static string GalleryBustVideo {
            get {
                return ResourceManager.GetString("GalleryBustVideo", resourceCulture);
            }
        }
        
        public static string GalleryFirstScanPart1 {
            get {
                return ResourceManager.GetString("GalleryFirstScanPart1", resourceCulture);
            }
        }
        
        public static string GalleryFirstScanPart2 {
            get {
                return ResourceManager.GetString("GalleryFirstScanPart2", resourceCulture);
            }
        }
        
        public static string GalleryFullBodyVideo {
            get {
                return ResourceManager.GetString("GalleryFullBodyVideo", resourceCulture);
            }
        }
        
        public static string GalleryIntroLine1 {
            get {
                return ResourceManager.GetString("GalleryIntroLine1", resourceCulture);
            }
        }
        
        public static string GalleryIntroLine2 {
            get {
                return ResourceManager.GetString("GalleryIntroLine2", resourceCulture);
            }
        }
        
        public static string GalleryIntroLine3 {
            get {
                return ResourceManager.GetString("GalleryIntroLine3", resourceCulture);
            }
        }
        
        public static string GalleryIntroLine4 {
            get {
                return ResourceManager.GetString("GalleryIntroLine4", resourceCulture);
            }
        }
        
        public static string GalleryMyModels {
            get {
                return ResourceManager.GetString("GalleryMyModels", resourceCulture);
            }
        }
        
        public static string GalleryNewScanButton {
            get {
                return ResourceManager.GetString("GalleryNewScanButton", resourceCulture);
            }
        }
        
        public static string GallerySamples {
            get {
                return ResourceManager.GetString("GallerySamples", resourceCulture);
            }
        }

        public static string GeneratingGifAnimation {
            get {
                return ResourceManager.GetString("GeneratingGifAnimation", resourceCulture);
            }
        }

        public static string GoBack {
            get {
                return ResourceManager.GetString("GoBack", resourceCulture);
            }
        }
        
        public static string GoToCloud {
            get {
                return ResourceManager.GetString("GoToCloud", resourceCulture);
            }
        }
        
        public static string GoToProfile {
            get {
                return ResourceManager.GetString("GoToProfile", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel1 {
            get {
                return ResourceManager.GetString("GuiGuideLabel1", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel10 {
            get {
                return ResourceManager.GetString("GuiGuideLabel10", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel11 {
            get {
                return ResourceManager.GetString("GuiGuideLabel11", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel12 {
            get {
                return ResourceManager.GetString("GuiGuideLabel12", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel2 {
            get {
                return ResourceManager.GetString("GuiGuideLabel2", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel3 {
            get {
                return ResourceManager.GetString("GuiGuideLabel3", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel4 {
            get {
                return ResourceManager.GetString("GuiGuideLabel4", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel5 {
            get {
                return ResourceManager.GetString("GuiGuideLabel5", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel6 {
            get {
                return ResourceManager.GetString("GuiGuideLabel6", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel7 {
            get {
                return ResourceManager.GetString("GuiGuideLabel7", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel8 {
            get {
                return ResourceManager.GetString("GuiGuideLabel8", resourceCulture);
            }
        }
        
        public static string GuiGuideLabel9 {
            get {
                return ResourceManager.GetString("GuiGuideLabel9", resourceCulture);
            }
        }
        
        public static string HairColor {
            get {
                return ResourceManager.GetString("HairColor", resourceCulture);
            }
        }
        
        public static string HardwareNotSupported {
            get {
                return ResourceManager.GetString("HardwareNotSupported", resourceCulture);
            }
        }
        
        public static string HaveAccount {
            get {
                return ResourceManager.GetString("HaveAccount", resourceCulture);
            }
        }
        
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        public static string HelpAppInterfaceGuide {
            get {
                return ResourceManager.GetString("HelpAppInterfaceGuide", resourceCulture);
            }
        }
        
        public static string HelpGuiTab1 {
            get {
                return ResourceManager.GetString("HelpGuiTab1", resourceCulture);
            }
        }
        
        public static string HelpGuiTab2 {
            get {
                return ResourceManager.GetString("HelpGuiTab2", resourceCulture);
            }
        }
        
        public static string HelpGuiTab3 {
            get {
                return ResourceManager.GetString("HelpGuiTab3", resourceCulture);
            }
        }

        public static string HelpHowToScan {
            get {
                return ResourceManager.GetString("HelpHowToScan", resourceCulture);
            }
        }

        public static string HelpHowToScanBust {
            get {
                return ResourceManager.GetString("HelpHowToScanBust", resourceCulture);
            }
        }
        
        public static string HelpHowToScanFullBody {
            get {
                return ResourceManager.GetString("HelpHowToScanFullBody", resourceCulture);
            }
        }
        
        public static string HelpHowToScanTab1 {
            get {
                return ResourceManager.GetString("HelpHowToScanTab1", resourceCulture);
            }
        }
        
        public static string HelpHowToScanTab2 {
            get {
                return ResourceManager.GetString("HelpHowToScanTab2", resourceCulture);
            }
        }
        
        public static string HelpHowToScanTab3 {
            get {
                return ResourceManager.GetString("HelpHowToScanTab3", resourceCulture);
            }
        }
        
        public static string HelpHowToScanTab4 {
            get {
                return ResourceManager.GetString("HelpHowToScanTab4", resourceCulture);
            }
        }
        
        public static string HelpIntroduction {
            get {
                return ResourceManager.GetString("HelpIntroduction", resourceCulture);
            }
        }
        
        public static string HelpVideoTutorials {
            get {
                return ResourceManager.GetString("HelpVideoTutorials", resourceCulture);
            }
        }
        
        public static string HelpWatchVideoTutorial {
            get {
                return ResourceManager.GetString("HelpWatchVideoTutorial", resourceCulture);
            }
        }
        
        public static string HiresMeshIsCalculated {
            get {
                return ResourceManager.GetString("HiresMeshIsCalculated", resourceCulture);
            }
        }
        
        public static string HowToScanTab1Label1 {
            get {
                return ResourceManager.GetString("HowToScanTab1Label1", resourceCulture);
            }
        }
        
        public static string HowToScanTab1Label2 {
            get {
                return ResourceManager.GetString("HowToScanTab1Label2", resourceCulture);
            }
        }
        
        public static string HowToScanTab1Label3 {
            get {
                return ResourceManager.GetString("HowToScanTab1Label3", resourceCulture);
            }
        }
        
        public static string HowToScanTab1Label4 {
            get {
                return ResourceManager.GetString("HowToScanTab1Label4", resourceCulture);
            }
        }
        
        public static string HowToScanTab1Label5 {
            get {
                return ResourceManager.GetString("HowToScanTab1Label5", resourceCulture);
            }
        }
        
        public static string HowToScanTab2Label1 {
            get {
                return ResourceManager.GetString("HowToScanTab2Label1", resourceCulture);
            }
        }
        
        public static string HowToScanTab2Label2 {
            get {
                return ResourceManager.GetString("HowToScanTab2Label2", resourceCulture);
            }
        }
        
        public static string HowToScanTab2Label3 {
            get {
                return ResourceManager.GetString("HowToScanTab2Label3", resourceCulture);
            }
        }
        
        public static string HowToScanTab3Label1 {
            get {
                return ResourceManager.GetString("HowToScanTab3Label1", resourceCulture);
            }
        }
        
        public static string HowToScanTab3Label2 {
            get {
                return ResourceManager.GetString("HowToScanTab3Label2", resourceCulture);
            }
        }
        
        public static string HowToScanTab3Label3 {
            get {
                return ResourceManager.GetString("HowToScanTab3Label3", resourceCulture);
            }
        }
        
        public static string HowToScanTab3Label4 {
            get {
                return ResourceManager.GetString("HowToScanTab3Label4", resourceCulture);
            }
        }
        
        public static string HowToScanTab3Label5 {
            get {
                return ResourceManager.GetString("HowToScanTab3Label5", resourceCulture);
            }
        }
        
        public static string HowToScanTab4Label1 {
            get {
                return ResourceManager.GetString("HowToScanTab4Label1", resourceCulture);
            }
        }
        
        public static string HowToScanTab4Label2 {
            get {
                return ResourceManager.GetString("HowToScanTab4Label2", resourceCulture);
            }
        }
        
        public static string HttpStatusCodeAmbiguousMessage {
            get {
                return ResourceManager.GetString("HttpStatusCodeAmbiguousMessage", resourceCulture);
            }
        }
        
        public static string HttpStatusCodeBadRequestMessage {
            get {
                return ResourceManager.GetString("HttpStatusCodeBadRequestMessage", resourceCulture);
            }
        }
        
        public static string HttpStatusCodeForbiddenMessage {
            get {
                return ResourceManager.GetString("HttpStatusCodeForbiddenMessage", resourceCulture);
            }
        }
        
        public static string IncorrectEmailOrPassword {
            get {
                return ResourceManager.GetString("IncorrectEmailOrPassword", resourceCulture);
            }
        }
        
        public static string IncorrectPassword {
            get {
                return ResourceManager.GetString("IncorrectPassword", resourceCulture);
            }
        }
        
        public static string IntroSkipVideo {
            get {
                return ResourceManager.GetString("IntroSkipVideo", resourceCulture);
            }
        }
        
        public static string IntroWelcomePart1 {
            get {
                return ResourceManager.GetString("IntroWelcomePart1", resourceCulture);
            }
        }
        
        public static string IntroWelcomePart2 {
            get {
                return ResourceManager.GetString("IntroWelcomePart2", resourceCulture);
            }
        }
        
        public static string IntroWelcomePart3 {
            get {
                return ResourceManager.GetString("IntroWelcomePart3", resourceCulture);
            }
        }
        
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        public static string LanguageEnglish {
            get {
                return ResourceManager.GetString("LanguageEnglish", resourceCulture);
            }
        }
        
        public static string LanguageSystem {
            get {
                return ResourceManager.GetString("LanguageSystem", resourceCulture);
            }
        }
        
        public static string LicenseAccept {
            get {
                return ResourceManager.GetString("LicenseAccept", resourceCulture);
            }
        }
        
        public static string LicenseDoNotAccept {
            get {
                return ResourceManager.GetString("LicenseDoNotAccept", resourceCulture);
            }
        }

        public static string LicenseFileNotFound {
            get {
                return ResourceManager.GetString("LicenseFileNotFound", resourceCulture);
            }
        }

        public static string LogIn {
            get {
                return ResourceManager.GetString("LogIn", resourceCulture);
            }
        }
        
        public static string LogInWithFacebook {
            get {
                return ResourceManager.GetString("LogInWithFacebook", resourceCulture);
            }
        }
        
        public static string LogOut {
            get {
                return ResourceManager.GetString("LogOut", resourceCulture);
            }
        }
        
        public static string LogOutPartnerConfirmation {
            get {
                return ResourceManager.GetString("LogOutPartnerConfirmation", resourceCulture);
            }
        }
        
        public static string LookStraightIntoTheCamera {
            get {
                return ResourceManager.GetString("LookStraightIntoTheCamera", resourceCulture);
            }
        }
        
        public static string ModelInfo {
            get {
                return ResourceManager.GetString("ModelInfo", resourceCulture);
            }
        }
        
        public static string ModelInfoName {
            get {
                return ResourceManager.GetString("ModelInfoName", resourceCulture);
            }
        }
        
        public static string ModelIsLocked {
            get {
                return ResourceManager.GetString("ModelIsLocked", resourceCulture);
            }
        }
        
        public static string ModelIsOwned {
            get {
                return ResourceManager.GetString("ModelIsOwned", resourceCulture);
            }
        }
        
        public static string ModelNameRequired {
            get {
                return ResourceManager.GetString("ModelNameRequired", resourceCulture);
            }
        }
        
        public static string ModelsSuccessfullyMoved {
            get {
                return ResourceManager.GetString("ModelsSuccessfullyMoved", resourceCulture);
            }
        }
        
        public static string ModelSuccessfullyExported {
            get {
                return ResourceManager.GetString("ModelSuccessfullyExported", resourceCulture);
            }
        }
        
        public static string MoveSlower {
            get {
                return ResourceManager.GetString("MoveSlower", resourceCulture);
            }
        }

        public static string NewModel {
            get {
                return ResourceManager.GetString("NewModel", resourceCulture);
            }
        }
        
        public static string NewVersionAvailable {
            get {
                return ResourceManager.GetString("NewVersionAvailable", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }

        public static string NoLicense {
            get {
                return ResourceManager.GetString("NoLicense", resourceCulture);
            }
        }
        
        public static string NoLicenseRedirect {
            get {
                return ResourceManager.GetString("NoLicenseRedirect", resourceCulture);
            }
        }
        
        public static string NotLoggedIn {
            get {
                return ResourceManager.GetString("NotLoggedIn", resourceCulture);
            }
        }
        
        public static string NotNow {
            get {
                return ResourceManager.GetString("NotNow", resourceCulture);
            }
        }

        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }

        public static string OnlineProfile {
            get {
                return ResourceManager.GetString("OnlineProfile", resourceCulture);
            }
        }

        public static string OpenHiresMesh {
            get {
                return ResourceManager.GetString("OpenHiresMesh", resourceCulture);
            }
        }

        public static string OpenLink {
            get {
                return ResourceManager.GetString("OpenLink", resourceCulture);
            }
        }
        
        public static string OpenWebPage {
            get {
                return ResourceManager.GetString("OpenWebPage", resourceCulture);
            }
        }
        
        public static string PleaseTryAgain {
            get {
                return ResourceManager.GetString("PleaseTryAgain", resourceCulture);
            }
        }
        
        public static string PreviewMesh {
            get {
                return ResourceManager.GetString("PreviewMesh", resourceCulture);
            }
        }
        
        public static string PreviewMeshTip {
            get {
                return ResourceManager.GetString("PreviewMeshTip", resourceCulture);
            }
        }
        
        public static string Proceed {
            get {
                return ResourceManager.GetString("Proceed", resourceCulture);
            }
        }
        
        public static string Processing {
            get {
                return ResourceManager.GetString("Processing", resourceCulture);
            }
        }
        
        public static string Profile {
            get {
                return ResourceManager.GetString("Profile", resourceCulture);
            }
        }
        
        public static string ProfileAccountIsNotActivated {
            get {
                return ResourceManager.GetString("ProfileAccountIsNotActivated", resourceCulture);
            }
        }
        
        public static string ProfileActivated {
            get {
                return ResourceManager.GetString("ProfileActivated", resourceCulture);
            }
        }
        
        public static string ProfileActivationLinkWasSent {
            get {
                return ResourceManager.GetString("ProfileActivationLinkWasSent", resourceCulture);
            }
        }
        
        public static string ProfileAgreeReceiveNotifications {
            get {
                return ResourceManager.GetString("ProfileAgreeReceiveNotifications", resourceCulture);
            }
        }
        
        public static string ProfileAgreeWithPrivacyPolicy {
            get {
                return ResourceManager.GetString("ProfileAgreeWithPrivacyPolicy", resourceCulture);
            }
        }
        
        public static string ProfileAgreeWithPrivacyPolicy1 {
            get {
                return ResourceManager.GetString("ProfileAgreeWithPrivacyPolicy1", resourceCulture);
            }
        }
        
        public static string ProfileAgreeWithPrivacyPolicy2 {
            get {
                return ResourceManager.GetString("ProfileAgreeWithPrivacyPolicy2", resourceCulture);
            }
        }
        
        public static string ProfileAgreeWithPrivacyPolicy3 {
            get {
                return ResourceManager.GetString("ProfileAgreeWithPrivacyPolicy3", resourceCulture);
            }
        }
        
        public static string ProfileAreYouSureLogOut {
            get {
                return ResourceManager.GetString("ProfileAreYouSureLogOut", resourceCulture);
            }
        }
        
        public static string ProfileCanNotChangePassword {
            get {
                return ResourceManager.GetString("ProfileCanNotChangePassword", resourceCulture);
            }
        }
        
        public static string ProfileCanNotSendActivation {
            get {
                return ResourceManager.GetString("ProfileCanNotSendActivation", resourceCulture);
            }
        }
        
        public static string ProfileCheckMailboxForNewPassword {
            get {
                return ResourceManager.GetString("ProfileCheckMailboxForNewPassword", resourceCulture);
            }
        }
        
        public static string ProfileConfirmNewPassword {
            get {
                return ResourceManager.GetString("ProfileConfirmNewPassword", resourceCulture);
            }
        }
        
        public static string ProfileCouldNotRecoveryPassword {
            get {
                return ResourceManager.GetString("ProfileCouldNotRecoveryPassword", resourceCulture);
            }
        }
        
        public static string ProfileCurrentPassword {
            get {
                return ResourceManager.GetString("ProfileCurrentPassword", resourceCulture);
            }
        }
        
        public static string ProfileEmailWatermark {
            get {
                return ResourceManager.GetString("ProfileEmailWatermark", resourceCulture);
            }
        }
        
        public static string ProfileEnterValidEmail {
            get {
                return ResourceManager.GetString("ProfileEnterValidEmail", resourceCulture);
            }
        }
        
        public static string ProfileFillAllPasswordFields {
            get {
                return ResourceManager.GetString("ProfileFillAllPasswordFields", resourceCulture);
            }
        }
        
        public static string ProfileFirstNameWatermark {
            get {
                return ResourceManager.GetString("ProfileFirstNameWatermark", resourceCulture);
            }
        }
        
        public static string ProfileForgotPassword {
            get {
                return ResourceManager.GetString("ProfileForgotPassword", resourceCulture);
            }
        }
        
        public static string ProfileIncorrectCurrentPassword {
            get {
                return ResourceManager.GetString("ProfileIncorrectCurrentPassword", resourceCulture);
            }
        }
        
        public static string ProfileIncorrectEmailFormat {
            get {
                return ResourceManager.GetString("ProfileIncorrectEmailFormat", resourceCulture);
            }
        }
        
        public static string ProfileLastNameWatermark {
            get {
                return ResourceManager.GetString("ProfileLastNameWatermark", resourceCulture);
            }
        }
        
        public static string ProfileMyOnlineProfile {
            get {
                return ResourceManager.GetString("ProfileMyOnlineProfile", resourceCulture);
            }
        }
        
        public static string ProfileNewPassword {
            get {
                return ResourceManager.GetString("ProfileNewPassword", resourceCulture);
            }
        }
        
        public static string ProfileNotActivated {
            get {
                return ResourceManager.GetString("ProfileNotActivated", resourceCulture);
            }
        }
        
        public static string ProfilePassword {
            get {
                return ResourceManager.GetString("ProfilePassword", resourceCulture);
            }
        }
        
        public static string ProfilePasswordLength {
            get {
                return ResourceManager.GetString("ProfilePasswordLength", resourceCulture);
            }
        }
        
        public static string ProfilePasswordsNotMatch {
            get {
                return ResourceManager.GetString("ProfilePasswordsNotMatch", resourceCulture);
            }
        }
        
        public static string ProfilePasswordSuccessfullyChanged {
            get {
                return ResourceManager.GetString("ProfilePasswordSuccessfullyChanged", resourceCulture);
            }
        }
        
        public static string ProfilePasswordWasReset {
            get {
                return ResourceManager.GetString("ProfilePasswordWasReset", resourceCulture);
            }
        }
        
        public static string ProfilePasswordWatermark {
            get {
                return ResourceManager.GetString("ProfilePasswordWatermark", resourceCulture);
            }
        }
        
        public static string ProfilePrivacyPolicy {
            get {
                return ResourceManager.GetString("ProfilePrivacyPolicy", resourceCulture);
            }
        }
        
        public static string ProfileResendActivation {
            get {
                return ResourceManager.GetString("ProfileResendActivation", resourceCulture);
            }
        }
        
        public static string ProfileResendActivationLink {
            get {
                return ResourceManager.GetString("ProfileResendActivationLink", resourceCulture);
            }
        }
        
        public static string ProfileSignIn {
            get {
                return ResourceManager.GetString("ProfileSignIn", resourceCulture);
            }
        }
        
        public static string ProfileSignInError {
            get {
                return ResourceManager.GetString("ProfileSignInError", resourceCulture);
            }
        }
        
        public static string ProfileSignUp {
            get {
                return ResourceManager.GetString("ProfileSignUp", resourceCulture);
            }
        }
        
        public static string ProfileUnableToChangePassword {
            get {
                return ResourceManager.GetString("ProfileUnableToChangePassword", resourceCulture);
            }
        }
        
        public static string ProfileUseActivationLink {
            get {
                return ResourceManager.GetString("ProfileUseActivationLink", resourceCulture);
            }
        }
        
        public static string ProfileUserRegistration {
            get {
                return ResourceManager.GetString("ProfileUserRegistration", resourceCulture);
            }
        }
        
        public static string ProfileUserRegistrationError {
            get {
                return ResourceManager.GetString("ProfileUserRegistrationError", resourceCulture);
            }
        }
        
        public static string Progress {
            get {
                return ResourceManager.GetString("Progress", resourceCulture);
            }
        }
        
        public static string Properties {
            get {
                return ResourceManager.GetString("Properties", resourceCulture);
            }
        }
        
        public static string Required {
            get {
                return ResourceManager.GetString("Required", resourceCulture);
            }
        }
        
        public static string Retake {
            get {
                return ResourceManager.GetString("Retake", resourceCulture);
            }
        }

        public static string RetraceYourSteps {
            get {
                return ResourceManager.GetString("RetraceYourSteps", resourceCulture);
            }
        }

        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string ScanBustMode {
            get {
                return ResourceManager.GetString("ScanBustMode", resourceCulture);
            }
        }
        
        public static string ScanCouldNotStartScanning {
            get {
                return ResourceManager.GetString("ScanCouldNotStartScanning", resourceCulture);
            }
        }
        
        public static string ScanFinish {
            get {
                return ResourceManager.GetString("ScanFinish", resourceCulture);
            }
        }
        
        public static string ScanFullBodyMode {
            get {
                return ResourceManager.GetString("ScanFullBodyMode", resourceCulture);
            }
        }
        
        public static string ScanGotIt {
            get {
                return ResourceManager.GetString("ScanGotIt", resourceCulture);
            }
        }
        
        public static string ScanInitializationFailed {
            get {
                return ResourceManager.GetString("ScanInitializationFailed", resourceCulture);
            }
        }
        
        public static string ScanningInterrupted {
            get {
                return ResourceManager.GetString("ScanningInterrupted", resourceCulture);
            }
        }
        
        public static string ScanStart {
            get {
                return ResourceManager.GetString("ScanStart", resourceCulture);
            }
        }
        
        public static string ScanStartAnyway {
            get {
                return ResourceManager.GetString("ScanStartAnyway", resourceCulture);
            }
        }
        
        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }
        
        public static string SendObjByEmail {
            get {
                return ResourceManager.GetString("SendObjByEmail", resourceCulture);
            }
        }
        
        public static string SendPlyByEmail {
            get {
                return ResourceManager.GetString("SendPlyByEmail", resourceCulture);
            }
        }
        
        public static string SendToCloud {
            get {
                return ResourceManager.GetString("SendToCloud", resourceCulture);
            }
        }
        
        public static string SendWrlByEmail {
            get {
                return ResourceManager.GetString("SendWrlByEmail", resourceCulture);
            }
        }
        
        public static string SensorIsNotResponding {
            get {
                return ResourceManager.GetString("SensorIsNotResponding", resourceCulture);
            }
        }
        
        public static string ServerAddressIsEmptyDialog {
            get {
                return ResourceManager.GetString("ServerAddressIsEmptyDialog", resourceCulture);
            }
        }
        
        public static string ServerUnreachableDialogTitle {
            get {
                return ResourceManager.GetString("ServerUnreachableDialogTitle", resourceCulture);
            }
        }
        
        public static string ServerUnreachableDialogMessage {
            get {
                return ResourceManager.GetString("ServerUnreachableDialogMessage", resourceCulture);
            }
        }
        
        public static string ServerWasChanged {
            get {
                return ResourceManager.GetString("ServerWasChanged", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string SettingsApplicationVersion {
            get {
                return ResourceManager.GetString("SettingsApplicationVersion", resourceCulture);
            }
        }
        
        public static string SettingsArchiveIsCreated {
            get {
                return ResourceManager.GetString("SettingsArchiveIsCreated", resourceCulture);
            }
        }
        
        public static string SettingsCouldNotGetLogs {
            get {
                return ResourceManager.GetString("SettingsCouldNotGetLogs", resourceCulture);
            }
        }
        
        public static string SettingsDetailedLogs {
            get {
                return ResourceManager.GetString("SettingsDetailedLogs", resourceCulture);
            }
        }
        
        public static string SettingsDetectingFirmware {
            get {
                return ResourceManager.GetString("SettingsDetectingFirmware", resourceCulture);
            }
        }
        
        public static string SettingsDiagnosticLogging {
            get {
                return ResourceManager.GetString("SettingsDiagnosticLogging", resourceCulture);
            }
        }
        
        public static string SettingsExportLogFiles {
            get {
                return ResourceManager.GetString("SettingsExportLogFiles", resourceCulture);
            }
        }
        
        public static string SettingsFirmwareVersion {
            get {
                return ResourceManager.GetString("SettingsFirmwareVersion", resourceCulture);
            }
        }
        
        public static string SettingsLogsDescription {
            get {
                return ResourceManager.GetString("SettingsLogsDescription", resourceCulture);
            }
        }
        
        public static string SettingsLogsNote {
            get {
                return ResourceManager.GetString("SettingsLogsNote", resourceCulture);
            }
        }
        
        public static string SettingsNotLocalCloudMode {
            get {
                return ResourceManager.GetString("SettingsNotLocalCloudMode", resourceCulture);
            }
        }
        
        public static string SettingsSensor {
            get {
                return ResourceManager.GetString("SettingsSensor", resourceCulture);
            }
        }
        
        public static string SettingsSensorIsNotConnected {
            get {
                return ResourceManager.GetString("SettingsSensorIsNotConnected", resourceCulture);
            }
        }
        
        public static string SettingsSensorModel {
            get {
                return ResourceManager.GetString("SettingsSensorModel", resourceCulture);
            }
        }
        
        public static string SettingsServerAddress {
            get {
                return ResourceManager.GetString("SettingsServerAddress", resourceCulture);
            }
        }
        
        public static string SettingsUnableDetectFW {
            get {
                return ResourceManager.GetString("SettingsUnableDetectFW", resourceCulture);
            }
        }
        
        public static string SettingsUnableDetectSN {
            get {
                return ResourceManager.GetString("SettingsUnableDetectSN", resourceCulture);
            }
        }
        
        public static string SettingsUnknownVersion {
            get {
                return ResourceManager.GetString("SettingsUnknownVersion", resourceCulture);
            }
        }
        
        public static string SettingsUseLocalCloud {
            get {
                return ResourceManager.GetString("SettingsUseLocalCloud", resourceCulture);
            }
        }
        
        public static string Share {
            get {
                return ResourceManager.GetString("Share", resourceCulture);
            }
        }
        
        public static string ShareAndSave {
            get {
                return ResourceManager.GetString("ShareAndSave", resourceCulture);
            }
        }
        
        public static string ShareCanNotSaveFbx {
            get {
                return ResourceManager.GetString("ShareCanNotSaveFbx", resourceCulture);
            }
        }
        
        public static string ShareCanNotSaveObj {
            get {
                return ResourceManager.GetString("ShareCanNotSaveObj", resourceCulture);
            }
        }
        
        public static string ShareCanNotSavePly {
            get {
                return ResourceManager.GetString("ShareCanNotSavePly", resourceCulture);
            }
        }
        
        public static string ShareCanNotSaveWrl {
            get {
                return ResourceManager.GetString("ShareCanNotSaveWrl", resourceCulture);
            }
        }
        
        public static string ShareConvertingToFbx {
            get {
                return ResourceManager.GetString("ShareConvertingToFbx", resourceCulture);
            }
        }
        
        public static string ShareConvertingToObj {
            get {
                return ResourceManager.GetString("ShareConvertingToObj", resourceCulture);
            }
        }
        
        public static string ShareConvertingToPLY {
            get {
                return ResourceManager.GetString("ShareConvertingToPLY", resourceCulture);
            }
        }
        
        public static string ShareConvertingToWrl {
            get {
                return ResourceManager.GetString("ShareConvertingToWrl", resourceCulture);
            }
        }
        
        public static string ShareModelSuccessfullyExported {
            get {
                return ResourceManager.GetString("ShareModelSuccessfullyExported", resourceCulture);
            }
        }
        
        public static string ShareOnlineMeshDialogCaption {
            get {
                return ResourceManager.GetString("ShareOnlineMeshDialogCaption", resourceCulture);
            }
        }
        
        public static string ShareOnlineMeshDialogMessage {
            get {
                return ResourceManager.GetString("ShareOnlineMeshDialogMessage", resourceCulture);
            }
        }
        
        public static string SharePleaseWait {
            get {
                return ResourceManager.GetString("SharePleaseWait", resourceCulture);
            }
        }
        
        public static string SharePreviewSharing {
            get {
                return ResourceManager.GetString("SharePreviewSharing", resourceCulture);
            }
        }
        
        public static string ShareSaveAs {
            get {
                return ResourceManager.GetString("ShareSaveAs", resourceCulture);
            }
        }
        
        public static string ShareShareTo {
            get {
                return ResourceManager.GetString("ShareShareTo", resourceCulture);
            }
        }
        
        public static string ShareToFacebook {
            get {
                return ResourceManager.GetString("ShareToFacebook", resourceCulture);
            }
        }
        
        public static string ShareToSketchfab {
            get {
                return ResourceManager.GetString("ShareToSketchfab", resourceCulture);
            }
        }
        
        public static string SignUpTip {
            get {
                return ResourceManager.GetString("SignUpTip", resourceCulture);
            }
        }
        
        public static string SketchfabCheckToken {
            get {
                return ResourceManager.GetString("SketchfabCheckToken", resourceCulture);
            }
        }
        
        public static string SketchfabFailed {
            get {
                return ResourceManager.GetString("SketchfabFailed", resourceCulture);
            }
        }
        
        public static string SketchfabFallback {
            get {
                return ResourceManager.GetString("SketchfabFallback", resourceCulture);
            }
        }
        
        public static string SketchfabLink {
            get {
                return ResourceManager.GetString("SketchfabLink", resourceCulture);
            }
        }
        
        public static string SketchfabPrivateNote {
            get {
                return ResourceManager.GetString("SketchfabPrivateNote", resourceCulture);
            }
        }
        
        public static string SketchfabSharedSuccessfully {
            get {
                return ResourceManager.GetString("SketchfabSharedSuccessfully", resourceCulture);
            }
        }
        
        public static string SketchfabToken {
            get {
                return ResourceManager.GetString("SketchfabToken", resourceCulture);
            }
        }
        
        public static string SketchfabUploadingModel {
            get {
                return ResourceManager.GetString("SketchfabUploadingModel", resourceCulture);
            }
        }
        
        public static string TangoServiceVersion {
            get {
                return ResourceManager.GetString("TangoServiceVersion", resourceCulture);
            }
        }
        
        public static string TimeLeft {
            get {
                return ResourceManager.GetString("TimeLeft", resourceCulture);
            }
        }
        
        public static string TipBlueAreas {
            get {
                return ResourceManager.GetString("TipBlueAreas", resourceCulture);
            }
        }
        
        public static string TipClickStart {
            get {
                return ResourceManager.GetString("TipClickStart", resourceCulture);
            }
        }
        
        public static string TipDistance {
            get {
                return ResourceManager.GetString("TipDistance", resourceCulture);
            }
        }
        
        public static string TipDoNotForgetScanAllDetails {
            get {
                return ResourceManager.GetString("TipDoNotForgetScanAllDetails", resourceCulture);
            }
        }
        
        public static string TipFaceTooFar {
            get {
                return ResourceManager.GetString("TipFaceTooFar", resourceCulture);
            }
        }
        
        public static string TipGlasses {
            get {
                return ResourceManager.GetString("TipGlasses", resourceCulture);
            }
        }
        
        public static string TipLight {
            get {
                return ResourceManager.GetString("TipLight", resourceCulture);
            }
        }
        
        public static string TipMoveCloser {
            get {
                return ResourceManager.GetString("TipMoveCloser", resourceCulture);
            }
        }
        
        public static string TipNoDepth {
            get {
                return ResourceManager.GetString("TipNoDepth", resourceCulture);
            }
        }
        
        public static string TipPointCameraToFace {
            get {
                return ResourceManager.GetString("TipPointCameraToFace", resourceCulture);
            }
        }
        
        public static string TipRedAreas {
            get {
                return ResourceManager.GetString("TipRedAreas", resourceCulture);
            }
        }
        
        public static string TipScanDifferentLevels {
            get {
                return ResourceManager.GetString("TipScanDifferentLevels", resourceCulture);
            }
        }
        
        public static string TipSlowlyWalkAround {
            get {
                return ResourceManager.GetString("TipSlowlyWalkAround", resourceCulture);
            }
        }
        
        public static string TipStandStill {
            get {
                return ResourceManager.GetString("TipStandStill", resourceCulture);
            }
        }
        
        public static string TipTakeStepBack {
            get {
                return ResourceManager.GetString("TipTakeStepBack", resourceCulture);
            }
        }
        
        public static string TipTooClose {
            get {
                return ResourceManager.GetString("TipTooClose", resourceCulture);
            }
        }
        
        public static string TipTooFar {
            get {
                return ResourceManager.GetString("TipTooFar", resourceCulture);
            }
        }
        
        public static string TipWhenYouCaptured {
            get {
                return ResourceManager.GetString("TipWhenYouCaptured", resourceCulture);
            }
        }
        
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        public static string TryAgain {
            get {
                return ResourceManager.GetString("TryAgain", resourceCulture);
            }
        }
        
        public static string TryingToMoveModels {
            get {
                return ResourceManager.GetString("TryingToMoveModels", resourceCulture);
            }
        }
        
        public static string UnableExportBundleByEmail {
            get {
                return ResourceManager.GetString("UnableExportBundleByEmail", resourceCulture);
            }
        }
        
        public static string UnableGenerateGif {
            get {
                return ResourceManager.GetString("UnableGenerateGif", resourceCulture);
            }
        }
        
        public static string UnableShareModelByEmail {
            get {
                return ResourceManager.GetString("UnableShareModelByEmail", resourceCulture);
            }
        }
        
        public static string UnableStartScanningMessage {
            get {
                return ResourceManager.GetString("UnableStartScanningMessage", resourceCulture);
            }
        }
        
        public static string UnableStartScanningTitle {
            get {
                return ResourceManager.GetString("UnableStartScanningTitle", resourceCulture);
            }
        }
        
        public static string UnableToEstablishConnectionWithDBMessage {
            get {
                return ResourceManager.GetString("UnableToEstablishConnectionWithDBMessage", resourceCulture);
            }
        }
        
        public static string UnableToEstablishConnectionWithDBTitle {
            get {
                return ResourceManager.GetString("UnableToEstablishConnectionWithDBTitle", resourceCulture);
            }
        }
        
        public static string UnableToExecuteModelConversion {
            get {
                return ResourceManager.GetString("UnableToExecuteModelConversion", resourceCulture);
            }
        }
        
        public static string UnableToSavePicture {
            get {
                return ResourceManager.GetString("UnableToSavePicture", resourceCulture);
            }
        }
        
        public static string UnableToStartScanningTooFarMessage {
            get {
                return ResourceManager.GetString("UnableToStartScanningTooFarMessage", resourceCulture);
            }
        }
        
        public static string UnknownNetworkError {
            get {
                return ResourceManager.GetString("UnknownNetworkError", resourceCulture);
            }
        }
        
        public static string UnselectAll {
            get {
                return ResourceManager.GetString("UnselectAll", resourceCulture);
            }
        }
        
        public static string UpdateLicense {
            get {
                return ResourceManager.GetString("UpdateLicense", resourceCulture);
            }
        }
        
        public static string UserAlreadyExist {
            get {
                return ResourceManager.GetString("UserAlreadyExist", resourceCulture);
            }
        }
        
        public static string ValidLicenseNotFound {
            get {
                return ResourceManager.GetString("ValidLicenseNotFound", resourceCulture);
            }
        }
        
        public static string VideoLabel1 {
            get {
                return ResourceManager.GetString("VideoLabel1", resourceCulture);
            }
        }
        
        public static string VideoLabel10 {
            get {
                return ResourceManager.GetString("VideoLabel10", resourceCulture);
            }
        }
        
        public static string VideoLabel11 {
            get {
                return ResourceManager.GetString("VideoLabel11", resourceCulture);
            }
        }
        
        public static string VideoLabel12 {
            get {
                return ResourceManager.GetString("VideoLabel12", resourceCulture);
            }
        }
        
        public static string VideoLabel13 {
            get {
                return ResourceManager.GetString("VideoLabel13", resourceCulture);
            }
        }
        
        public static string VideoLabel14 {
            get {
                return ResourceManager.GetString("VideoLabel14", resourceCulture);
            }
        }
        
        public static string VideoLabel15 {
            get {
                return ResourceManager.GetString("VideoLabel15", resourceCulture);
            }
        }
        
        public static string VideoLabel16 {
            get {
                return ResourceManager.GetString("VideoLabel16", resourceCulture);
            }
        }
        
        public static string VideoLabel17 {
            get {
                return ResourceManager.GetString("VideoLabel17", resourceCulture);
            }
        }
        
        public static string VideoLabel18 {
            get {
                return ResourceManager.GetString("VideoLabel18", resourceCulture);
            }
        }
        
        public static string VideoLabel19 {
            get {
                return ResourceManager.GetString("VideoLabel19", resourceCulture);
            }
        }
        
        public static string VideoLabel2 {
            get {
                return ResourceManager.GetString("VideoLabel2", resourceCulture);
            }
        }
        
        public static string VideoLabel20 {
            get {
                return ResourceManager.GetString("VideoLabel20", resourceCulture);
            }
        }
        
        public static string VideoLabel21 {
            get {
                return ResourceManager.GetString("VideoLabel21", resourceCulture);
            }
        }
        
        public static string VideoLabel22 {
            get {
                return ResourceManager.GetString("VideoLabel22", resourceCulture);
            }
        }
        
        public static string VideoLabel23 {
            get {
                return ResourceManager.GetString("VideoLabel23", resourceCulture);
            }
        }
        
        public static string VideoLabel24 {
            get {
                return ResourceManager.GetString("VideoLabel24", resourceCulture);
            }
        }
        
        public static string VideoLabel25 {
            get {
                return ResourceManager.GetString("VideoLabel25", resourceCulture);
            }
        }
        
        public static string VideoLabel3 {
            get {
                return ResourceManager.GetString("VideoLabel3", resourceCulture);
            }
        }
        
        public static string VideoLabel4 {
            get {
                return ResourceManager.GetString("VideoLabel4", resourceCulture);
            }
        }
        
        public static string VideoLabel5 {
            get {
                return ResourceManager.GetString("VideoLabel5", resourceCulture);
            }
        }
        
        public static string VideoLabel6 {
            get {
                return ResourceManager.GetString("VideoLabel6", resourceCulture);
            }
        }
        
        public static string VideoLabel7 {
            get {
                return ResourceManager.GetString("VideoLabel7", resourceCulture);
            }
        }
        
        public static string VideoLabel8 {
            get {
                return ResourceManager.GetString("VideoLabel8", resourceCulture);
            }
        }
        
        public static string VideoLabel9 {
            get {
                return ResourceManager.GetString("VideoLabel9", resourceCulture);
            }
        }
        
        public static string VideoTutorial {
            get {
                return ResourceManager.GetString("VideoTutorial", resourceCulture);
            }
        }
        
        public static string ViewerPrint {
            get {
                return ResourceManager.GetString("ViewerPrint", resourceCulture);
            }
        }
        
        public static string ViewerSamplePrinting {
            get {
                return ResourceManager.GetString("ViewerSamplePrinting", resourceCulture);
            }
        }
        
        public static string ViewerSamplePrintingIsNotSupported {
            get {
                return ResourceManager.GetString("ViewerSamplePrintingIsNotSupported", resourceCulture);
            }
        }
        
        public static string ViewerSurface {
            get {
                return ResourceManager.GetString("ViewerSurface", resourceCulture);
            }
        }
        
        public static string ViewerTexture {
            get {
                return ResourceManager.GetString("ViewerTexture", resourceCulture);
            }
        }
        
        public static string ViewerView {
            get {
                return ResourceManager.GetString("ViewerView", resourceCulture);
            }
        }

        public static string WebPageEula {
            get {
                return ResourceManager.GetString("WebPageEula", resourceCulture);
            }
        }

        public static string WebPagePrivacyPolicy {
            get {
                return ResourceManager.GetString("WebPagePrivacyPolicy", resourceCulture);
            }
        }

        public static string WouldYouLikeToDownloadNow {
            get {
                return ResourceManager.GetString("WouldYouLikeToDownloadNow", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        public static string YesQuit {
            get {
                return ResourceManager.GetString("YesQuit", resourceCulture);
            }
        }
    }
}
