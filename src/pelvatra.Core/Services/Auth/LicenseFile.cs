/*
 * Holds a license file's bytes and name, and writes them on a worker thread into a folder of the
 * file store, creating the folder first.
 */
using System.IO;
using System.Threading.Tasks;
using MvvmCross.Plugins.File;

namespace pelvatra.Core.Services.Auth
{
    public class LicenseFile
    {
        readonly byte[] content;
        readonly string fileName;

        public LicenseFile(byte[] content, string fileName)
        {
            this.content = content;
            this.fileName = fileName;
        }

        public Task Save(IMvxFileStore fileStore, string directory)
        {
            return Task.Run(() =>
            {
                fileStore.EnsureFolderExists(directory);
                // Quotes around the name and any folder part are dropped, so "\"x/a.lic\"" is
                // saved as a.lic inside the directory.
                fileStore.WriteFile(Path.Combine(directory, Path.GetFileName(fileName.Trim('"'))), stream => stream.Write(content, 0, content.Length));
            });
        }
    }
}
