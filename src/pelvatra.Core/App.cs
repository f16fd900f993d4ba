/*
 * Sets up the MvvmCross application at startup by registering every creatable type whose name ends
 * in "Service" as a lazy singleton under its interfaces. Types a platform layer listed beforehand
 * are skipped, and a few explicit registrations follow. It then chooses the first view model and
 * configures tracing, crash handling, analytics, location and device registration. Finally it
 * re-checks the signed-in user. The steps must run in this order because each later step resolves
 * services that the earlier registrations made available.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using pelvatra.Core.Services;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Exceptions;
using pelvatra.Core.Services.GeoLocation;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using pelvatra.Core.Languages;

namespace pelvatra.Core
{
	public class App : MvxApplication
	{
		/// <summary>
		/// Filled by AddAlreadyRegisteredTypes and read only in Initialize, so types added after
		/// Initialize has run are not excluded.
		/// </summary>
		List<Type> excludedInterfaces = new List<Type>();

		public void AddAlreadyRegisteredTypes(params Type[] types)
		{
			foreach (var type in types)
				excludedInterfaces.Add (type);
		}

		public override async void Initialize ()
		{
			// The exclusion keeps convention-based registration from overwriting interfaces the
			// platform layer has already bound to its own implementations.
			CreatableTypes ()
				.Except (excludedInterfaces.ToArray ())
				.EndingWith ("Service")
				.AsInterfaces ()
				.RegisterAsLazySingleton ();

			Mvx.LazyConstructAndRegisterSingleton<IDataStore, DataStore>();
			Mvx.LazyConstructAndRegisterSingleton<ScanningApi.ICameraApi, ScanningApi.CameraApi>();
			Mvx.Resolve<ILocalizationService>().Initialize();

			RegisterAppStart<IntroductionViewModel> ();
			SetTracingMode ();
			InitializeNativeExceptionHandler ();

			GenerateStartSessionEvent ();

			Mvx.Resolve<IGeoLocationService> ().Init ();
			Mvx.Resolve<IDeviceRegistrationService> ().Init ();

			IUserService userService = null;
			// TryResolve is used so that a missing user service is logged instead of throwing.
			if (Mvx.TryResolve<IUserService> (out userService)) 
			{
				// Initialize is async void, so the caller regains control at this await, and the
				// authorization check and any logout finish later.
				var userInfoResponse = await userService.UpdateUserInfoAsync ();
				if (!userInfoResponse.IsAuthorized) 
				{
					Mvx.Warning("Unable to authorize user. User will be logged out. User: {0}", userService.CurrentUser.Email);
					userService.LogOut ();
				}
			} 
			else 
				Mvx.Error ("Initialization - unable to resolve IUserService");
		}

		void SetTracingMode()
		{
			try {
				IDebugService debugService = Mvx.Resolve<IDebugService> ();
				debugService.IsDebugMode = Mvx.Resolve<IAppParamsService> ().GetParameters ().IsDebugTracing;
			} 
			catch (Exception ex)
			{
				Mvx.Error ("Exception during setting tracing mode: {0}", ex);
			}
		}

		/// <summary>
		/// Runs on a thread-pool task that Initialize does not await, and any failure is logged
		/// inside the task so it cannot stop startup.
		/// </summary>
		async void GenerateStartSessionEvent()
		{
			await Task.Run (() => {
				try {
					IAnalyticsService analyticsService = Mvx.Resolve<IAnalyticsService> ();
					IApplicationInfoService appInfo = Mvx.Resolve<IApplicationInfoService> ();

					analyticsService.StartSession ();

					analyticsService.TrackEvent (AnalyticsCategory.Application, "Device model", appInfo.GetDeviceName());
				} catch (Exception ex) {
					Mvx.Error ("Exception during generating start session event: {0}", ex);
				}
			} );
		}

		/// <summary>
		/// The native exceptions service is optional: when none is registered, crash handling is
		/// simply not set up.
		/// </summary>
		void InitializeNativeExceptionHandler()
		{
			INativeExceptionsService service = null;
			Mvx.TryResolve (out service);

			if (service != null)
				service.Initialize ();
		}
	}
}
