/*
 * Installs a product from a folder of installers: it looks in the current directory for a runtime
 * setup executable and a product MSI whose names match versioned regex patterns, runs them one
 * after the other as child processes, and maps the result to a process exit code. Main reads
 * switches and key=value pairs from the command line and folds them into a pelvaTraInstallParams
 * value, which GetPelvaTraInstallerArguments turns into the MSI's argument string. The runtime
 * step comes first and only logs its failure, so the exit code depends only on the MSI step.
 * ClickOnceInstaller is a separate helper that turns the asynchronous InPlaceHostingManager
 * download into one blocking call, using a shared AutoResetEvent and success flag that its event
 * handlers set.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Deployment.Application;

namespace pelvatra.Windows.Installers.Setup
{
    // return codes for setup
    enum ReturnCodes : int
    {
        /// <summary>
        /// Values are returned from Main as the process exit code.
        /// </summary>
        Success = 0,
        Failure = 259,
        Cancel = 1602,
        /// <summary>
        /// InstallPelvaTra accepts this as well as Success, but Main still returns Success in that
        /// case, so the reboot request is not passed on.
        /// </summary>
        SuccessRebootRequired = 3010
    };

    // Application params for pelvaTra setup
    struct pelvaTraInstallParams
    {
        /// <summary>
        /// Also makes Main hide the console and adds /quiet to the MSI arguments.
        /// </summary>
        public bool isSilent;
        public bool createDesktopShortcut;
        public bool createStartMenuShortcut;
        public bool passiveMode;
        /// <summary>
        /// Raw value of a run= argument, forwarded as run=value; null when absent.
        /// </summary>
        public string runAppAfterSetup;
        /// <summary>
        /// Comes from TARGETDIR= with all double quotes stripped, then is wrapped in one pair of
        /// quotes again when the arguments are built.
        /// </summary>
        public string targetDir;
    }

    /// <summary>
    /// Each call blocks the calling thread until one of the handlers below signals completionEvent.
    /// </summary>
    public class ClickOnceInstaller
    {
        /// <summary>
        /// The manifest path is resolved against the current directory, so a relative
        /// applicationFile depends on the working directory. Constructor failures return false at
        /// once; otherwise the result is whatever isSuccess holds once the event fires.
        /// </summary>
        public bool InstallApplication(string applicationFile)
        {
            // Build the URI to the published application. 
            try
            {
                string manifestPath = Path.Combine(Directory.GetCurrentDirectory(), applicationFile);
                var uri = new Uri(manifestPath);
                iphm = new InPlaceHostingManager(uri, false);
            }
            catch (UriFormatException e)
            {
                Console.WriteLine("Cannot install the pelvaTra: " +
                    "The deployment manifest URL supplied is not a valid URL. " +
                    "Error: " + e.Message);
                return false;
            }
            catch (PlatformNotSupportedException e)
            {
                Console.WriteLine("Cannot install the pelvaTra: This program requires Windows XP or higher. " +
                    "Error: " + e.Message);
                return false;
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("Cannot install the pelvaTra: " +
                    "The deployment manifest URL supplied is not a valid URL. " +
                    "Error: " + e.Message);
                return false;
            }

            // isSuccess is cleared before starting because only the download-completed handler
            // sets it to true.
            isSuccess = false;
            // The handler is attached before GetManifestAsync so the completion can't be raised
            // before anyone is listening.
            iphm.GetManifestCompleted += new EventHandler<GetManifestCompletedEventArgs>(iphm_GetManifestCompleted);

            // Initiate the download of the application manifest.
            iphm.GetManifestAsync();

            // Every error path in the handlers calls Set, as does final success; without that this
            // wait would never return.
            completionEvent.WaitOne();

            return isSuccess;
        }

        /// <summary>
        /// Checks the downloaded manifest and starts the application download.
        /// </summary>
        private void iphm_GetManifestCompleted(object sender, GetManifestCompletedEventArgs e)
        {
            // Check for errors.
            if (e.Error != null)
            {
                Console.WriteLine("Could not download manifest for pelvaTra. Error: " + e.Error.Message);
                completionEvent.Set();
                return;
            }
            // Verify that the downloaded deployment manifest has a valid application reference and download location
            try
            {
                // Passing true grants the application trust as part of the check; any exception
                // ends the install with isSuccess still false.
                iphm.AssertApplicationRequirements(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while verifying the pelvaTra. Error: " + ex.Message);
                completionEvent.Set();
                return;
            }
            // Both handlers are attached before DownloadApplicationAsync starts, so no progress or
            // completion event is missed.
            iphm.DownloadProgressChanged += new EventHandler<DownloadProgressChangedEventArgs>(iphm_DownloadProgressChanged);
            iphm.DownloadApplicationCompleted += new EventHandler<DownloadApplicationCompletedEventArgs>(iphm_DownloadApplicationCompleted);

            // Use the DownloadApplicationAsync() method to download the client application; to check for known error scenarios; 
            // and to cause Windows to install the client application on your device.
            try
            {
                iphm.DownloadApplicationAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot initiate download of pelvaTra. Error: " + ex.Message);
                completionEvent.Set();
            }
        }

        /// <summary>
        /// This event can be used to notify the user that the download has completed successfully.
        /// </summary>
        private void iphm_DownloadApplicationCompleted(object sender, DownloadApplicationCompletedEventArgs e)
        {
            // Check for errors.
            if (e.Error != null)
            {
                Console.WriteLine("Could not download and install pelvaTra. Error: " + e.Error.Message);
                completionEvent.Set();
                return;
            }
            Console.WriteLine("pelvaTra installed!");
            // The flag is written before Set so the thread woken in InstallApplication reads true.
            isSuccess = true;
            completionEvent.Set();
            return;
        }

        /// <summary>
        /// This event can be used by the client application to indicate the progress of the application download.
        /// </summary>
        private void iphm_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Console.WriteLine("pelvaTra is downloading: {0}%", e.ProgressPercentage);
        }

        private InPlaceHostingManager iphm = null;
        private bool isSuccess = false;
        /// <summary>
        /// AutoResetEvent goes back to non-signalled after releasing the waiter, so the same
        /// instance can serve a later call.
        /// </summary>
        AutoResetEvent completionEvent = new AutoResetEvent(false);
    }

    class Program
    {
        // Start params of console
        const int SW_HIDE = 0;
        /// <summary>
        /// SW_HIDE is the value passed to ShowWindow when /silent is given.
        /// </summary>
        const int SW_SHOW = 5;

        // Wildcards for finding installers in current directory
        const string RS_SDK_RUNTIME_EXE_PATTERN = @"intel_rs_sdk_runtime_core_\d+.\d+.\d+.\d+.exe";
        /// <summary>
        /// Dots are regex wildcards and \d+ takes any digit run, e.g.
        /// "pelvatra_scanner_1.2.30.4.msi" matches.
        /// </summary>
        const string PELVATRA_MSI_PATTERN = @"pelvatra_scanner_\d+.\d+.\d+.\d+.msi";

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Returns Success only when the MSI runs and reports success; a missing or failed runtime
        /// installer is logged and the MSI still runs.
        /// </summary>
        static int Main(string[] args)
        {
            bool isSilent = FindCommandLineArgument(args, "/silent");
            if (isSilent)
            { 
                // try to hide cosole if this is silent installation
                try
                {
                    var windowHandle = GetConsoleWindow();
                    // The return value of ShowWindow is not checked; only exceptions are reported.
                    ShowWindow(windowHandle, SW_HIDE);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Couldn't hide console: {0}", ex.Message);
                }
            }

            // find RS SDK Runtime installer in current folder
            var rsSdkInstaller = FindFileInCurrentFolder(RS_SDK_RUNTIME_EXE_PATTERN);
            // FindFileInCurrentFolder returns an empty string when nothing matches, which this
            // check treats as "not found".
            if (!string.IsNullOrWhiteSpace(rsSdkInstaller))
            {
                // start install
                Console.WriteLine("Installing RS SDK runtime.");
                if (!InstallRSSDK(rsSdkInstaller, isSilent))
                {
                    Console.WriteLine("RS SDK runtime was not installed!");
                    // Don't return error code here. We want to continue pelvaTra installation.
                }
                else
                    Console.WriteLine("RS SDK runtime successfully installed!");
            }
            else
            {
                Console.WriteLine("RS SDK runtime installer was not found!");
                // Don't return error code here. We want to continue pelvaTra installation.
            }

            // find pelvaTra installer in current folder
            var pelvaTraInstaller = FindFileInCurrentFolder(PELVATRA_MSI_PATTERN);
            if (!string.IsNullOrWhiteSpace(pelvaTraInstaller))
            {
                // create app params
                var installParams = new pelvaTraInstallParams
                {
                    isSilent = isSilent,
                    createDesktopShortcut = !FindCommandLineArgument(args, "/noDesktopShortcut"),
                    createStartMenuShortcut = !FindCommandLineArgument(args, "/noStartMenuShortcut"),
                    passiveMode = FindCommandLineArgument(args, "/passive"),
                    targetDir = GetCommandLineArgumentValue(args, "TARGETDIR"),
                    runAppAfterSetup = GetCommandLineArgumentValue(args, "run")
                };

                // start install
                Console.WriteLine("Installing pelvaTra Scanner.");
                if (!InstallPelvaTra(pelvaTraInstaller, installParams))
                {
                    Console.WriteLine("pelvaTra Scanner was not installed!");
                    return (int)ReturnCodes.Failure;
                }
                Console.WriteLine("pelvaTra successfully installed!");
            }
            else
            {
                Console.WriteLine("pelvaTra installer was not found!");
                return (int)ReturnCodes.Failure;
            }

            return (int)ReturnCodes.Success;
        }

        static bool InstallRSSDK(string fileName, bool isSilent)
        {
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = fileName;
            if (isSilent)
                startInfo.Arguments = "--acceptlicense=yes --silent --no-progress";
            else
                startInfo.Arguments = "--acceptlicense=yes --silent";
            try
            {
                Process exeProcess = new Process();
                exeProcess.StartInfo = startInfo;

                if (!exeProcess.Start())
                {
                    Console.WriteLine("Couldn't start RS SDK runtime installation");
                    return false;
                }

                // Blocks until the runtime installer exits so the MSI never runs alongside it.
                exeProcess.WaitForExit();

                // 0                    success
                // After cancellation   user cancels downloading
                // 1609                 user cancels wizard without running the RS SDK installation

                if(exeProcess.ExitCode != 0)
                {
                    Console.WriteLine("RS SDK runtime returned code: {0}", exeProcess.ExitCode);
                }

                // Only exit code 0 counts as success, so 1609 or a code from a cancelled download
                // returns false after being logged.
                return exeProcess.ExitCode == 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception during insallation RS SDK: {0}", e);
                return false;
            }
        }

        static bool InstallPelvaTra(string fileName, pelvaTraInstallParams installParams)
        {
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = fileName;
            startInfo.Arguments = GetPelvaTraInstallerArguments(installParams);
            try
            {
                Process exeProcess = new Process();
                exeProcess.StartInfo = startInfo;

                if (!exeProcess.Start())
                {
                    Console.WriteLine("Couldn't start pelvaTra Scanner installation");
                    return false;
                }

                exeProcess.WaitForExit();

                // Both 0 and 3010 count as success; any other exit code returns false and makes
                // Main return Failure.
                return exeProcess.ExitCode == (int)ReturnCodes.Success || exeProcess.ExitCode == (int)ReturnCodes.SuccessRebootRequired;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception during pelvaTra insallation: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Uses ordinal, case-sensitive equality, so "/Silent" does not match "/silent".
        /// </summary>
        static bool FindCommandLineArgument(string[] args, string foundArg)
        {
            foreach (var arg in args)
                if (arg == foundArg)
                    return true;

            return false;
        }

        /// <summary>
        /// Returns the value of the first argument starting with "name="; e.g. TARGETDIR="C:\My
        /// App" yields C:\My App. An argument with nothing after '=' is skipped by the length
        /// check, and null means not found.
        /// </summary>
        static string GetCommandLineArgumentValue(string[] args, string foundArgs)
        {
            string prefix = string.Format("{0}=", foundArgs);
            foreach (var arg in args)
            {
                if (arg.Length > prefix.Length && string.Compare(arg.Substring(0, prefix.Length), prefix) == 0)
                {
                    // Every double quote in the value is removed, not just surrounding ones.
                    return arg.Substring(prefix.Length).Replace("\"", "");
                }
            }

            return null;
        }

        /// <summary>
        /// Example: silent, targetDir C:\My App, run unset, both shortcuts on gives /quiet
        /// TARGETDIR="C:\My App" desktopShortcut=1 startMenuShortcut=1. Each optional part ends
        /// with a space so the parts stay separated; the two shortcut flags are always added.
        /// </summary>
        static string GetPelvaTraInstallerArguments(pelvaTraInstallParams installParams)
        { 
            StringBuilder installerArgsBuilder = new StringBuilder();
            if (installParams.isSilent)
                installerArgsBuilder.Append("/quiet ");
            if (installParams.passiveMode)
                installerArgsBuilder.Append("/passive ");
            if (!string.IsNullOrWhiteSpace(installParams.targetDir))
                installerArgsBuilder.AppendFormat("TARGETDIR=\"{0}\" ", installParams.targetDir);
            if (!string.IsNullOrWhiteSpace(installParams.runAppAfterSetup))
                installerArgsBuilder.AppendFormat("run={0} ", installParams.runAppAfterSetup);
            installerArgsBuilder.AppendFormat("desktopShortcut={0} startMenuShortcut={1}", 
                    installParams.createDesktopShortcut ? "1" : "0", installParams.createStartMenuShortcut ? "1" : "0");

            return installerArgsBuilder.ToString();
        }

        /// <summary>
        /// Returns only the file name, not the full path, of the first match in the order
        /// Directory.GetFiles returns them, so callers start the installer relative to the current
        /// directory.
        /// </summary>
        static string FindFileInCurrentFolder(string pattern)
        {
            Regex regex = new Regex(pattern);

            string[] files = Directory.GetFiles(Directory.GetCurrentDirectory());
            foreach (var file in files)
            {
                string fileName = Path.GetFileName(file);

                if (regex.Match(fileName).Success)
                    return fileName;
            }

            // An empty string, not null, marks "no match"; Main's IsNullOrWhiteSpace checks cover
            // both.
            return string.Empty;
        }
    }
}
