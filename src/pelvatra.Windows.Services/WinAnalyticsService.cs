/*
 * Sends usage analytics through the GoogleAnalyticsTracker SimpleTracker. The constructor fixes
 * everything the tracker needs: a persistent client ID, a tracking code chosen by the app's
 * special type, and the app name and version. The tracking methods are async void, so callers
 * cannot await them or observe their failures. StartSession is expected before other events.
 * EndSession is the only call that blocks, waiting a bounded time for the end event to go out.
 */
using pelvatra.Core.Languages;
using pelvatra.Core.Messaging;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.UserSettings;
using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.TrackerParameters;
using GoogleAnalyticsTracker.Simple;
using System;
using System.Threading.Tasks;
using MvvmCross.Plugins.Messenger;

namespace pelvatra.Windows.Services
{
    public class AnalyticsService : IAnalyticsService
    {
        private string uacode;
        private string domain;
        private string email;
        private bool isFirstLaunch;
        private ILocalizationService localizationService;

        private IUserService userService;
        private MvxSubscriptionToken userChangeToken;

        private SimpleTracker tracker;

        public AnalyticsService(IUserService userService, IMvxMessenger messenger, IApplicationInfoService appService, IAppParamsService appParamsService, ILocalizationService localizationService)
        {
            this.userService = userService;
            this.localizationService = localizationService;

            ApplicationParameters appParams = appParamsService.GetParameters();

            // An empty ClientID means no ID has been saved yet. A new one is generated and
            // persisted, so later launches reuse it as the analytics session identity, and this
            // launch is flagged as the first.
            if (appParams.ClientID == Guid.Empty)
            {
                appParams.ClientID = Guid.NewGuid();
                appParamsService.SaveParameters(clientId: appParams.ClientID);
                isFirstLaunch = true;
            }

            domain = "www.scanner-analytics.example";

            // Only a special type exactly equal to "common" selects the first tracking code. An
            // empty or any other type selects the second.
            if (appService.GetSpecialType().CompareTo("common") == 0)
            {
                uacode = "UA-XXXXXXXX-10";
            }
            else
            {
                uacode = "UA-XXXXXXXX-4";
            }

            email = userService.CurrentUser != null ? userService.CurrentUser.Email : "Unknown";

            // The subscription token is held in a field. The handler runs on a thread-pool thread
            // whenever the current user changes.
            userChangeToken = messenger.SubscribeOnThreadPoolThread<UserChangedMessage>(UserChangeHandler);

            tracker = new SimpleTracker(uacode, domain);

            tracker.AnalyticsSession = new SimpleAnalyticsSession(appParams.ClientID.ToString());
            tracker.AnalyticsSession.ApplicationName = appService.GetAppName();
            tracker.AnalyticsSession.ApplicationVersion = appService.GetVersion();
        }

        public async void TrackEvent(AnalyticsCategory category, string action, string label = null)
        {
            EventTracking ev = new EventTracking()
            {
                Category = category.ToString(),
                Action = action,
            };

            // The label is attached only when it has visible text. Null, empty or whitespace
            // labels send the event without one.
            if (!string.IsNullOrWhiteSpace(label))
            {
                ev.Label = label;
            }

            await tracker.TrackEventAsync(ev);
        }

        public async void TrackScreenView(string screenName)
        {
            await tracker.TrackAppAsync(new AppTracking() { ScreenName = screenName });
        }

        public async void StartSession()
        {
            EventTracking ev = new EventTracking()
            {
                SessionControl = SessionControl.Start,
                UserLanguage = localizationService.CurrentCultureCode
            };
            await tracker.TrackEventAsync(ev);

            // The first-launch event goes out once per process, after the session-start event, and
            // only when the constructor had to create the client ID.
            if (isFirstLaunch == true)
            {
                TrackEvent(AnalyticsCategory.Application, "First launch");
                isFirstLaunch = false;
            }
        }

        public void EndSession()
        {
            EventTracking eventTrack = new EventTracking()
            {
                SessionControl = SessionControl.End
            };

            // The send runs on the thread pool, and the caller waits at most 5000 ms. Shutdown is
            // delayed by no more than that even if the network is slow, and the send may be
            // abandoned.
            Task.Run(async () => await tracker.TrackEventAsync(eventTrack)).Wait(5000);
        }

        public async void TrackException(string description, bool isFatal)
        {
            ExceptionTracking et = new ExceptionTracking()
            {
                ExceptionDescription = description,
                IsExceptionFatal = isFatal,
            };

            await tracker.TrackExceptionAsync(et);
        }

        private void UserChangeHandler(UserChangedMessage message)
        {
            var user = userService.CurrentUser;
            email = user != null ? user.Email : "Unknown";
        }
    }
}
