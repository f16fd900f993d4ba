using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using MvvmCross.Platform;
using pelvatra.Core.Services.Database.Data;

namespace pelvatra.Core.Services.DataBundles
{
    /// <summary>
    /// Runs bundle work one bundle at a time: a single background loop takes ids in arrival order,
    /// and each caller waits on the result queue for its id.
    /// </summary>
    abstract class BundleTaskQueueManager
    {
        // This queue is used to start the bundle processing
        protected readonly BlockingCollection<int> bundlesToProcess = new BlockingCollection<int>();

        // This dictionary stores a BlockingCollection result queue for every bundle start processing routine
        protected readonly ConcurrentDictionary<int, BlockingCollection<bool>> bundleProcessingState = new ConcurrentDictionary<int, BlockingCollection<bool>>();

        // Checks if we are processing any bundles
		protected bool IsBundleProcessing { get; private set; }

		protected readonly IBundleService bundleService;

        /// <summary>
        /// Constructor. Launches the main task processing loop.
        /// </summary>
        protected BundleTaskQueueManager()
        {
            bundleService = Mvx.Resolve<IBundleService>();
            // Starts the loop for the lifetime of the object; the loop never exits.
            Task.Run(ProcessBundlesAsync);
        }

        /// <summary>
        /// Thread-safe function to start processing of the bundle with the specified bundleId.
        /// Returns promise to get the result of the processing.
        /// </summary>
        protected Task<bool> ProcessBundleAsync(int bundleId)
        {
            // TryAdd keeps an existing queue when the id is already pending, so repeated requests
            // for one id share a queue. Each request still enqueues the id, so the bundle is
            // processed once per request and each waiter takes one result.
            bundleProcessingState.TryAdd(bundleId, new BlockingCollection<bool>());
            bundlesToProcess.Add(bundleId);

            // Blocks a thread-pool thread in Take until the loop posts a result for this id.
            var resultTask = new Task<bool>(() => bundleProcessingState[bundleId].Take());
            resultTask.Start();
            return resultTask;
        }
        
        /// <summary>
        /// The main bundles processing loop.
        /// </summary>
        private async Task ProcessBundlesAsync()
        {
            while (true)
            {
                // Stays false when the bundle is missing or processing throws, so a result is
                // posted for every dequeued id.
                bool processingResult = false;
                int bundleId = bundlesToProcess.Take();
                IsBundleProcessing = true;

                var bundle = bundleService.GetBundle(b => b.Id == bundleId);
                if (bundle != null)
                {
                    Mvx.Trace("Process bundle #{0} is state {1} by {2}", bundleId, bundle.State, GetType());
                    try
                    {
                        // Awaited inside the loop, so the next id is not taken until this bundle
                        // finishes.
                        processingResult = await ProcessBundleFuncAsync(bundle);
                        if (!processingResult)
                        {
                            Mvx.Trace("Bundle #{0} in state {1} wasn't processed", bundleId, bundle.State);
                        }
                    }
                    catch (Exception ex)
                    {
                        Mvx.Warning("Exception in bundle processing thread: {0}", ex);
                    }
                }
                else
                {
                    Mvx.Error("Can't get bundle with id #{0}. {1}", bundleId, GetType());
                }

                IsBundleProcessing = false;

                // Posted after every Take, including failures, so no waiter blocks forever on a
                // dequeued id.
                bundleProcessingState[bundleId].Add(processingResult);
            }
        }
        
        
        /// <summary>
        /// Abstract function that substitutes ProcessBundleAsync
        /// </summary>
        protected abstract Task<bool> ProcessBundleFuncAsync(DataBundle bundle);
    }
}
