/*
 * Fetches a bundle's cloud results and saves three files (information, archive, texture) into the
 * bundle's results folder, reporting download progress through the bundle service.
 * DownloadResultsAsync only puts the bundle on the base class queue; the base loop later calls
 * ProcessBundleFuncAsync for one bundle at a time and hands its result back to the waiting caller.
 * The download first asks for the result URLs, then sums the remote file sizes so it can report a
 * percentage, then streams each file to disk.
 */
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Services.Network.JsonTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace pelvatra.Core.Services.DataBundles
{
    class BundleResultDownloader : BundleTaskQueueManager
    {
        private readonly INetworkService networkService;
        private readonly IMvxFileStore fileStore;

        public BundleResultDownloader()
        {
            Mvx.Trace("Constructing BundleResultDownloader...");
            fileStore = Mvx.Resolve<IMvxFileStore>();
            networkService = Mvx.Resolve<INetworkService>();
        }

        public async Task<bool> DownloadResultsAsync(int bundleId)
        {           
            return await ProcessBundleAsync(bundleId);
        }
		
		protected override async Task<bool> ProcessBundleFuncAsync(Database.Data.DataBundle bundle)
		{
		    // Progress starts at 0 so the 5-point threshold in the copy loop counts from the
		    // beginning of this download.
		    bundle.Progress = 0;
		    bundleService.UpdateStateAndProgress(bundle.Id, BundleState.Downloading, bundle.Progress);

		    // Generate output file name
		    string resultDir = BundleFileUtility.GetDirectory(bundle.Id, BundleDir.RESULTS);

		    // Ensure that here is clean directory for download files
		    Mvx.Trace("Ensure the directory is clean");
			// Deleting recursively and then recreating the folder removes files from an earlier
			// download, so the folder holds only this run's files.
			if (fileStore.FolderExists(resultDir))
				fileStore.DeleteFolder(resultDir, true);
			fileStore.EnsureFolderExists(resultDir);

		    NetworkResponse<BundleResult> networkResponse = await networkService.GetResultAsync(bundle);
            if (networkResponse.IsFailed)
            {
                // An unauthorized response ends with false and no exception; any other failure
                // throws, which the base loop logs and also reports as false.
                if (networkResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    Mvx.Warning("Couldn't get result of the bundle #{0} - user is unauthorized", bundle.Id);
                    return false;
                }

                throw new Exception(string.Format("Could not get result for bundle #{0}!", bundle.Id));
            }
		
			// Keys are local target paths and values are the URLs from the response, in the order
			// info, ply, img.
			Dictionary<string, string> filesToDownloadUrls = new Dictionary<string, string>()
			{
                {Path.Combine(resultDir, BundleFileUtility.fileName[BundleFile.RESULT_INFORMATION]), networkResponse.Content.info},
                {Path.Combine(resultDir, BundleFileUtility.fileName[BundleFile.RESULT_ARCHIVE]), networkResponse.Content.ply},
                {Path.Combine(resultDir, BundleFileUtility.fileName[BundleFile.MODEL_TEXTURE]), networkResponse.Content.img}
            };
            
            long totalBytes = 0;

			// If any size request fails, totalBytes becomes 0 and the copy loop skips progress
			// updates, but the files are still downloaded.
			try
			{
				foreach (var fileName in filesToDownloadUrls.Keys)
				{
					long currentSize = await networkService.GetFileSizeAsync(filesToDownloadUrls[fileName]);
					totalBytes += currentSize;
				}

                Mvx.Trace("Downloading files size: {0}", totalBytes);
            }
			catch (Exception ex)
			{
				Mvx.Warning("Exception during getting downloading files size: {0}", ex);
				// Set the total bytes to 0 to make the downloading procedure work in the non-precise mode
				totalBytes = 0; 
            }

            // This counter is not reset per file, so the percentage covers all three files
            // together.
            int bytesDownloaded = 0;
			
			foreach (var fileName in filesToDownloadUrls.Keys)
            {
                Mvx.Trace("Downloading {0}...", fileName);
                using Stream networkStream = await networkService.DownloadFileAsync(filesToDownloadUrls[fileName]);
				fileStore.WriteFile(fileName, stream =>
				{
					byte[] buffer = new byte[4096];
					int readLength = 0;
					do
					{
						// The final Read returns 0; writing zero bytes has no effect and the loop
						// then ends.
						readLength = networkStream.Read(buffer, 0, buffer.Length);
						stream.Write(buffer, 0, readLength);
						bytesDownloaded += readLength;

						if (totalBytes > 0)
						{
							int percentage = (int)(((double)bytesDownloaded / totalBytes) * 100);
							// Progress is saved only in steps of at least 5 points, or at exactly
							// 100. With totalBytes 1000 and Progress 10, reaching 140 bytes gives
							// 14 and is skipped, while 150 bytes gives 15 and is saved.
							if (percentage == 100 || percentage - bundle.Progress >= 5)
							{
								bundleService.UpdateStateAndProgress(bundle.Id, BundleState.Downloading, percentage);
								bundle.Progress = percentage;
							}
						}
					}
					while (readLength > 0);
					Mvx.Trace("Downloaded {0} bytes...", bytesDownloaded);
                });
                Mvx.Trace("Downloaded {0}!", fileName);
            }
            Mvx.Trace("We downloaded everything for {0}!", bundle.Id);
            return true;
        }
   }
}
