/*
 * Sends the files of a data bundle to the server one after another through the queue of its
 * BundleTaskQueueManager base. After each file it records the share of files sent as the bundle's
 * progress.
 */
using MvvmCross.Platform;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.Network;
using System.Threading.Tasks;

namespace pelvatra.Core.Services.DataBundles
{
    class BundleFileSender : BundleTaskQueueManager
    {
        private readonly INetworkService networkService;

        public BundleFileSender()
        {
            Mvx.Trace("Constructing BundleFileSender...");
            networkService = Mvx.Resolve<INetworkService>();
        }

        public async Task<bool> SendBundleAsync(int bundleId)
        {
            return await ProcessBundleAsync(bundleId);
        }

        protected override async Task<bool> ProcessBundleFuncAsync(DataBundle bundle)
        {
            var filesToSend = BundleFileUtility.GetFilesToSend(bundle.Id);
            for (int i = 0; i < filesToSend.Count; i++)
            {
                Mvx.Trace("Sending {0} of bundle #{1}...", filesToSend[i], bundle.Id);
                var response = await networkService.SendFileAsync(filesToSend[i], bundle);
                if (response.IsFailed)
                {
                    Mvx.Warning("Could not send {0} of bundle #{1}, status: {2}", filesToSend[i], bundle.Id, response.StatusCode);
                    return false;
                }
                // Progress is the percent of files sent so far, in integer arithmetic: with 3
                // files it goes 33, 66, 100.
                bundleService.UpdateStateAndProgress(bundle.Id, BundleState.Sending, (i + 1) * 100 / filesToSend.Count);
            }
            // The first failed file stops the loop and leaves the progress at the last file sent;
            // a bundle with no files to send also counts as a failure.
            return filesToSend.Count > 0;
        }
    }
}
