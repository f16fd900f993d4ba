/*
 * Analytics contract: session start and end, categorized events with an optional label, exceptions
 * with a fatal flag, and screen views.
 */
namespace pelvatra.Core.Services.Analytics
{
    public interface IAnalyticsService
    {
        void StartSession();
        void EndSession();
        void TrackEvent (AnalyticsCategory category, string action, string label = null);
        void TrackException (string description, bool isFatal);
        void TrackScreenView (string screenName);
    }
}
