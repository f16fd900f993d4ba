/*
 * Deletes the captured-data folder of bundles in two ways: on request, when a
 * BundleCapturedDataCleanMessage arrives, and once after startup, for every bundle that is
 * finished locally and completed on the server. Init subscribes to the message on a thread-pool
 * thread and starts the delayed sweep. Both paths end in DeleteCapturedData. That method takes the
 * bundle's lock object from the files mutex service, so deletion waits for any other code holding
 * that bundle's lock.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using pelvatra.Core.Messaging;

namespace pelvatra.Core.Services.DataBundles
{
    internal class BundleCapturedDataCleaningService : IBundleCapturedDataCleaningService
    {
        readonly IMvxFileStore fileStore;
        readonly IMvxMessenger messenger;
        readonly IBundleService bundleService;
        readonly IBundleFilesMutexService filesMutexService;

        /// <summary>
        /// The subscription lasts only while this token stays referenced, so the token is kept in a
        /// field for the service's lifetime.
        /// </summary>
        MvxSubscriptionToken cleanRequiredToken;
        bool isInitialized = false;

        public BundleCapturedDataCleaningService(IMvxFileStore fileStore, IMvxMessenger messenger, IBundleService bundleService, IBundleFilesMutexService filesMutexService)
        {
            this.fileStore = fileStore;
            this.messenger = messenger;
            this.bundleService = bundleService;
            this.filesMutexService = filesMutexService;
        }

        public void Init()
        {
            // Repeated Init calls return here, so they add no second subscription and no second
            // sweep.
            if (isInitialized)
                return;

            cleanRequiredToken = messenger.SubscribeOnThreadPoolThread<BundleCapturedDataCleanMessage>(CleanCapturedData);
            // Runs the sweep on the thread pool after a 3000 ms delay, so Init returns at once.
            Task.Run(async () => {
                await Task.Delay(3000);
                CleanCapturedDataForAllCompletedBundles();
            });

            isInitialized = true;
        }

        void CleanCapturedData(BundleCapturedDataCleanMessage msg)
        {
            DeleteCapturedData(msg.BundleId);
        }

        void CleanCapturedDataForAllCompletedBundles()
        {
            Mvx.Trace("Cleaning captured data dirs...");

            var bundles = bundleService.GetBundles(b=>{ 
                return b.State == BundleState.Finished && b.ServerState == BundleServerState.Completed;
            });

            foreach(var bundle in bundles) {
                DeleteCapturedData(bundle.Id);
            }
        }

        void DeleteCapturedData(int bundleId)
        {
            try{
                // The same bundle id always gets the same lock object, so only one thread deletes
                // or works with that bundle's files at a time.
                lock(filesMutexService.GetMutex(bundleId)) {
                    var dir = BundleFileUtility.GetDirectory(bundleId, BundleDir.CAPTURED_DATA);
                    // A folder that is already gone is skipped. The true flag removes the folder
                    // together with its contents.
                    if (fileStore.FolderExists(dir))
                        fileStore.DeleteFolder(dir, true);
                }
            } catch(Exception ex) {
            	// Errors are logged and swallowed, so one failing bundle does not stop the sweep
            	// over the rest.
            	Mvx.Error("Exception during captured data deletion for {0}, ex: {1}", bundleId, ex);
            }
        }
    }
}
