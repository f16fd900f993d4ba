/*
 * Checks a release server for a newer app version, downloads the matching installer, and launches
 * it. State flows through fields between calls. CheckForUpdatesAsync sets latestVersion and
 * latestRSSDKVersion. DownloadUpdatesAsync uses them to choose and fetch installerName into the
 * Updates folder. TryUpdateApp then runs that file and shuts the app down. Calling a step out of
 * order makes it log an error and report failure or do nothing. Download progress and completion
 * are reported through events, and each step is also sent to analytics.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Update;
using pelvatra.UserInteractionPlugin;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

namespace pelvatra.Windows.Services
{
    public class UpdatingService : IUpdatingService
    {
        /// <summary>
        /// The PELVATRA_UPDATE_SERVER environment variable overrides the built-in server. The value
        /// is used as a prefix and must end with a slash, because file names are appended directly.
        /// </summary>
        protected readonly string updateServer = Environment.GetEnvironmentVariable("PELVATRA_UPDATE_SERVER") ?? "https://releases.scanner-updates.example/scanner-app/";
        protected readonly string versionFile = "app.version";

        protected readonly string setupFilePattern = "pelvatra_scanner_{0}.exe";
        protected readonly string msiFilePattern = "pelvatra_scanner_{0}.msi";

        protected readonly string updatesFolderName = "Updates";

        protected IApplicationInfoService applicationService = Mvx.Resolve<IApplicationInfoService>();
        protected IMvxFileStore fileStore = Mvx.Resolve<IMvxFileStore>();
        protected IUserInteraction userInteraction = Mvx.Resolve<IUserInteraction>();
        protected IAnalyticsService analyticsService = Mvx.Resolve<IAnalyticsService>();
        protected IFileHelperService fileHelperService = Mvx.Resolve<IFileHelperService>();

        /// <summary>
        /// These are filled by CheckForUpdates and read by DeterminateDownloadingFile. They stay
        /// null until a check parses the server file.
        /// </summary>
        private Version currentVersion;
        private Version latestVersion;
        private Version latestRSSDKVersion;

        private string installerName;

        private WebClient webClient;

        private UpdatingState currentState;
        public UpdatingState CurrentState
        {
            get { return currentState; }
            private set { currentState = value; }
        }

        public event Action<bool> DownloadingComplete;
        public event Action<int> DownloadingProgressChanged;

        public async Task<UpdatingState> CheckForUpdatesAsync()
        {
            try
            {
                CurrentState = await CheckForUpdates();
                return CurrentState;
            }
            catch (Exception e)
            {
                Mvx.Error("Exception during checking for updates: {0}", e);

                // Any failure is reported as NoUpdates, so callers never see an exception from the
                // check.
                CurrentState = UpdatingState.NoUpdates;
                return CurrentState;
            }
        }

        public void DownloadUpdatesAsync()
        {
            try
            {
                analyticsService.TrackEvent(AnalyticsCategory.Update, "Downloading");

                string updatesFolderPath = fileStore.NativePath(updatesFolderName);
                // The Updates folder is emptied before each download, so only the new installer
                // remains there.
                fileStore.CleanDirectory(updatesFolderPath);

                // A null result means no successful check has run yet. The download is then
                // reported as failed without contacting the server.
                installerName = DeterminateDownloadingFile();
                if (String.IsNullOrWhiteSpace(installerName))
                {
                    Mvx.Error("Couldn't determinate file to download");
                    InvokeDownloadingComplete(false);
                    return;
                }

                webClient = new WebClient();
                string updateInstallerUrl = String.Format("{0}{1}", updateServer, installerName);
                string installerLocalFilename = Path.Combine(updatesFolderPath, installerName);

                Mvx.Trace("Downloading updates. Installer name: {0}, installer url: {1}, installer local file: {2}", installerName, updateInstallerUrl, installerLocalFilename);

                webClient.DownloadProgressChanged += (o, e) =>
                {
                    // Progress is logged and forwarded only while someone is subscribed.
                    if (DownloadingProgressChanged != null)
                    {
                        Mvx.Trace("Updates downloading progress: {0}%", e.ProgressPercentage);
                        DownloadingProgressChanged(e.ProgressPercentage);
                    }
                };

                webClient.DownloadFileCompleted += (o, e) =>
                {
                    if (e.Error == null)
                    {
                        Mvx.Trace("Update downloaded: cancelled: {0}", e.Cancelled);
                    }
                    else
                    {
                        Mvx.Error("Update downloading failed: {0}", e.Error);
                    }

                    // Success requires both no error and no cancellation. A download stopped by
                    // CancelDownloading therefore completes with false.
                    InvokeDownloadingComplete(!(e.Cancelled) && e.Error == null);
                };

                webClient.DownloadFileAsync(new Uri(updateInstallerUrl), installerLocalFilename);
            }
            catch (Exception e)
            {
                Mvx.Error("Exception during downlaoding updates: {0}", e);
                InvokeDownloadingComplete(false);
            }
        }

        public void TryUpdateApp()
        {
            try
            {
                // installerName is set only by DownloadUpdatesAsync in this instance. Without that
                // step there is nothing to run.
                if (String.IsNullOrWhiteSpace(installerName))
                {
                    Mvx.Error("Couldn't update application: installer was determinated");
                    return;
                }

                string installerFileName = Path.Combine(fileStore.NativePath(updatesFolderName), installerName);

                // The installer gets /passive and the installation directory as TARGETDIR. The
                // space before the closing quote keeps a trailing backslash in that path from
                // being read as an escaped quote. The app then shuts down right after starting the
                // installer, without waiting for it.
                Mvx.Trace("Start update app: {0}", installerFileName);

                analyticsService.TrackEvent(AnalyticsCategory.Update, "Install");

                // Starting the downloaded exe that will atomatically install itself. 
                Process.Start(new ProcessStartInfo()
                {
                    FileName = installerFileName,
                    WindowStyle = ProcessWindowStyle.Normal,
                    CreateNoWindow = false,

                    Arguments = String.Format("/passive TARGETDIR=\"{0} \" run=1", fileHelperService.GetInstallationDirectoryPath())
                });

                // close current application
                Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                Mvx.Error("Exception during running MSI installer: {0}", e);
            }
        }

        public void CancelDownloading()
        {
            try
            {
                if (webClient != null)
                {
                    // Before any download has started, webClient is null and this does nothing.
                    webClient.CancelAsync();
                }
            }
            catch (Exception e)
            {
                Mvx.Error("Exception during cancelling downloading updates: {0}", e);
            }
        }

        private void InvokeDownloadingComplete(bool isSuccess)
        {
            // Every completion path, including early failures, passes through here, so analytics
            // records each outcome once.
            analyticsService.TrackEvent(AnalyticsCategory.Update, isSuccess ? "Downloaded" : "Not downloaded");

            if (DownloadingComplete != null)
            {
                DownloadingComplete(isSuccess);
            }
        }

        private async Task<UpdatingState> CheckForUpdates()
        {
            Mvx.Trace("Starting check for updates");

            try
            {
                // The allowed protocols are set process-wide before the request, so TLS 1.1 and
                // 1.2 servers can be reached.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // A current version such as "Unknown", which new Version cannot parse, throws into
                // the catch below and yields NoUpdates.
                currentVersion = new Version(applicationService.GetVersion());

                string versionString = await Mvx.Resolve<Core.Services.Network.INetworkService>().GetNewHttpClient().GetStringAsync(String.Format("{0}{1}", updateServer, versionFile));

                Mvx.Trace("CheckForUpdates: got version info: {0}", versionString);

                string[] lines = versionString.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

                if (lines.Length < 1 || lines[0] == null)
                {
                    Mvx.Warning("CheckForUpdates: couldn't determinate latest version. Version info: {0}", versionString);
                    return UpdatingState.NoUpdates;
                }

                // An empty or malformed first line stops the check with NoUpdates and leaves
                // latestVersion null.
                if (!Version.TryParse(lines[0], out latestVersion))
                {
                    Mvx.Warning("CheckForUpdates: couldn't parse latest version: {0}", lines[0]);
                    return UpdatingState.NoUpdates;
                }

                // A missing second line and an unparsable one both end with latestRSSDKVersion
                // null, because TryParse sets its output to null on failure.
                if (lines.Length >= 2 && lines[1] != null)
                {
                    if (!Version.TryParse(lines[1], out latestRSSDKVersion))
                    {
                        Mvx.Warning("CheckForUpdates: couldn't parse latest RS SDK version: {0}", lines[1]);
                    }
                }
                else
                {
                    Mvx.Trace("CheckForUpdates: there is no RS SDK version");
                    latestRSSDKVersion = null;
                }

                Mvx.Trace("Check for updates, current  app\\rs sdk versions: {0}\\{1}, server versions: {2}\\{3}", currentVersion, RealSenseScanningApi.RSSdkVersion,
                    latestVersion != null ? latestVersion.ToString() : "NULL",
                    latestRSSDKVersion != null ? latestRSSDKVersion.ToString() : "NULL");
            }
            catch (Exception e)
            {
                Mvx.Error("Exception during getting latest version file: {0}", e);
                return UpdatingState.NoUpdates;
            }

            if (latestVersion.CompareTo(currentVersion) > 0)
            {
                Mvx.Trace("Update availbale");
                return UpdatingState.UpdateAvailable;
            }

            Mvx.Trace("There are no updates");
            return UpdatingState.NoUpdates;
        }

        private string DeterminateDownloadingFile()
        {
            if (latestVersion == null)
            {
                Mvx.Error("Couldn't determinate downloading file - latest version is null");
                return null;
            }

            // An SDK version that differs from RSSdkVersion selects the setup exe, such as
            // pelvatra_scanner_2.1.0.0.exe. A matching or unknown SDK version falls through to the
            // .msi with the same version.
            if (latestRSSDKVersion != null)
            {
                if (latestRSSDKVersion.CompareTo(RealSenseScanningApi.RSSdkVersion) != 0)
                {
                    return String.Format(setupFilePattern, latestVersion);
                }
            }
            else
            {
                Mvx.Warning("DeterminateDownloadingFile - latest RSSDK undeterminated");
            }

            return String.Format(msiFilePattern, latestVersion);
        }
    }
}
