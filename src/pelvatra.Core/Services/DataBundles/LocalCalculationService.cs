/*
 * Builds a 3D model on the device from a bundle's captured data, using the native scanning
 * library. Requests pass through the shared base class queue, so only one bundle is handled at a
 * time. Progress from the native code is written to the bundle as the LocalCalculation state.
 */
using System;
using System.Threading.Tasks;
using pelvatra.Core.DllImport;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using pelvatra.Core.Services.Database.Data;

namespace pelvatra.Core.Services.DataBundles
{
    class LocalCalculationService : BundleTaskQueueManager, ILocalCalculationService
    {
        private CalculationProgressHandler progressHandler = null;

        public LocalCalculationService()
            : base()
        {
            // The delegate is kept in a field, so this object holds a reference to it for as long
            // as the service exists.
            progressHandler = OnProgressChanged;
        }

        public async Task<bool> CalculateAsync(int bundleId)
        {
            return await ProcessBundleAsync(bundleId);
        }

        public bool IsCalculating()
        {
            // This is the base queue flag, set while any bundle taken from this service's queue is
            // being processed.
            return IsBundleProcessing;
        }

        protected override Task<bool> ProcessBundleFuncAsync(DataBundle bundle)
        {
            return Task.Run<bool>(() =>
            {
                string capturedDataDirectory = BundleFileUtility.GetDirectory(bundle.Id, BundleDir.CAPTURED_DATA);
                string resultDirectory = BundleFileUtility.GetDirectory(bundle.Id, BundleDir.RESULTS);
                // The native call reads the captured data folder, writes to the results folder,
                // and reports progress through OnProgressChanged with the bundle id.
                var status = SharedLibrary.ScanningSdkMethods.Calculate3DModel(capturedDataDirectory, resultDirectory, bundle.Id, progressHandler);
                if (status != ScanningSdkStatus.SCANNING_SDK_OK)
                {
                    MvxTrace.Error("Local calculations failed for bundle {0} reason: {1}", bundle.Id, status);
                    return false;
                }

                // The bundle is marked as computed locally only when the native status is OK.
                bundleService.UpdateBundleFields(bundle.Id, isComputedLocally: true);
                return true;
            });
        }

        private void OnProgressChanged(int bundleId, int progress)
        {
            bundleService.UpdateStateAndProgress(bundleId, BundleState.LocalCalculation, progress);
        }
    }
}
