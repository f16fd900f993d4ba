using System;

namespace pelvatra.Core.Services.DataBundles
{
    public static class BundleServerStateHelpers
    {
        // The server's status names are the state names, in any case, with or without underscores ("timed_out").
        public static BundleServerState Parse(this string status)
        {
            BundleServerState state;
            // Null parses to Unknown instead of throwing. Underscores are removed, so "timed_out"
            // matches "timedout" case-insensitively. Enum.TryParse also accepts numeric strings.
            return Enum.TryParse((status ?? string.Empty).Replace("_", string.Empty), true, out state) ? state : BundleServerState.Unknown;
        }

        /// <summary>
        /// States in which the server is still working. The loader keeps polling while this is
        /// true.
        /// </summary>
        public static bool IsProcessing(this BundleServerState state)
        {
            return state == BundleServerState.Pending || state == BundleServerState.Uploading
                || state == BundleServerState.Queued || state == BundleServerState.Computing;
        }
    }
}
