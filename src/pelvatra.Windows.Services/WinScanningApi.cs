/*
 * Exposes the SDK version this build is tied to, which UpdatingService compares against the
 * server's version.
 */
using pelvatra.Core.ScanningApi;
using System;

namespace pelvatra.Windows.Services
{
    public class RealSenseScanningApi : ScanningService
    {
        // should be updated every new version
        private static Version rssdkVersion = new Version("8.0.24.6528");
        public static Version RSSdkVersion => rssdkVersion;
    }
}
