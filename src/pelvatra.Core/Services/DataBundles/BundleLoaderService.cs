/*
 * Moves each data bundle through a pipeline of work states: compress, register, send, wait for
 * cloud processing, download, decompress and thumbnail, with local calculation as a separate entry
 * into thumbnailing. Each state maps to an async handler that does one step and returns the next
 * state. Two triggers feed UpdateState: a messenger subscription for single-bundle update
 * requests, and a loop that sweeps every accessible bundle in a handled state every five seconds.
 * UpdateState starts at most one handler task per bundle id under a lock, and InvokeHandlerAsync
 * writes the resulting state and progress back through the bundle service. Only Init starts both
 * triggers; the constructor just builds the state table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using pelvatra.Core.Messaging;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.Network;
using pelvatra.Core.Services.Network.JsonTypes;
using pelvatra.Core.Services.Analytics;

namespace pelvatra.Core.Services.DataBundles
{
    public class BundleLoaderService : IBundleLoaderService
    {
        private readonly IMvxMessenger messenger;
        private readonly IBundleService bundleService;
        private readonly INetworkService networkService;
        private readonly IAnalyticsService analyticsService;
        private readonly ILocalCalculationService localCalculationService;

        private readonly BundleFileSender bundleFileSender = new BundleFileSender();
        private readonly BundleResultDownloader bundleResultDownloader = new BundleResultDownloader();
        private readonly ThumbnailGenerator thumbnailGenerator = new ThumbnailGenerator();

        /// <summary>
        /// Maps each workable state to its handler; states absent here, such as Idle and Finished,
        /// are ignored by UpdateState, so a bundle reaching them leaves the pipeline.
        /// </summary>
        private Dictionary<BundleState, BundleStateHandler> stateHandlers;
        /// <summary>
        /// Holds the last task started per bundle id. Entries are overwritten, never removed, so a
        /// completed task stays here until the next step starts, and GetBundleTask can return it.
        /// </summary>
        private Dictionary<int, Task> stateHandlersTasks = new Dictionary<int, Task>();
        /// <summary>
        /// The token is kept in a field because MvvmCross subscriptions are weakly referenced and
        /// are dropped once their token is collected.
        /// </summary>
        private MvxSubscriptionToken stateUpdateToken;
        /// <summary>
        /// Guards stateHandlersTasks, because the thread-pool message callback and the polling loop
        /// can both call UpdateState at the same time.
        /// </summary>
        private object stateUpdateMutex = new object();
        /// <summary>
        /// Lets Init run once, so repeated calls do not add a second subscription or a second
        /// endless polling loop.
        /// </summary>
        private bool isInitialized = false;

        public BundleLoaderService (IMvxMessenger messenger, IBundleService bundleService, INetworkService networkService, IAnalyticsService analyticsService, 
            ILocalCalculationService localCalculationService)
        {
            Mvx.Trace ("Constructing BundleLoaderService...");

            this.messenger = messenger;
            this.bundleService = bundleService;
            this.networkService = networkService;
            this.analyticsService = analyticsService;
            this.localCalculationService = localCalculationService;

            InitStateHandlers ();
        }

        private void InitStateHandlers ()
        {
            stateHandlers = new Dictionary<BundleState, BundleStateHandler> {
                { BundleState.Compressing, ArchiveBundleAsync },
                { BundleState.Registering, InitializeBundleAsync },
                { BundleState.Sending, SendBundleAsync },
                { BundleState.Processing, WaitUntilBundleFinishesAsync },
                { BundleState.Downloading, DownloadResultsAsync },
                { BundleState.Decompressing, DecompressBundleAsync },
                { BundleState.Thumbnailing, GenerateThumbnailAsync },
                { BundleState.LocalCalculation, CalculateLocallyAsync }
            };
        }

        #region IBundleLoaderService implementation

        public void Init ()
        {
            Mvx.Trace ("Bundle loader initialization...");

            if (!isInitialized) {
                // Callbacks arrive on thread-pool threads, so UpdateStateHandler can run
                // concurrently with the polling loop.
                stateUpdateToken = messenger.SubscribeOnThreadPoolThread<BundleStateUpdateRequiredMessage> (UpdateStateHandler);

                // Not awaited: the loop never returns and runs for the lifetime of the service.
                Task.Run (UpdateStatesAsync);

                isInitialized = true;
            }
        }

        /// <summary>
        /// Returns null when no step was ever started for the id; otherwise the task may already be
        /// completed.
        /// </summary>
        public Task GetBundleTask (int bundleId)
        {
            lock (stateUpdateMutex)
                return stateHandlersTasks.ContainsKey (bundleId) ? stateHandlersTasks [bundleId] : null;
        }

        private void UpdateStateHandler (BundleStateUpdateRequiredMessage message)
        {
            try {
                Mvx.Trace ("Processing BundleStateUpdateRequiredMessage for {0}", message.BundleId);

                // The state is re-read from storage rather than taken from the message; a bundle
                // that no longer exists is silently ignored.
                DataBundle bundle = bundleService.GetBundle (b => b.Id == message.BundleId);
                if (bundle != null) {
                    UpdateState (bundle.Id, bundle.State);
                }
            }
            catch (Exception e) {
                Mvx.Error ("Exception occurred during state update message parsing: {0}", e);
            }
        }
            
        /// <summary>
        /// Sweeps are the retry mechanism: a handler that returns its own state is run again on a
        /// later pass, roughly every five seconds.
        /// </summary>
        private async Task UpdateStatesAsync ()
        {
            while (true) {
                Mvx.Trace ("Processing regular bundle state update...");

                try {
                    // Only bundles in a state with a handler and visible to the current user are
                    // fetched.
                    List<DataBundle> bundles = bundleService.GetBundles (b => IsStateHandled (b.State) && bundleService.IsUserHasAccessToBundle (b));
                    foreach (DataBundle bundle in bundles) {
                        UpdateState (bundle.Id, bundle.State);
                    }
                }
                catch (Exception ex) {
                    //nb: may happen, when bundles are deleted from the DB.
                    Mvx.Trace ("Exception in regular bundle state update: {0}", ex);
                }

                await Task.Delay (5000);
            }
        }

        private void UpdateState (int bundleId, BundleState currentState)
        {
            lock (stateUpdateMutex) {
                if (!stateHandlers.ContainsKey (currentState)) {
                    Mvx.Trace ("Handler for state {0} not found!", currentState);
                    return;
                }

                Task handlerTask = null;
                stateHandlersTasks.TryGetValue (bundleId, out handlerTask);
                // A request for a bundle whose step is still running is dropped, not queued. For
                // example, a message arriving mid-SendBundleAsync does nothing, and the next sweep
                // after completion picks up the new state.
                if (handlerTask == null || handlerTask.IsCompleted) {
                    Mvx.Trace ("Creating handler for bundle #{0}", bundleId);
                    // The async method runs synchronously up to the handler's first await, and
                    // that part executes while the lock is still held.
                    stateHandlersTasks [bundleId] = InvokeHandlerAsync (stateHandlers [currentState], bundleId, currentState);
                }
            }
        }

        #endregion

        private async Task InvokeHandlerAsync (BundleStateHandler handler, int bundleId, BundleState originalState)
        {
            try {
                // Handlers return the next state, or their own state to ask for a retry; throwing
                // is treated as a failure of the step.
                BundleState newBundleState = await handler (bundleId);
                if (newBundleState == originalState) {
                    // state hasn't been changed by the handler itself, so we need to change it
                    bundleService.UpdateStateAndProgress (bundleId, newBundleState, null);
                } else {
                    // state has been changed by the handler, so we just need to reset the progress
                    bundleService.UpdateStateAndProgress (bundleId, newBundleState, newBundleState == BundleState.Finished ? 100 : 0);
                }
            }
            catch (Exception ex) {
                Mvx.Warning ("Exception occurred during bundle state change: {0}", ex);
                Mvx.Warning ("Roll back state to {0}", originalState);
                // Writing the starting state back makes the next sweep retry the same step; a
                // failed registration, for instance, leaves the bundle in Registering.
                bundleService.UpdateStateAndProgress (bundleId, originalState, null);
            }
        }

        #region Handlers for each state

        private async Task<BundleState> ArchiveBundleAsync (int bundleId)
        {
            // Archiving runs on the thread pool; a false result keeps Compressing so the sweep
            // retries it.
            bool isArchivedOk = await Task.Run (() => bundleService.TryArchiveBundle (bundleId));
            if (isArchivedOk) {
                return BundleState.Registering;
            } else {
                return BundleState.Compressing;
            }
        }

        private async Task<BundleState> InitializeBundleAsync (int bundleId)
        {
            DataBundle bundle = bundleService.GetBundleById (bundleId);
            // The bundle size field is set to the number of files to send, and the server address
            // is fixed before registration so later steps use the same server.
            int filesCount = BundleFileUtility.GetFilesToSend (bundleId).Count;
            string serverAddress = networkService.GetMainServerAddress ();
            bundleService.UpdateBundleFields (
                id: bundleId,
                size: filesCount,
                serverAddress: serverAddress);

            Mvx.Trace ("Registering bundle #{0}, server: {1}", bundle.Id, serverAddress);

            NetworkResponse<RegisteredBundle> response = await networkService.RegisterBundleAsync (
                filesCount, bundle.Name, bundle.Description, serverAddress, bundle.BundleType);

            if (response.IsFailed) {
                // The throw, not a returned state, sends the failure to InvokeHandlerAsync's
                // rollback.
                throw new Exception (string.Format ("Could not register bundle, status: {0}", response.StatusCode));
            }

            // The server-assigned code and status are stored, and the bundle is marked as
            // cloud-computed, which GenerateThumbnailAsync later checks.
            bundleService.UpdateBundleFields (
                id: bundleId,
                code: response.Content.code,
                serverState: response.Content.status.Parse (),
        		isComputedLocally: false);

            return BundleState.Sending;
        }

        private async Task<BundleState> SendBundleAsync (int bundleId)
        {
            if (await bundleFileSender.SendBundleAsync (bundleId)) {
                return BundleState.Processing;
            } else {
                return BundleState.Sending;
            }
        }

        private async Task<BundleState> WaitUntilBundleFinishesAsync (int bundleId)
        {
            DataBundle bundle = bundleService.GetBundleById (bundleId);

            // Checks the server once per call; continued waiting comes from returning Processing
            // and being swept again.
            NetworkResponse<RegisteredBundle> response = await networkService.GetBundleAsync (bundle);
            if (response.IsFailed) {
                Mvx.Warning ("Could not obtain bundle state, status: {0}", response.StatusCode);
                return BundleState.Processing;
            }

            string status = response.Content.status;
            BundleServerState serverState = status.Parse ();

            bundleService.UpdateBundleFields (
                id: bundle.Id,
                progress: response.Content.progress,
                serverState: status.Parse (),
                isComputedLocally: false);
            
            // A processing status keeps waiting, and Completed moves to download. Any other
            // finished server status ends at Finished, which InvokeHandlerAsync stores with
            // progress 100 even though it was a failure.
            if (serverState.IsProcessing ()) {
                return BundleState.Processing;
            } else {
                if (serverState == BundleServerState.Completed) {
                    analyticsService.TrackEvent (AnalyticsCategory.CloudProcessing, "OK");
                    return BundleState.Downloading;
                } else {
                    analyticsService.TrackEvent (AnalyticsCategory.CloudProcessing, "Failed");
                    return BundleState.Finished;
                }
            }
        }

        private async Task<BundleState> CalculateLocallyAsync (int bundleId)
        {
            // A failure returns Idle, which has no handler, so the bundle drops out of automatic
            // processing rather than retrying.
            if (await localCalculationService.CalculateAsync (bundleId)) {
                return BundleState.Thumbnailing;
            } else {
                return BundleState.Idle;
            }
        }

        private async Task<BundleState> DownloadResultsAsync (int bundleId)
        {
            // A failed download keeps Downloading and is retried on a later sweep.
            if (await bundleResultDownloader.DownloadResultsAsync (bundleId)) {
                return BundleState.Decompressing;
            } else {
                return BundleState.Downloading;
            }
        }

        private async Task<BundleState> DecompressBundleAsync (int bundleId)
        {
            bool isDecompressOk = await Task.Run (() => bundleService.TryDecompressBundle (bundleId));

            if (isDecompressOk) {
                return BundleState.Thumbnailing;
            } else {
                // Waits three seconds after a failed decompression, then goes back to Downloading
                // so the results are fetched again.
                await Task.Delay (3000);
                return BundleState.Downloading;
            }
        }

        private async Task<BundleState> GenerateThumbnailAsync (int bundleId)
        {
            bool isThumbnailOk = await thumbnailGenerator.GenerateThumbnailAsync (bundleId);

            if (isThumbnailOk) {
                // Captured-data cleanup is only announced after a thumbnail succeeds, and only
                // cloud-computed bundles are synced back to the cloud.
                messenger.Publish (new BundleCapturedDataCleanMessage (this, bundleId));

                DataBundle bundle = bundleService.GetBundleById (bundleId);
                if (!bundle.IsComputedLocally) {
                    bundleService.SyncBundlesWithCloud (new List<DataBundle> { bundle });
                }
                return BundleState.Finished;
            } else {
                await Task.Delay (3000);
                // Waits three seconds after a failure; locally computed bundles then drop to Idle,
                // while cloud bundles return to Downloading and go through decompression again.
                return bundleService.GetBundleById (bundleId).IsComputedLocally ? BundleState.Idle : BundleState.Downloading;
            }
        }

        #endregion

        /// <summary>
        /// Must list exactly the keys of stateHandlers; the polling query uses it so bundles in
        /// unhandled states are never fetched.
        /// </summary>
        private bool IsStateHandled (BundleState state)
        {
            return state == BundleState.Compressing || state == BundleState.Registering || state == BundleState.Sending ||
                   state == BundleState.Processing || state == BundleState.Downloading || state == BundleState.Decompressing ||
                   state == BundleState.Thumbnailing || (state == BundleState.LocalCalculation);
        }
    }
}
