/*
 * Manages licensing: a license file saved in the file store's root folder is read by the native
 * shared library to report validity, and a free-export quota is tracked per hardware fingerprint
 * in the local data store. The constructor must run first; it copies plugins, points the native
 * library at the license folder and reads the fingerprint. UpdateLicense downloads the file from
 * the network service under a static semaphore, and UpdateLicenseInfo then reads the native
 * license info and raises LicenseUpdated. CommitExport registers a free export with the server and
 * updates the stored count that the quota methods and GetLicenseStatus read. The Notify methods
 * show dialogs and return the closing result.
 */
using System;
using static pelvatra.Core.SharedLibrary;
using System.Threading.Tasks;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using System.IO;
using System.Diagnostics;
using System.Net;
using ModernHttpClient;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Exceptions;
using MvvmCross.Platform.Exceptions;
using System.Threading;
using System.Net.Http;
using MvvmCross.Plugins.File;
using pelvatra.Core.Services.FileSystem;
using MvvmCross.Platform;
using System.IO.Compression;
using SQLite;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.ViewModels.DisplayItems;
using pelvatra.Core.DllImport;
using pelvatra.Core.Services.Time;

namespace pelvatra.Core.Services.Auth
{
    public class LicenseService : ILicenseService
    {
        /// <summary>
        /// Free export quota per hardware fingerprint; CommitExport pins the stored count to this
        /// value when the server answers 402, so FreeExportsLeft then gives 0.
        /// </summary>
        private const int MAX_FREE_EXPORTS = 3;

        private readonly IDataStore dataStore;
        private readonly UserInteractionPlugin.IUserInteraction userInteraction;
        private readonly IUserService userService;
        private readonly INetworkService networkService;
        private readonly IMvxFileStore fileStore;
        private readonly IFileHelperService fileHelperService;
        private readonly IAnalyticsService analyticsService;
        private readonly ITimeProviderService timeProviderService;

        /// <summary>
        /// Static with a count of 1, so across every LicenseService instance only one
        /// download-and-save of the license file runs at a time.
        /// </summary>
        private static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Copies the installation's plugins folder into the file store's plugins folder once:
        /// nothing happens when the installation folder is missing or the target already exists, so
        /// files already in the store are kept.
        /// </summary>
        private static void InitPlugins(IFileHelperService fileHelperService, IMvxFileStore fileStore)
        {
            const string pluginsDir = "plugins";

            var licensePluginsDir = fileStore.NativePath(pluginsDir);

            var installationPluginsDir = Path.Combine(fileHelperService.GetInstallationDirectoryPath(), pluginsDir);

            if (fileStore.FolderExists(installationPluginsDir))
                if (!fileStore.FolderExists(licensePluginsDir))
                    fileStore.TryCopy(installationPluginsDir, licensePluginsDir, true);
        }

        /// <summary>
        /// Native path of the file store root; license files are saved here and the native library
        /// is told to read from here.
        /// </summary>
        readonly string licenseDirectory;
        /// <summary>
        /// Read once at construction; sent as device id when downloading, used as the key of
        /// DeviceExports rows and sent with each export commit.
        /// </summary>
        readonly string hardwareFingerprint;

        public LicenseService(IDataStore dataStore, UserInteractionPlugin.IUserInteraction userInteraction, IUserService userService, INetworkService networkService, IMvxFileStore mvxFileStore, IFileHelperService fileHelperService, IAnalyticsService analyticsService, ITimeProviderService timeProviderService)
        {
            this.dataStore = dataStore;
            this.userInteraction = userInteraction;
            this.userService = userService;
            this.fileStore = mvxFileStore;
            this.networkService = networkService;
            this.fileHelperService = fileHelperService;
            this.analyticsService = analyticsService;
            this.timeProviderService = timeProviderService;

            InitPlugins(fileHelperService, this.fileStore);

            // NativePath of an empty string resolves to the file store's root folder.
            licenseDirectory = fileStore.NativePath(string.Empty);
            // Set before any license info is read, so later GetLicenseInfo calls see the file
            // saved into licenseDirectory.
            SharedLibrary.LicenseMethods.SetLicenseLocation(licenseDirectory);

            hardwareFingerprint = SharedLibrary.LicenseMethods.GetHardwareFingerprint();
        }

