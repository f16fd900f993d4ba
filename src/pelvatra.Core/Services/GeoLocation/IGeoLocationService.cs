namespace pelvatra.Core.Services.GeoLocation
{
    using Newtonsoft.Json;
    using MvvmCross.Platform;
    using MvvmCross.Platform.Plugins;
    using MvvmCross.Plugins.File;
    
    using pelvatra.Core.Services.FileSystem;

    /// <summary>
    /// Provides location data based on IP location
    /// </summary>
    public interface IGeoLocationService
    {
        /// <summary>
        /// The location values are exposed only as read-only strings. Init is the single method, so
        /// it is the only entry point that can populate them.
        /// </summary>
        void Init();

        /// <summary>
        /// Returns user location - city
        /// </summary>
        string        City { get; }

        /// <summary>
        /// Returns user location - country
        /// </summary>
        string        Country { get; }

        /// <summary>
        /// Returns user location - country code
        /// </summary>
        string        CountryCode { get; }

        /// <summary>
        /// Returns user location - region
        /// </summary>
        string        Region { get; }

        /// <summary>
        /// Returns user location - region name
        /// </summary>
        string        RegionName { get; }
    }
}
