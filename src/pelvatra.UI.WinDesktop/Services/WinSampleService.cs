/*
 * Windows-specific sample lookup built on the shared SampleService. Sample names are the folder
 * names found under the SampleModels directory inside the installation folder. A sample counts as
 * loadable when every file listed in sampleFiles exists in that sample's folder.
 */
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Samples;
using MvvmCross.Plugins.File;
using System.Collections.Generic;
using System.IO;

namespace pelvatra.UI.WinDesktop.Services
{
    public class WinSampleService : SampleService
    {
        public WinSampleService(IMvxFileStore fileStore, IFileHelperService fileHelperService) : base(fileStore, fileHelperService)
        {
        }

        protected override IEnumerable<string> GetSampleNames()
        {
            IEnumerable<string> folders = fileStore.GetFoldersIn(GetSamplesDirectory());
            List<string> sampleNames = new List<string>();

            foreach (string folder in folders)
            {
                // Path.GetFileName returns the last segment of the folder path. For example, a
                // path ending in SampleModels\Knee yields "Knee".
                string name = Path.GetFileName(folder);
                sampleNames.Add(name);
            }

            return sampleNames;
        }

        /// <summary>
        /// The method stops and returns false at the first missing file, and returns true once all
        /// files are found. It also returns true when sampleFiles is empty. Only existence is
        /// checked; nothing is read.
        /// </summary>
        protected override bool TryLoadSample(string sampleName)
        {
            foreach(var file in sampleFiles)
            {
                string localPath = Path.Combine(GetSampleDirectory(sampleName), file);
                if (!fileStore.Exists(localPath))
                {
                    return false;
                }
            }

            return true;
        }

        protected override string GetSamplesDirectory()
        {
            return Path.Combine(fileHelperService.GetInstallationDirectoryPath(), "SampleModels");
        }
    }
}