        /// <summary>
        /// Interactive update: needs a signed-in, non-anonymous user and a connected scanner, then
        /// downloads and reports the outcome in the dialog. Returns true only on SUCCESS. The two
        /// early exits return without refreshing license info; every download outcome falls through
        /// to UpdateLicenseInfo.
        /// </summary>
        public async Task<bool> UpdateLicense(ProgressDialogDisplayItem dialog, Action redirectToSignin, Func<Task> redirectToBuy, CancellationToken cancelToken)
        {
            analyticsService.TrackEvent(AnalyticsCategory.Licensing, "Update License");

            bool success = false;

            // An empty or whitespace sensor id is taken as no scanner connected and stops the
            // update before any network call.
            var sensorId = LicenseMethods.GetSensorId();
            
            if (userService.CurrentUser == null || userService.CurrentUser.IsAnonymous)
            {
                dialog.Update(Resources.Localization.DialogNeedBeSignedIn, Resources.Localization.DialogUnableUpdateTheLicense, true, true, Resources.Localization.ProfileSignIn, Resources.Localization.Cancel);

                // The result only decides whether redirectToSignin runs; either way false is
                // returned.
                bool signInPresed = await dialog.WaitForCloseAsync();
                if (signInPresed)
                {
                    redirectToSignin();
                }
                return false;
            }
            else if (string.IsNullOrWhiteSpace(sensorId))
            {
                dialog.Update(Resources.Localization.DialogNeedConnectScannerToUpdateLicense, Resources.Localization.DialogUnableUpdateTheLicense, true, false, Resources.Localization.OK);
                return false;
            }
            else
            {
                var result = await UpdateLicense(sensorId, hardwareFingerprint);

                switch (result)
                {
                    case LicenseUpdateResult.SUCCESS:
                        success = true;
                        analyticsService.TrackEvent(AnalyticsCategory.Licensing, "License successfully updated");
                        dialog.Update(Resources.Localization.DialogLicenseUpdated, Resources.Localization.DialogSuccess, true, false, Resources.Localization.OK);
                        break;
                    case LicenseUpdateResult.NO_CONNECTION:
                        dialog.Update(Resources.Localization.DialogNotPossibleDownloadWithoutInternet, Resources.Localization.DialogNoConnection, true, false, Resources.Localization.OK);
                        break;
                    case LicenseUpdateResult.ERROR:
                        analyticsService.TrackEvent(AnalyticsCategory.Licensing, "Error occured during license update");
                        dialog.Update(Resources.Localization.DialogErrorDuringLicenseUpdate, Resources.Localization.ErrorOccured, true, false, Resources.Localization.OK);
                        break;
                    case LicenseUpdateResult.NO_AVAILABLE_LICENSE:
                        analyticsService.TrackEvent(AnalyticsCategory.Licensing, "No available license found. Redirecting to buy");
                        // This outcome leaves the dialog untouched; after the buy redirect
                        // finishes, license info is still refreshed and false is returned.
                        await redirectToBuy();
                        break;
                    default:
                        break;
                }
            }

            // Runs for all four download outcomes, failures included, so LicenseUpdated listeners
            // get the current native state.
            await UpdateLicenseInfo();

            return success;
        }

        /// <summary>
        /// Silent refresh with no dialog: only when the native library reports the license invalid
        /// does it try a download and publish new info; the download result is ignored and the
        /// sensor id is not checked for empty.
        /// </summary>
        public async Task UpdateLicenseIfNeed()
        {
            // The native call is moved to the thread pool so the caller's thread is not blocked
            // while it runs.
            var licenseInfo = await Task.Run(() => SharedLibrary.LicenseMethods.GetLicenseInfo());
            if (!licenseInfo.valid)
            {
                var sensorId = LicenseMethods.GetSensorId();
                await UpdateLicense(sensorId, hardwareFingerprint);
                await UpdateLicenseInfo();
            }
        }

