/*
 * Backs a change-password panel: three bound text fields and a busy flag raise property-change
 * notices, and ChangePassword checks them in a fixed order before calling the user service. Each
 * failed check shows one alert and returns false without sending any request. After a successful
 * request the gallery's active panel is closed before the success alert is shown, and each
 * request, ok or not, is recorded as an analytics event.
 */
using System.Threading.Tasks;
using pelvatra.Core.Resources;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.ViewModels.BaseViewModels;
using pelvatra.UserInteractionPlugin;

namespace pelvatra.Core.ViewModels.DisplayItems.Panels
{
	public class ChangePasswordDisplayItem : BasePanelDisplayItem
	{
		readonly GalleryViewModel viewModel;
		readonly IUserInteraction userInteraction;
		readonly IUserService userService;
		readonly IAnalyticsService analyticsService;

		private string currentPassword = null;
		private string newPassword = null;
		private string confirmPassword = null;
		/// <summary>
		/// Backing field for IsRequestInProgress; it is set to true only around the awaited change
		/// request.
		/// </summary>
		bool isRequestInProgress = false;

		public ChangePasswordDisplayItem(
			GalleryViewModel viewModel,
			IUserInteraction userInteraction,
			IUserService userService,
			IAnalyticsService analyticsService)
		{
			this.viewModel = viewModel;
			this.userInteraction = userInteraction;
			this.userService = userService;
			this.analyticsService = analyticsService;
		}

		public string CurrentPasswordLabel { get { return Localization.ProfileCurrentPassword; } }
		public string NewPasswordLabel { get { return Localization.ProfileNewPassword; } }
		public string ConfirmPasswordLabel { get { return Localization.ProfileConfirmNewPassword; } }
		public string ChangePasswordButtonLabel { get { return Localization.ChangePassword; } }

		public string CurrentPassword 
		{ 
			get
			{ 
				return currentPassword; 
			}
			set
			{ 
				currentPassword = value; 
				RaisePropertyChanged(() => CurrentPassword);
			}
		}

		public string NewPassword 
		{
			get { return newPassword; }
			set
			{ 
				newPassword = value; 
				RaisePropertyChanged(() => NewPassword);
			}
		}

		public string ConfirmPassword 
		{
			get { return confirmPassword; }
			set
			{ 
				confirmPassword = value; 
				RaisePropertyChanged(() => ConfirmPassword);
			}
		}

		public bool IsRequestInProgress
		{
			get { return isRequestInProgress; }
			set
			{ 
				isRequestInProgress = value; 
				RaisePropertyChanged(() => IsRequestInProgress);
			}
		}

		/// <summary>
		/// Checks stop at the first failure in this order: blank fields, login, current password,
		/// length, then match, so one call shows at most one error alert. Returns true only when
		/// the service response is ok.
		/// </summary>
		public async Task<bool> ChangePassword()
		{
			bool isSucceed = false;

			// Whitespace-only input such as "   " counts as blank here and never reaches the later
			// checks.
			if (string.IsNullOrWhiteSpace(CurrentPassword) ||
				string.IsNullOrWhiteSpace(NewPassword) ||
				string.IsNullOrWhiteSpace(ConfirmPassword))
			{
				await userInteraction.AlertAsync(Localization.ProfileFillAllPasswordFields, Localization.ProfileUnableToChangePassword, Localization.OK);
			}
			else if (!userService.IsLoggedIn)
			{
				await userInteraction.AlertAsync(Localization.NotLoggedIn, Localization.ProfileUnableToChangePassword, Localization.OK);
			}
			else if (CurrentPassword != userService.CurrentUser.GetDecryptedPassword())
			{
				await userInteraction.AlertAsync(Localization.ProfileIncorrectCurrentPassword, Localization.ProfileUnableToChangePassword, Localization.OK);
			}
			else if (string.IsNullOrEmpty(NewPassword) || NewPassword.Length < 6)
			{
				await userInteraction.AlertAsync(Localization.ProfilePasswordLength, Localization.ProfileUnableToChangePassword, Localization.OK);
			}
			else if (NewPassword != ConfirmPassword)
			{
				await userInteraction.AlertAsync(Localization.ProfilePasswordsNotMatch, Localization.ProfileUnableToChangePassword, Localization.OK);
			}
			else
			{
				// Set before the await and cleared right after it, so bound UI reflects the busy
				// state only for the duration of the request.
				IsRequestInProgress = true;

				var response = await userService.ChangePasswordAsync(NewPassword);

				IsRequestInProgress = false;

				if (response.IsOk)
				{
					// The panel is closed first, and only then is the success alert awaited.
					viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.None);
					await userInteraction.AlertAsync(string.Empty, Localization.ProfilePasswordSuccessfullyChanged, Localization.OK);
				}
				else
				{
					await userInteraction.AlertAsync(response.ErrorMessage, Localization.ProfileUnableToChangePassword, Localization.OK);
				}

				// Recorded for both outcomes, after the alert's task completes.
				analyticsService.TrackEvent(AnalyticsCategory.Profile, $"Change password: {(response.IsOk ? "OK" : "Failed")}");
				isSucceed = response.IsOk;
			}

			return isSucceed;
		}
	}
}
