// Stands in for GoogleAnalyticsTracker: the tracker takes events, screen views and exceptions, and records and sends nothing.
using System.Threading.Tasks;
using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.TrackerParameters;

namespace GoogleAnalyticsTracker.Core
{
    public enum SessionControl
    {
        Start,
        End
    }
}

namespace GoogleAnalyticsTracker.Core.TrackerParameters
{
    public class EventTracking
    {
        public string Category { get; set; }

        public string Action { get; set; }

        public string Label { get; set; }

        public SessionControl? SessionControl { get; set; }

        public string UserLanguage { get; set; }
    }

    public class AppTracking
    {
        public string ScreenName { get; set; }
    }

    public class ExceptionTracking
    {
        public string ExceptionDescription { get; set; }

        public bool IsExceptionFatal { get; set; }
    }
}

namespace GoogleAnalyticsTracker.Simple
{
    public class SimpleAnalyticsSession
    {
        public SimpleAnalyticsSession(string clientId)
        {
            ClientId = clientId;
        }

        public string ClientId { get; private set; }

        public string ApplicationName { get; set; }

        public string ApplicationVersion { get; set; }
    }

    public class SimpleTracker
    {
        public SimpleTracker(string trackingAccount, string trackingDomain)
        {
        }

        public SimpleAnalyticsSession AnalyticsSession { get; set; }

        /// <summary>
        /// Finishes at once and sends nothing, as do the other two Track methods; the library sends
        /// each tracked hit to Google Analytics.
        /// </summary>
        public Task TrackEventAsync(EventTracking eventTracking)
        {
            return Task.CompletedTask;
        }

        public Task TrackAppAsync(AppTracking appTracking)
        {
            return Task.CompletedTask;
        }

        public Task TrackExceptionAsync(ExceptionTracking exceptionTracking)
        {
            return Task.CompletedTask;
        }
    }
}