        /// <summary>
        /// Returns SUCCESS only when the file was fetched and saved; a failed response gives
        /// NO_AVAILABLE_LICENSE, an HttpRequestException gives NO_CONNECTION, and any other
        /// exception, IO included, gives ERROR. No exception escapes.
        /// </summary>
        public async Task<LicenseUpdateResult> UpdateLicense(string sensorId, string deviceId)
        {
            // Waits without a timeout or token; the outer finally releases the semaphore on every
            // return path, including the early ones inside the catches.
            await semaphore.WaitAsync();
            try
            {
                try
                {
                    Mvx.Trace("Updating license");
                    var licenseFileResponse = await networkService.GetLicenseFile(sensorId, deviceId);
                    if (licenseFileResponse.IsFailed)
                    {
                        Mvx.Trace("No license found on server");
                        return LicenseUpdateResult.NO_AVAILABLE_LICENSE;
                    }

                    var licenseFile = licenseFileResponse.Content;
                    // Written to licenseDirectory, the location handed to the native library in
                    // the constructor.
                    await licenseFile.Save(fileStore, licenseDirectory);
                }
                catch (HttpRequestException ex)
                {
                    Mvx.Warning("Exception during license updating: {0}", ex);
                    return LicenseUpdateResult.NO_CONNECTION;
                }
                catch (IOException ex)
                {
                    Mvx.Warning("IO exception during license updating: {0}", ex);
                    return LicenseUpdateResult.ERROR;
                }
                catch (Exception ex)
                {
                    Mvx.Warning("Exception during license updating: {0}", ex);
                    return LicenseUpdateResult.ERROR;
                }
            }
            finally
            {
                semaphore.Release();
            }

            // Reached only when the try block finished without hitting one of its returns.
            return LicenseUpdateResult.SUCCESS;
        }

        /// <summary>
        /// Turns native license info into LicenseProperties: an expiry time when valid, otherwise
        /// the remaining free exports, then publishes it through LicenseUpdated.
        /// </summary>
        public async Task UpdateLicenseInfo()
        {
            var licenseInfo = await Task.Run(() => SharedLibrary.LicenseMethods.GetLicenseInfo());
            LicenseProperties licenseProperties;
            if (licenseInfo.valid)
            {
                // validUntil is seconds since the Unix epoch in UTC; for example 86400 gives 2
                // January 1970 00:00 UTC, then converted to local time.
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime time = epoch.AddSeconds(licenseInfo.validUntil).ToLocalTime();


                Mvx.Warning("Valid until: {0}", licenseInfo.validUntil);

                licenseProperties = new LicenseProperties(time);
            }
            else
            {
                // Without a valid license the remaining quota is sent instead; for example 1
                // export done gives 3 - 1 = 2.
                var exportsUsed = FreeExportsDone();
                licenseProperties = new LicenseProperties(MAX_FREE_EXPORTS - exportsUsed);
            }
            analyticsService.TrackEvent(AnalyticsCategory.Licensing, string.Format("License information updated. License is valid: {0}", licenseProperties.HasValidLicense));
            // With no subscribers the null-conditional call does nothing.
            LicenseUpdated?.Invoke(licenseProperties);
        }

        /// <summary>
        /// Records one free export: makes sure a user exists (signing up anonymously if none),
        /// commits under a fresh id, then updates the local count. Returns true on 200 and false on
        /// 402; other statuses throw without touching the count.
        /// </summary>
        public async Task<bool> CommitExport()
        {
            if (userService.CurrentUser == null)
            {
                // If anonymous sign-up fails, NoConnectionException is thrown before any commit or
                // count change.
                UserServiceResponse response = await userService.SignUpAnonymous();
                if (!response.IsOk)
                {
                    Mvx.Error("Unable to create temp user");
                    throw new NoConnectionException("Unable to create temp user");
                }
            }

            // A new GUID per call, so each commit is sent as a distinct export.
            var exportId = System.Guid.NewGuid().ToString();
            HttpStatusCode status = await networkService.CommitModelExport(hardwareFingerprint, exportId, userService.CurrentUser.Email);
            bool success;
            switch (status)
            {
                // free license limit reached
                case (HttpStatusCode)402: // PaymentRequired 402
                    Mvx.Error("Http: 402 Payment Required");
                    success = false;
                    break;
                // License commited
                case HttpStatusCode.OK: // 200
                    Mvx.Warning("Http: 200 OK");
                    success = true;
                    break;
                case HttpStatusCode.BadRequest: // 400
                    Mvx.Error("Http: 400 Bad Request");
                    throw new FreeLicenseCommitException(status);
                case HttpStatusCode.Unauthorized: // 401
                    Mvx.Error("Http: 401 Unauthorized");
                    throw new FreeLicenseCommitException(status);
                default:
                    var msg = "Http: " + status;
                    Mvx.Error(msg);
                    throw new FreeLicenseCommitException(status);
            }

            // Count keyed by fingerprint: success adds one, 402 pins it at the quota so
            // IsFreeLimitReached turns true. For example 2 plus OK gives 3, and 1 plus 402 gives
            // 3.
            var exportCountItem = dataStore.GetSingleItem<DeviceExports>(d => d.HardwareFingerPrint == hardwareFingerprint);
            if (exportCountItem != null)
            {
                if (success)
                    exportCountItem.ExportsCount++;
                else
                    exportCountItem.ExportsCount = MAX_FREE_EXPORTS;

                dataStore.UpdateSingleItem(exportCountItem);
            }
            else
            {
                exportCountItem = new DeviceExports
                {
                    HardwareFingerPrint = hardwareFingerprint,
                    ExportsCount = success ? 1 : MAX_FREE_EXPORTS
                };
                // A new row goes through UpdateSingleItem as well; a first success stores 1, a
                // first 402 stores 3.
                dataStore.UpdateSingleItem(exportCountItem);
            }

            analyticsService.TrackEvent(AnalyticsCategory.Licensing, string.Format("Free export for hardware id = {0}, Successful = {1}, Free exports made = {2}", hardwareFingerprint, success, exportCountItem.ExportsCount));

            return success;
        }

