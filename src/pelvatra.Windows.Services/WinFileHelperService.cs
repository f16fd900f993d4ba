/*
 * Windows implementation of the file helper. It roots paths at the executable's base directory,
 * shows a folder picker with the on-screen keyboard around it, and exports a file by moving it
 * into the chosen folder. It reports the outcome to the user through IUserInteraction alerts.
 */
using System;
using System.Diagnostics;
using System.IO;
using pelvatra.Core.Resources;
using pelvatra.Core.Services.FileSystem;
using pelvatra.UserInteractionPlugin;
using pelvatra.UserInteractionPlugin.Wpf;
using MvvmCross.Platform;

namespace pelvatra.Windows.Services
{
    public class WinFileHelperService : FileHelperService
    {
        private const string LICENSE_FOLDER = "Licenses";
        private const string EULA_FILE = "PelvaTraInc-TermsAndConditions.rtf";

        /// <summary>
        /// This is captured once per instance and is the root for the EULA path and other services'
        /// install-relative paths.
        /// </summary>
        private readonly string exeDirectory = AppDomain.CurrentDomain.BaseDirectory;

        public override string GetInstallationDirectoryPath()
        {
            return exeDirectory;
        }

        public override string BrowseDirectory()
        {
            System.Windows.Forms.FolderBrowserDialog fsb = new System.Windows.Forms.FolderBrowserDialog();

            // The virtual keyboard is shown while the modal dialog is open and hidden when it
            // returns, whatever the result.
            VirtualKeyboard.Show();
            var dialogResult = fsb.ShowDialog();
            VirtualKeyboard.Hide();

            // Any result other than OK, such as a cancel, yields null rather than a path.
            if (dialogResult != System.Windows.Forms.DialogResult.OK)
            {
                return null;
            }

            return fsb.SelectedPath;
        }

        public override void SendFileByEmail(string filePath, string toEmail, string subject, string message)
        {
            // The file is not mailed. The user picks a folder, and the file is moved there under
            // its own name. A cancelled picker only traces and shows no alert.
            string outputPath = BrowseDirectory();

            if (!string.IsNullOrEmpty(outputPath))
            {
                string destOfCopiedFile = Path.Combine(outputPath, Path.GetFileName(filePath));
                // The third argument lets an existing file of the same name in the target folder
                // be replaced. On failure the source file is left where it was and a support alert
                // is shown.
                if (fileStore.TryMove(filePath, destOfCopiedFile, true) == true)
                {
                    var userInteraction = Mvx.Resolve<IUserInteraction>();
                    userInteraction.Alert(Localization.SettingsArchiveIsCreated, null, Localization.DialogComplete, Localization.OK);
                }
                else
                {
                    Mvx.Error("ExtractFileFromApp - Can't copy file from {0} to {1}", filePath, destOfCopiedFile);
                    var userInteraction = Mvx.Resolve<IUserInteraction>();
                    userInteraction.Alert(Localization.ContactToSupport, null, Localization.SettingsCouldNotGetLogs, Localization.OK);
                }
            }
            else
            {
                Mvx.Trace("ExtractFileFromApp - output directory is empty");
            }
        }

        public override string GetEULAFile()
        {
            // This resolves to Licenses\PelvaTraInc-TermsAndConditions.rtf under the installation
            // directory.
            return Path.
                    Combine(GetInstallationDirectoryPath(), LICENSE_FOLDER, EULA_FILE);
        }
    }
}
