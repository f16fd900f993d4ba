/*
 * Exports data bundles for the current user, either to a server or by email, and turns the HTTP
 * status of the network call into an ExportStatus with a localized message. The bool properties
 * classify the user by client type. They reread CurrentUser on each access, so they follow login
 * changes. Both export paths fetch the bundle's result information and send its stat_data, or an
 * empty string. They then pass the status code to ProcessExportResponse, which also records a
 * success or failure analytics event.
 */
using System.Threading.Tasks;
using pelvatra.Core.Resources;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.Network;
using MvvmCross.Platform;
using System;
using System.Net;

namespace pelvatra.Core.Services.Sharing.Export
{
    public class ExportService : IExportService
    {
        private IUserService userService;
        private INetworkService networkService;
        private IBundleService bundleService;
        private IAnalyticsService analyticsService;

        public ExportService(IUserService userService, INetworkService networkService, IBundleService bundleService, IAnalyticsService analyticsService)
        {
            this.userService = userService;
            this.networkService = networkService;
            this.bundleService = bundleService;
            this.analyticsService = analyticsService;
        }

        public bool IsUserPartnerShop
        {
            get
            {
                var user = userService.CurrentUser;
                return user != null && user.ClientType == ClientType.ShopPartner;
            }
        }

        public bool IsIndividualBusiness
        {
            get
            {
                var user = userService.CurrentUser;
                return user != null && user.ClientType == ClientType.Individual;
            }
        }

        public bool IsCorporateBusiness
        {
            get
            {
                var user = userService.CurrentUser;
                return user != null && user.ClientType == ClientType.Shop;
            }
        }

        /// <summary>
        /// True for Individual, Shop and ShopPartner users; false with no user or with any other
        /// client type.
        /// </summary>
        public bool IsCommercial
        {
            get
            {
                var user = userService.CurrentUser;
                return user != null && (user.ClientType == ClientType.Individual || user.ClientType == ClientType.Shop || user.ClientType == ClientType.ShopPartner);
            }
        }

        public string ExportButtonLabel
        {
            get
            {
                var user = userService.CurrentUser;
                // A null, empty or whitespace-only label falls back to the default localized
                // Export text.
                if (user != null && !string.IsNullOrWhiteSpace(user.ExportToLabel))
                    return user.ExportToLabel;
                return Localization.Export;
            }
        }

        public bool IsUserHasFixedExport
        {
            get
            {
                var user = userService.CurrentUser;
                return user != null && user.IsFixedExport;
            }
        }

        /// <summary>
        /// Runs only for a logged-in user who is not commercial. It exports with the bundle's own
        /// name and description and an empty category, and an unknown id does nothing. Because it
        /// is async void, the caller cannot await it or read the resulting status.
        /// </summary>
        public async void ExportBundleForNonCommercial(int bundleId)
        {
            if (IsCommercial || userService.CurrentUser == null)
            {
                return;
            }

            var bundle = bundleService.GetBundleById(bundleId);
            if (bundle != null)
            {
                await ExportBundleAsync(bundle, bundle.Name, bundle.Description, string.Empty);
            }
        }

        public async Task<ExportStatus> ExportBundleAsync(DataBundle bundle, string name, string description, string exportCategory)
        {
            Mvx.Trace("ExportService export bundle {0}", bundle.Code);
            var user = userService.CurrentUser;
            var stateDataInfo = bundleService.GetResultInformation(bundle.Id);
            // Missing result information or blank stat_data only logs a warning; the export still
            // goes ahead with an empty string in its place.
            if (stateDataInfo == null || string.IsNullOrWhiteSpace(stateDataInfo.stat_data))
                Mvx.Warning("Export bundle state_data is invalid");
            var statusCode = await networkService.ExportBundleAsync(bundle.Code, bundle.ServerAddress, user.Email, name, description, exportCategory, stateDataInfo != null ? stateDataInfo.stat_data : string.Empty);

            return ProcessExportResponse(statusCode);
        }

        public async Task<ExportStatus> ExportBundleByEmailAsync(int bundleId, string name, string description, string emails)
        {
            var bundle = bundleService.GetBundleById(bundleId);
            // An unknown id stops here with a failed status, making no network call and tracking
            // no analytics event.
            if (bundle == null)
            {
                Mvx.Error("ExportBundleByEmailAsync - there is no bundle with id {0}", bundleId);
                return new ExportStatus
                {
                    IsCompleted = false,
                    Message = Localization.UnableExportBundleByEmail
                };
            }
            
            Mvx.Trace("ExportService export by email bundle {0}", bundle.Code);
                
            var currentUser = userService.CurrentUser;
            // The user is checked after the bundle lookup, so an unknown id reports the bundle
            // error even when nobody is logged in.
            if (currentUser == null)
            {
                Mvx.Trace("ExportBundleByEmailAsync - current user is null");
                return new ExportStatus
                {
                    IsCompleted = false,
                    Message = Localization.NotLoggedIn
                };
            }
            else
            {
                var stateDataInfo = bundleService.GetResultInformation(bundle.Id);
                if (stateDataInfo == null || string.IsNullOrWhiteSpace(stateDataInfo.stat_data))
                    Mvx.Warning("Export bundle state_data is invalid");
                var statusCode = await networkService.ExportByEmailAsync(bundle.Code, bundle.ServerAddress, currentUser.Email, name, description, stateDataInfo != null ? stateDataInfo.stat_data : string.Empty, emails);
                
                return ProcessExportResponse(statusCode);
            }
        }

        /// <summary>
        /// Only 200 counts as completed. For example, 402 gives IsCompleted false, the subscription
        /// message and a "Failed" event. 300 (Ambiguous) gets its own message, and every other code
        /// gets the generic retry text.
        /// </summary>
        private ExportStatus ProcessExportResponse(HttpStatusCode statusCode)
        {
            var exportStatus = new ExportStatus
            {
                IsCompleted = statusCode == HttpStatusCode.OK
            };

            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    exportStatus.Message = Localization.ExportComplete;
                    break;
                case HttpStatusCode.Ambiguous:
                    exportStatus.Message = Localization.HttpStatusCodeAmbiguousMessage;
                    break;
                case HttpStatusCode.PaymentRequired:
                    exportStatus.Message = Localization.ExportCheckSubscription;
                    break;
                default:
                    exportStatus.Message = Localization.PleaseTryAgain;
                    break;
            }

            // Every response that reaches this method is tracked, so each export that calls the
            // network produces exactly one analytics event.
            analyticsService.TrackEvent(AnalyticsCategory.Export, exportStatus.IsCompleted ? "Success" : "Failed", null);

            return exportStatus;
        }
    }
}