        public int FreeExportsLeft()
        {
            var done = FreeExportsDone();
            return MAX_FREE_EXPORTS - done;
        }

        /// <summary>
        /// A missing row counts as zero exports, so an unseen fingerprint starts with the full
        /// quota of 3.
        /// </summary>
        public int FreeExportsDone()
        {
            var exportCountItem = dataStore.GetSingleItem<DeviceExports>(d => d.HardwareFingerPrint == this.hardwareFingerprint);
            if (exportCountItem == null)
                return 0;
            return exportCountItem.ExportsCount;
        }

        public bool IsFreeLimitReached()
        {
            return FreeExportsDone() >= MAX_FREE_EXPORTS;
        }

        /// <summary>
        /// Checks in order: a valid license wins, then an existing but invalid license, and only
        /// without any license file does the free quota decide.
        /// </summary>
        public async Task<LicenseStatus> GetLicenseStatus()
        {
            // Some computers have broken clocks, check if the download from Network Time Protocol was successful
            long time = await timeProviderService.GetNtpTimeAsync();
            // A non-positive NTP result is treated as a failed download; UpdateDateTime is then
            // skipped and the library checks the license against whatever time it already has.
            if (time > 0)
                LicenseMethods.UpdateDateTime(time);

            var licenseInfo = await Task.Run(() => SharedLibrary.LicenseMethods.GetLicenseInfo());

            if (licenseInfo.valid)
                return LicenseStatus.LICENSE_VALID;
            // A present but invalid license is reported as LICENSE_INVALID before the quota is
            // looked at, so free exports are not offered in that case.
            if (licenseInfo.exists)
                return LicenseStatus.LICENSE_INVALID;
            if (IsFreeLimitReached())
                return LicenseStatus.NO_LICENSE;
            return LicenseStatus.HAS_FREE_EXPORTS;
        }

        public event Action<LicenseProperties> LicenseUpdated;

        /// <summary>
        /// Shows the remaining free exports and returns the dialog's close result, so the caller
        /// can go on or stop.
        /// </summary>
        public async Task<bool> NotifyOnFreeExports(ProgressDialogDisplayItem dialog)
        {
            var freeExportsLeft = FreeExportsLeft();
            var message = string.Format(Resources.Localization.DialogYouHaveFreeExportsLeft, freeExportsLeft);
            dialog.Update(message, Resources.Localization.DialogFreeExports, true, true, Resources.Localization.OK, Resources.Localization.Cancel);
            dialog.NoButtonEnabled = true;
            var okPressed = await dialog.WaitForCloseAsync();

            return okPressed;
        }

        public async Task<bool> NotifyRanOutOfFreeExports(ProgressDialogDisplayItem dialog)
        {
            // The message is formatted with the total quota, not with the remaining count.
            var message = string.Format(Resources.Localization.DialogNeedLicenseToProceed, MAX_FREE_EXPORTS);
            dialog.Update(message, Resources.Localization.DialogNoFreeModelExportsAreAvailable, true, true, Resources.Localization.UpdateLicense, Resources.Localization.Cancel);
            var buyButtonPressed = await dialog.WaitForCloseAsync();

            return buyButtonPressed;
        }

        public async Task<bool> NotifyLicenseNotValid(ProgressDialogDisplayItem dialog)
        {
            // The same localized text serves as both message and title.
            dialog.Update(Resources.Localization.DialogInvalidLicense, Resources.Localization.DialogInvalidLicense, true, true, Resources.Localization.UpdateLicense, Resources.Localization.Cancel);
            var buyButtonPressed = await dialog.WaitForCloseAsync();

            return buyButtonPressed;
        }
    }
}
