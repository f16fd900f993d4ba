using System;
using System.IO;
using MvvmCross.Plugins.File;

namespace pelvatra.Windows.Services.Plugins
{
    // The program's file store: relative paths are taken from %ProgramData%\pelvaTra Scanner\2.0 (the uninstaller deletes that folder).
    public class FileStoreLocalPath : MvxIoFileStoreBase
    {
        /// <summary>
        /// Installer.Uninstall builds this same path on its own, so any change here must be made
        /// there too.
        /// </summary>
        public static readonly string DataDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "pelvaTra Scanner", "2.0");

        public FileStoreLocalPath()
            : base(DataDirectory)
        {
        }
    }
}
