/*
 * Declares the enums for a bundle's lifecycle: its local processing state, the state reported for
 * it by a server, and whether it holds a scan or photos. It also declares an async handler that
 * resolves to a BundleState for a bundle id, and an internal interface with a single Init call.
 */
using System.Threading.Tasks;
using System.Collections.Concurrent;

using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Plugins;

using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.FileSystem;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Messaging;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Exceptions;

namespace pelvatra.Core.Services.DataBundles
{
    public enum BundleState
    {
        Capturing,
        Idle,
        Compressing,
        Registering,
        Sending,
        Processing,
        Downloading,
        Decompressing,
        Thumbnailing,
        Finished,
        Deleting,
        Authorization,
        Postprocessing,
        LocalCalculation,

        /// <summary>
        /// Sits after every real state, so its value, 14, equals the number of states before it.
        /// </summary>
        LastState
    };

    public enum BundleServerState
    {
        Unknown,
        Pending,
        Uploading,
        Queued,
        Computing,
        Completed,
        Failed,
        TimedOut
    };

    public enum BundleType
    {
        ScanBundle,
        PhotoBundle,
    };

    delegate Task<BundleState> BundleStateHandler (int bundleId);

    interface IBundleCapturedDataCleaningService
    {
        void Init();
    }
}
