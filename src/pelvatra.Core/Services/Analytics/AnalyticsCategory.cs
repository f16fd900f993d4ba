/*
 * Top-level grouping passed as the first argument of IAnalyticsService.TrackEvent, with
 * Application as the zero default.
 */
namespace pelvatra.Core.Services.Analytics
{
    public enum AnalyticsCategory
    {
        Application,
        Scanning,
        CloudProcessing,
        Sharing,
        ModelSaving,
        ModelModifying,
        Profile,
        LinkClick, 
        LicenseAgreement,
        Language,
        Update,
        Export,
        Photo,
        ViewerInteraction,
        Licensing
    }
}
