/*
 * Handles app start-up: Init sets up device registration, refreshes the user's info through the
 * user service and logs the user out when the reply is not authorized. GoToGallery separately
 * opens the introduction view model.
 */
using System;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.ViewModels;

namespace pelvatra.Core.ViewModels
{
	public class SplashScreenViewModel : MvxViewModel
	{
		private readonly IUserService userService;
		private readonly IDeviceRegistrationService deviceRegistrationService;

		public SplashScreenViewModel(
			IUserService userService,
			IDeviceRegistrationService deviceRegistrationService)
		{
			Mvx.Trace("Constructing splash view model");
			this.userService = userService;
			this.deviceRegistrationService = deviceRegistrationService;
		}

		/// <summary>
		/// Because this is async void, callers cannot await it or catch its errors, and the logout
		/// check runs only after the user-info refresh completes.
		/// </summary>
		public async void Init()
		{
			Mvx.Trace("Initializing app...");

			deviceRegistrationService.Init();

			var response = await userService.UpdateUserInfoAsync();

			if (!response.IsAuthorized)
			{
				Mvx.Warning("Unable to authorize user. User will be logged out. User: {0}", userService.CurrentUser.Email);

				userService.LogOut();
			}

			Mvx.Trace("Initialized!");

			Mvx.Trace("Navigating to gallery...");
		}

		public void GoToGallery()
		{
			ShowViewModel<IntroductionViewModel>();
		}
	}
}
