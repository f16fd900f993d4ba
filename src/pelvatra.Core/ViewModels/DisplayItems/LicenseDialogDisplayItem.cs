/*
 * Backs the license agreement dialog and lets a caller await its outcome. Its services are
 * resolved from the Mvx container when the object is created, so they must already be registered.
 * Accepting stores the acceptance in the app parameters, logs an analytics event and signals
 * closeHandle. Declining logs an event, signals the handle and asks the system to close the
 * application. WaitForCloseAsync blocks a pool thread on that handle and then returns whether the
 * user accepted.
 */
using pelvatra.Core.Resources;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.Services.Web;
using pelvatra.Core.ViewModels.DisplayItems.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class LicenseDialogDisplayItem : MvxNotifyPropertyChanged, IWaitedControl
    {
        private IAppParamsService appParamsService = Mvx.Resolve<IAppParamsService>();
        private IAnalyticsService analyticsService = Mvx.Resolve<IAnalyticsService>();
        private ISystemUtilsService systemUtilsService = Mvx.Resolve<ISystemUtilsService>();
        private IWebService webService = Mvx.Resolve<IWebService>();

        /// <summary>
        /// Starts unsignaled and is never reset, so once either button has been pressed, every
        /// later WaitForCloseAsync call completes at once with the same answer.
        /// </summary>
        private ManualResetEvent closeHandle = new ManualResetEvent(false);
        private bool isAccepted = false;

        public string MessagePart1
        {
            get { return "By using this application, you agree to our"; }
        }

        public string MessagePart2
        {
            get { return "and"; }
        }

        public string TermsLabel
        {
            get { return "Terms"; }
        }

        public string PrivacyPolicyLabel
        {
            get { return "Privacy Policy"; }
        }

        public string YesButtonLabel
        {
            get { return Localization.Accept; }
        }

        public string NoButtonLabel
        {
            get { return Localization.Cancel; }
        }

        public string PrivacyPolicyUrl
        {
            get { return Localization.WebPagePrivacyPolicy; }
        }

        public string EulaUrl
        {
            get { return Localization.WebPageEula; }
        }

        public ICommand YesButtonClickCommand
        {
            get
            {
                return new MvxCommand(
                  () =>
                  {
                      appParamsService.SaveParameters(isLicenseAccepted: true);
                      // isAccepted is set before closeHandle.Set because the waiting thread reads
                      // it right after the handle is signaled; this order makes sure it sees true.
                      isAccepted = true;
                      analyticsService.TrackEvent(AnalyticsCategory.LicenseAgreement, "Accepted");
                      closeHandle.Set();
                  });
            }
        }

        public ICommand NoButtonClickCommand
        {
            get
            {
                return new MvxCommand(
                  () =>
                  {
                      analyticsService.TrackEvent(AnalyticsCategory.LicenseAgreement, "Declined");
                      // The handle is signaled before CloseApplication, so a waiter is released
                      // with false, the field's initial value, before the application is asked to
                      // close.
                      closeHandle.Set();
                      systemUtilsService.CloseApplication();
                  });
            }
        }

        public ICommand OpenTermsCommand
        {
            get
            {
                return new MvxCommand(
                  () =>
                  {
                      // Opens the same localized address that EulaUrl exposes, through the web
                      // service; the privacy command below does the same for PrivacyPolicyUrl.
                      webService.OpenWebPage(Localization.WebPageEula);
                  });
            }
        }

        public ICommand OpenPrivacyPolicyCommand
        {
            get
            {
                return new MvxCommand(
                  () =>
                  {
                      webService.OpenWebPage(Localization.WebPagePrivacyPolicy);
                  });
            }
        }

        public Task<bool> WaitForCloseAsync()
        {
            return Task.Run(() =>
            {
                closeHandle.WaitOne();
                return isAccepted;
            });
        }
    }
}
