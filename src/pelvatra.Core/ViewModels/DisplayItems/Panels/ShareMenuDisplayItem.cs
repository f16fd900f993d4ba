/*
 * Backs a model viewer's share menu with labels and commands that either save the current model to
 * a folder the user picks or hand off to sharing panels on the viewer model. The constructor
 * resolves every service from the MvvmCross container. All four save commands go through
 * SaveToFile, which picks the folder and checks the license state. It then shows a progress
 * dialog, runs the conversion on a background task and reports the result in that same dialog.
 * Sketchfab and Facebook sharing first pass MakeExportForBusinessAccountAsync, which can require
 * the export panel to be confirmed before the share panel opens.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using pelvatra.Core.DllImport;
using pelvatra.Core.Resources;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Services.Sharing.Export;
using pelvatra.Core.ViewModels.BaseViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using static pelvatra.Core.SharedLibrary;
using pelvatra.Core.Services.Sharing;
using pelvatra.Core.Services.Web;
using pelvatra.UserInteractionPlugin;
using pelvatra.Core.Exceptions;

namespace pelvatra.Core.ViewModels.DisplayItems.Panels
{
    /// <summary>
    /// A panel item tied to one viewer model and one model's files, which are fixed at construction
    /// and used by every command below.
    /// </summary>
    public class ShareMenuDisplayItem: BasePanelDisplayItem
    {
        private IFileHelperService fileHelperService;
        private IMvxFileStore fileStore;
        private IUserInteraction userInteraction;
        private IUserService userService;
        private IAnalyticsService analyticsService;
        private IBundleService bundleService;
        private ISketchfabService sketchfabService;
        private IExportService exportService;
        private IApplicationInfoService appInfoService;
        private IWebService webService;
        private INetworkService networkService;
        private ILicenseService licenseService;
        private ModelViewerViewModel viewModel;

        /// <summary>
        /// The source path handed to the chosen saving method. The conversion reads from it and
        /// never writes to it.
        /// </summary>
        private readonly string modelFile;
        /// <summary>
        /// Copied next to the converted model, under the bundle's texture file name, only after a
        /// conversion reports SCANNING_SDK_OK.
        /// </summary>
        private readonly string textureFile;
        private readonly string modelName;
        /// <summary>
        /// A value of zero or more prefixes the export folder name, but only a value above zero can
        /// trigger the business-account confirmation. A bundleId of 0 therefore gets a prefix but
        /// no prompt.
        /// </summary>
        private readonly int bundleId;

        /// <summary>
        /// Stores the model arguments first and then resolves each service, so every one of these
        /// interfaces must be registered in the container before the item is built.
        /// </summary>
        public ShareMenuDisplayItem(ModelViewerViewModel viewModel, string modelFile, string textureFile, string modelName, int bundleId)
        {
            this.modelFile = modelFile;
            this.textureFile = textureFile;
            this.modelName = modelName;
            this.viewModel = viewModel;
            this.bundleId = bundleId;

            this.fileHelperService = Mvx.Resolve<IFileHelperService>();
            this.fileStore = Mvx.Resolve<IMvxFileStore>();
            this.userInteraction = Mvx.Resolve<IUserInteraction>();
            this.userService = Mvx.Resolve<IUserService>();
            this.analyticsService = Mvx.Resolve<IAnalyticsService>();
            this.bundleService = Mvx.Resolve<IBundleService>();
            this.sketchfabService = Mvx.Resolve<ISketchfabService>();
            this.exportService = Mvx.Resolve<IExportService>();
            this.appInfoService = Mvx.Resolve<IApplicationInfoService>();
            this.webService = Mvx.Resolve<IWebService>();
            this.networkService = Mvx.Resolve<INetworkService>();
            this.licenseService = Mvx.Resolve<ILicenseService>();
        }

        #region Public properties
        public string SaveLabel { get { return Localization.ShareSaveAs; } }

        public string ShareLabel { get { return Localization.ShareShareTo; } }

        public string ObjLabel { get { return ".obj"; } }

        public string PlyLabel { get { return ".ply"; } }

        public string WrlLabel { get { return ".wrl"; } }

        public string FbxLabel { get { return ".fbx"; } }

        public string SketchfabLabel { get { return "Sketchfab"; } }

        public string FacebookLabel { get { return "Facebook"; } }

        public string EmailLabel { get { return Localization.Email; } }

        /// <summary>
        /// Each read of this property builds a new MvxCommand. The lambda does not await
        /// SaveToFile, which is async void, so the command returns at once and any failure is
        /// handled inside SaveToFile.
        /// </summary>
        public ICommand SaveAsObjCommand
        {
            get
            {
                return new MvxCommand(async () =>
                    {
                        // Each format passes a pair of saving methods. The first runs under a
                        // valid license and the forced one runs after a free export is approved.
                        SaveToFile("obj", Localization.ShareConvertingToObj, Localization.ShareCanNotSaveObj, ModelSavingMethods.ConvertModelToObj, ModelSavingMethods.ConvertModelToObjForced);
                    });
            }
        }

        public ICommand SaveAsPlyCommand
        {
            get
            {
                return new MvxCommand(async () =>
                    {
                        // PLY output uses the decrypt pair, not a converter, because the source
                        // mesh file is itself the PLY mesh.
                        SaveToFile("ply", Localization.ShareConvertingToPLY, Localization.ShareCanNotSavePly, ModelSavingMethods.DecryptModel, ModelSavingMethods.DecryptModelForced);
                    });
            }
        }

        public ICommand SaveAsWrlCommand
        {
            get
            {
                return new MvxCommand(async () =>
                    {
                        SaveToFile("wrl", Localization.ShareConvertingToWrl, Localization.ShareCanNotSaveWrl, ModelSavingMethods.ConvertModelToWrl, ModelSavingMethods.ConvertModelToWrlForced);
                    });
            }
        }

        public ICommand SaveAsFbxCommand
        {
            get
            {
                return new MvxCommand(async () =>
                    {
                        SaveToFile("fbx", Localization.ShareConvertingToFbx, Localization.ShareCanNotSaveFbx, ModelSavingMethods.ConvertModelToFbx, ModelSavingMethods.ConvertModelToFbxForced);
                    });
            }
        }

        public ICommand ShareToSketchfabCommand
        {
            get
            {
                return new MvxCommand(async () =>
                    {
                        // The share panel opens only if the business check returns true. A
                        // declined prompt or a closed export panel leaves the current panel
                        // unchanged.
                        if (await MakeExportForBusinessAccountAsync())
                        {
                            // The description falls back to an empty string when no bundle item is
                            // loaded, and the Sketchfab token comes from the current user service.
                            viewModel.SketchfabPanel.UpdateFields(bundleId, viewModel.ModelName, viewModel.BundleDisplayItem != null ? viewModel.BundleDisplayItem.Bundle.Description : string.Empty,
                                userService.SketchfabToken);
                            viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.ShareToSketchfab);
                        }
                    });
            }
        }

        public ICommand ShareToFacebookCommand
        {
            get
            {
                return new MvxCommand(async () =>
                    {
                        // GameAvatar builds render a GIF before anything else. The active panel is
                        // cleared first, and the business check below runs only if generation
                        // gives a usable path.
                        if (appInfoService.GetAppType() == ApplicationType.GameAvatar)
                        {
                            viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.None);
                            string videoFilePath = await viewModel.GenerateGifAnimationAsync();

                            // A null, empty or whitespace path aborts the share with an alert, so
                            // the Facebook panel never gets an unusable video path.
                            if (string.IsNullOrWhiteSpace(videoFilePath))
                            {
                                await userInteraction.AlertAsync(Localization.UnableGenerateGif, Localization.ErrorOccured, "OK");
                                return;
                            }

                            viewModel.FacebookPanel.VideoFilePath = videoFilePath;
                        }

                        if (await MakeExportForBusinessAccountAsync())
                        {
                            // The login check runs before the fields are filled and the panel is
                            // made active.
                            viewModel.FacebookPanel.CheckLoggedInUser();
                            viewModel.FacebookPanel.UpdateFields(bundleId, viewModel.ModelName, viewModel.BundleDisplayItem != null ? viewModel.BundleDisplayItem.Bundle.Description : string.Empty);
                            viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.ShareToFacebook);
                        }
                    });
            }
        }

        public ICommand ExportByEmailCommand
        {
            get
            {
                // This command is synchronous. GameAvatar builds hand the model straight to the
                // viewer's email sharing and close the menu, while other builds open the email
                // export panel with the name and description prefilled.
                return new MvxCommand(() =>
                    {
                        if (appInfoService.GetAppType() == ApplicationType.GameAvatar)
                        {
                            viewModel.ShareModelByEmail();
                            viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.None);
                        }
                        else
                        {
                            viewModel.ExportToEmailPanel.UpdateFields(viewModel.ModelName, viewModel.BundleDisplayItem != null ? viewModel.BundleDisplayItem.Bundle.Description : string.Empty);
                            viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.ExportToEmail);
                        }
                    });
            }
        }

        /// <summary>
        /// Controls whether the Sketchfab option applies, and it is true only in the Scanner
        /// application type.
        /// </summary>
        public bool IsSketchfabSharingSupported { get { return appInfoService.GetAppType() == ApplicationType.Scanner; } }
        #endregion

        #region Private methods
        /// <summary>
        /// Builds the per-export folder name, which is then made filename-safe. With bundleId 12,
        /// model "Head" and format "obj" the raw name is "12_Head_obj"; with bundleId -1 it is
        /// "Head_obj".
        /// </summary>
        private string ExportFolderName(string modelName, string format)
        {
            string prefix = bundleId >= 0 ? bundleId + "_" : string.Empty;
            string folderName = prefix + modelName + "_" + format;
            folderName = fileHelperService.StringToValidFilename(folderName);
            return folderName;
        }

        /// <summary>
        /// Returns null when the user picks no folder, and callers treat that as a silent cancel.
        /// Otherwise the format-specific subfolder is created if needed and its path returned.
        /// </summary>
        private string GetOutputDirectory(string format)
        {
            // Make the base dir
            string browsedDirectory = fileHelperService.BrowseDirectory();
            if (string.IsNullOrEmpty(browsedDirectory))
                return null;

            string outputDirectory = System.IO.Path.Combine(browsedDirectory, ExportFolderName(modelName, format));
            fileStore.EnsureFolderExists(outputDirectory);

            return outputDirectory;
        }

        /// <summary>
        /// Trigger model export
        /// </summary>
        private async void SaveToFile(string fileExtension, string dialogProcessTitle, string dialogFailedTitle, 
            Func<string, string, ScanningSdkStatus> savingMethod, Func<string, string, ScanningSdkStatus> forcedSavingMethod)
        {
            // Closes the share menu before any dialog or folder browser appears.
            viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.None);

            // The dialog is created before the try so that every catch block can report through
            // it. Its Yes button stays disabled while work is running.
            ProgressDialogDisplayItem progressDialogDisplayItem = new ProgressDialogDisplayItem()
                { Description = Localization.SharePleaseWait, Title = dialogProcessTitle, YesButtonEnabled = false };

            try
            {
                // The folder is chosen and created before the license check, so it can exist even
                // when the export is refused afterwards.
                string destinationSceneFolderPath = GetOutputDirectory(fileExtension);
                if (string.IsNullOrEmpty(destinationSceneFolderPath))
                    return;

                LicenseStatus licenseStatus = await licenseService.GetLicenseStatus();
                
                // Out of free exports: the license service drives the shown dialog and may refresh
                // the license. The early return skips the final wait at the end of the method, as
                // does every return inside the try.
                if (licenseStatus == LicenseStatus.NO_LICENSE)
                {
                    viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, progressDialogDisplayItem);
                    bool noVideoAdListenerNotified = await licenseService.NotifyRanOutOfFreeExports(progressDialogDisplayItem);
                    if (noVideoAdListenerNotified)
                    {
                        await viewModel.UpdateLicense();
                    }
                    return;
                }

                // The invalid-license case follows the same pattern as NO_LICENSE but uses a
                // different notification.
                if (licenseStatus == LicenseStatus.LICENSE_INVALID)
                {
                    viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, progressDialogDisplayItem);
                    bool unableToDownloadExportModelDialogListenerNotified = await licenseService.NotifyLicenseNotValid(progressDialogDisplayItem);
                    if (unableToDownloadExportModelDialogListenerNotified)
                    {
                        await viewModel.UpdateLicense();
                    }
                    return;
                }

                // From here on the dialog is visible for every remaining license state, so later
                // updates land on a shown dialog.
                viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, progressDialogDisplayItem);
                // The model keeps the bundle's mesh file name with its extension swapped for the
                // chosen format. The texture keeps the bundle's texture file name.
                string destinationModelFilePath = System.IO.Path.Combine(destinationSceneFolderPath, System.IO.Path.ChangeExtension(BundleFileUtility.fileName[BundleFile.MODEL_MESH_PLY], fileExtension));
                string destinationTexturePath = System.IO.Path.Combine(destinationSceneFolderPath, BundleFileUtility.fileName[BundleFile.MODEL_TEXTURE]);
                
                ScanningSdkStatus status;

                if (licenseStatus == LicenseStatus.LICENSE_VALID)
                {
                    analyticsService.TrackEvent(AnalyticsCategory.Licensing, "Export with valid license", null);
                    // The conversion runs on the thread pool, and the status is awaited back in
                    // this method.
                    status = await Task.Run(() =>
                        savingMethod(modelFile, destinationModelFilePath));
                }
                else if (licenseStatus == LicenseStatus.HAS_FREE_EXPORTS)
                {
                    // A false result ends the export silently, with no error dialog and no final
                    // wait.
                    bool didNotifyOnFreeExports = await licenseService.NotifyOnFreeExports(progressDialogDisplayItem);
                    if (!didNotifyOnFreeExports)
                    {
                        return;
                    }
                    // The earlier dialog is replaced by a fresh one that is shown and then set to
                    // the working state. Later updates and the catch blocks all act on this new
                    // instance.
                    progressDialogDisplayItem = new ProgressDialogDisplayItem();
                    viewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ProgressDialog, progressDialogDisplayItem);
                    progressDialogDisplayItem.Update(Localization.SharePleaseWait, dialogProcessTitle, yesButtonEnabled: true, noButtonEnabled: false);

                    // The forced saving method runs only when the service approves this free
                    // export. A refusal is mapped to the license-error status.
                    bool exportApproved = await licenseService.CommitExport();
                    if (exportApproved)
                    {
                        analyticsService.TrackEvent(AnalyticsCategory.Licensing, "Free export approved", null);
                        status = await Task.Run(() =>
                            forcedSavingMethod(modelFile, destinationModelFilePath));
                    }
                    else
                    {
                        status = ScanningSdkStatus.SCANNING_SDK_LICENSE_ERROR;
                    }
                }
                else
                {
                    // Any other license state is treated as a license error.
                    status = ScanningSdkStatus.SCANNING_SDK_LICENSE_ERROR;
                }

                // A license error becomes LicenseNotValidException and is handled below. OK copies
                // the texture. Any other status becomes a generic exception carrying its numeric
                // code, which the last catch reports as a failed save.
                switch (status)
                {
                    case ScanningSdkStatus.SCANNING_SDK_LICENSE_ERROR:
                        Mvx.Error("Valid license not found");
                        throw new LicenseNotValidException();
                    case ScanningSdkStatus.SCANNING_SDK_OK:
                        Mvx.Trace("Model {0} was successfully converted to {1}", modelFile, destinationModelFilePath);
                        fileHelperService.CopyFile(textureFile, destinationTexturePath);
                        break;
                    default:
                        string errorMessage = string.Format("Model {0} was not successfully converted to {1} with error code {2}", modelFile, destinationModelFilePath, (int)status);
                        throw new Exception(errorMessage);
                }
                // On success the dialog shows the destination folder and is enabled for closing,
                // and the analytics event records the format in upper case, for example "Format:
                // OBJ".
                progressDialogDisplayItem.Update(destinationSceneFolderPath, Localization.ShareModelSuccessfullyExported, true);
                analyticsService.TrackEvent(AnalyticsCategory.ModelSaving, string.Format("Format: {0}", fileExtension.ToUpper()), "OK");
            }
            catch (FreeLicenseCommitException exception)
            {
                // Shows the exception's own user message with only an OK button, then returns
                // after the user closes the dialog.
                progressDialogDisplayItem.Update(exception.UserMessage, Localization.ErrorOccured, true, false, Localization.OK);
                await progressDialogDisplayItem.WaitForCloseAsync();
                return;
            }
            catch (LicenseNotValidException exception)
            {
                // Offers a route to the profile options. The profile panel opens only when the
                // dialog closes with the affirmative answer.
                progressDialogDisplayItem.Update(Localization.ValidLicenseNotFound, Localization.UnableToExecuteModelConversion, true, true, Localization.ExploreProfileOptions, Localization.Cancel);
                bool openProfilePanel = await progressDialogDisplayItem.WaitForCloseAsync();
                if (openProfilePanel)
                {
                    viewModel.OpenProfilePanel();
                }
                return;
            }
            catch (NoConnectionException exception)
            {
                // A missing connection gets its own message and an OK-only dialog, and no failure
                // is tracked.
                progressDialogDisplayItem.Update(Localization.DialogNotPossibleDownloadWithoutInternet, Localization.DialogNoConnection, true, null, Localization.OK);
                await progressDialogDisplayItem.WaitForCloseAsync();
                return;
            }
            catch (Exception exception)
            {
                // Catches everything else, including the generic conversion failure thrown above.
                // It logs the full exception, shows the support message and tracks "Failed", then
                // falls through to the shared wait below.
                Mvx.Error("Exception during saving model as {0}: {1}", fileExtension.ToUpper(), exception.ToString());
                progressDialogDisplayItem.Update(Localization.ContactToSupport, dialogFailedTitle, true);
                analyticsService.TrackEvent(AnalyticsCategory.ModelSaving, string.Format("Format: {0}", fileExtension.ToUpper()), "Failed");
            }
            // Reached only after success or the generic failure, and it keeps the method alive
            // until the user closes the result dialog.
            await progressDialogDisplayItem.WaitForCloseAsync();
        }

        /// <summary>
        /// Returns true at once unless the export service is commercial and the bundle id is
        /// positive. In that case the user confirms a warning naming their email, and the result is
        /// whatever the export panel returns when it closes. Cancelling the prompt returns false.
        /// </summary>
        private async Task<bool> MakeExportForBusinessAccountAsync()
        {
            if (exportService.IsCommercial && bundleId > 0)
            {
                bool result = await userInteraction.ConfirmAsync(string.Format(Localization.ExportWarningMessage, userService.CurrentUser.Email),
                    Localization.ExportTitle, Localization.Continue, Localization.Cancel);

                if (result)
                {
                    viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.Export);
                    return await viewModel.ExportPanel.WaitForCloseAsync();
                }
                return false;
            }
            return true;
        }
        #endregion
    }
}
