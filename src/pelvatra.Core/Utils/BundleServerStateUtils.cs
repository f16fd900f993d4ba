/*
 * Maps a bundle's server state to its localized display text, giving Pending, Uploading, Queued,
 * Computing, Completed, Failed and TimedOut their own strings. Unknown and every other value,
 * including a number that names no member, get the unknown-state text.
 */
using pelvatra.Core.Resources;
using pelvatra.Core.Services.DataBundles;

namespace pelvatra.Core.Utils
{
    public static class BundleServerStateUtils
    {
        public static string GetNameOfState(BundleServerState state)
        {
            switch (state)
            {
                case BundleServerState.Pending:
                    return Localization.BundleStatePending;
                case BundleServerState.Uploading:
                    return Localization.BundleStateUploading;
                case BundleServerState.Queued:
                    return Localization.BundleStateQueued;
                case BundleServerState.Computing:
                    return Localization.BundleStateComputing;
                case BundleServerState.Completed:
                    return Localization.BundleStateCompleted;
                case BundleServerState.Failed:
                    return Localization.BundleStateFailed;
                case BundleServerState.TimedOut:
                    return Localization.BundleStateTimedOut;
                default:
                    return Localization.BundleStateUnknown;
            }
        }
    }
}
