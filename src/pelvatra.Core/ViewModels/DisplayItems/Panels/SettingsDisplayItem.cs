/*
 * Backs a settings panel shown from a gallery view model. It exposes localized labels and bindable
 * values for the app version, language choice, log export, debug tracing, server address and
 * sensor details, and raises property-changed notifications so bound views refresh. Most services
 * are resolved when the object is built; the logs command resolves its own services each time it
 * runs. The constructor fills in the version, selected language, saved parameters and server
 * address, while the sensor fields stay empty until CheckSensorStatusAsync is called.
 */
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;
using pelvatra.Core.Languages;
using pelvatra.Core.Services.Analytics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using pelvatra.Core.Resources;
using MvvmCross.Plugins.File;
using pelvatra.Core.Services.FileSystem;
using System.IO;
using pelvatra.Core.Services.ZIP;
using pelvatra.UserInteractionPlugin;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.Services.Network;
using pelvatra.Core.ViewModels.BaseViewModels;
using System.Net;
using System;
using pelvatra.Core.ScanningApi;


namespace pelvatra.Core.ViewModels.DisplayItems.Panels
{
	public class SettingsDisplayItem : BasePanelDisplayItem
	{
		#region Fields

		/// <summary>
		/// Static, so every instance reads and writes one shared value, and a version set through
		/// any instance shows in all of them.
		/// </summary>
		private static string version = string.Empty;

		/// <summary>
		/// These initializers run before the constructor body, so the constructor can already use
		/// the services.
		/// </summary>
		private ILocalizationService localizationService = Mvx.Resolve<ILocalizationService>();
		private IAppParamsService appParamsService = Mvx.Resolve<IAppParamsService>();
		private IAnalyticsService analyticsService = Mvx.Resolve<IAnalyticsService>();
		private INetworkService networkService = Mvx.Resolve<INetworkService>();
		private IUserInteraction userInteraction = Mvx.Resolve<IUserInteraction>();
		private ISystemUtilsService systemUtilsService = Mvx.Resolve<ISystemUtilsService>();
		private GalleryViewModel parentViewModel = null;
		private ApplicationParameters appParams = null;
		/// <summary>
		/// Index into the array from GetSupportedLanguages; ChangeLanguageCommand relies on it
		/// being in range.
		/// </summary>
		private int selectedLanguage = 0;
		private string serverAddress = string.Empty;
		private bool isSensorConnected = false;
		private string firmware = string.Empty;
		private string sensorModel = string.Empty;
		private string sensorStatusLabel = string.Empty;

		#endregion

		#region Constructors

		public SettingsDisplayItem(GalleryViewModel viewModel)
		{
			parentViewModel = viewModel;

			IApplicationInfoService appInfoService;
			// TryResolve is used because this service may not be registered; without it the
			// version falls back to the localized "unknown" text.
			Mvx.TryResolve<IApplicationInfoService>(out appInfoService);
			if (appInfoService != null)
			{
				// Not awaited, so the constructor returns before Version is filled in; the Version
				// setter raises PropertyChanged once the value arrives.
				GetAppVersionAsync(appInfoService);
			}
			else
			{
				Version = Localization.SettingsUnknownVersion;
			}

			SetSelectedLanguageToCurrent();

			// Must be loaded before IsDebugModeEnabled is read, because that getter dereferences
			// appParams.
			appParams = appParamsService.GetParameters();
			ServerAddress = networkService.GetMainServerAddress();
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the title of the panel.
		/// </summary>
		public string Title
		{
			get
			{
				return Localization.Settings;
			}
		}

		#endregion

		#region Application version

		public string VersionTitle
		{
			get
			{
				return Localization.SettingsApplicationVersion;
			}
		}

		public string Version
		{
			get
			{
				return version;
			}
			private set
			{
				version = value;
				RaisePropertyChanged(() => Version);
			}
		}

		#endregion

		#region Languages

		public string LanguageTitle
		{
			get
			{
				return Localization.Language;
			}
		}

		public int SelectedLanguage
		{
			get
			{
				return selectedLanguage;
			}
			set
			{
				selectedLanguage = value;
				RaisePropertyChanged("SelectedLanguage");
			}
		}

		public IEnumerable<string> Languages
		{
			get
			{
				// Keeps the order of GetSupportedLanguages, so a position in this list equals
				// SelectedLanguage.
				return localizationService.GetSupportedLanguages().Select(c => c.DisplayName);
			}
		}

		public string ChangeLanguageButtonLabel
		{
			get
			{
				return Localization.Apply;
			}
		}

		public ICommand ChangeLanguageCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					// ElementAt throws if the index is out of range; with three supported
					// languages, SelectedLanguage 2 picks the third.
					Culture newLanguage = localizationService.GetSupportedLanguages().ElementAt(SelectedLanguage);

					localizationService.ChangeLanguage(newLanguage.Language);
					// Re-raises every property on the parent so all localized labels are read
					// again in the new language.
					parentViewModel.RaiseAllPropertiesChanged();
					// Re-syncs the index with whatever language the service now reports as
					// current.
					SetSelectedLanguageToCurrent();

					analyticsService.TrackEvent(AnalyticsCategory.Language, newLanguage.Language.ToString(), null);
				});
			}
		}

		#endregion

		#region Logs

		public string LogsTitle
		{
			get
			{
				return Localization.SettingsDiagnosticLogging;
			}
		}

		public string LogsDescription
		{
			get
			{
				return Localization.SettingsLogsDescription;
			}
		}

		public string LogsNote
		{
			get
			{
				return Localization.SettingsLogsNote;
			}
		}

		public string GetLogsButtonLabel
		{
			get
			{
				return Localization.SettingsExportLogFiles;
			}
		}
		
		/// <summary>
		/// Command for the "Get Logs" button.
		/// </summary>
		public ICommand GetLogsCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					IDebugService debugService = null;
					try
					{
						var fileStore = Mvx.Resolve<IMvxFileStore>();
						var zipService = Mvx.Resolve<IZipService>();
						debugService = Mvx.Resolve<IDebugService>();
						var fileHelper = Mvx.Resolve<IFileHelperService>();

						var logsFolderPath = debugService.GetLogDirectory();
						string zipFilePath = Path.Combine(logsFolderPath, "Logs.zip");

						// The archive lives inside the logs folder, so deleting it first keeps the
						// old zip out of the file list packed below.
						if (fileStore.Exists(zipFilePath))
							fileStore.DeleteFile(zipFilePath);
						// Logging stays paused while the archive is built; the finally block
						// restarts it whenever debugService was resolved, even after a failure.
						debugService.StopLogging();
						zipService.CreateArchive(zipFilePath, fileStore.GetFilesIn(logsFolderPath));

						// A missing archive is sent to the catch block, so the user sees the
						// failure alert.
						if (!fileStore.Exists(zipFilePath))
							throw new Exception("Logs archive isn't created");

						// Get application info service
						IApplicationInfoService appInfoService = null;
						string subject = "Logs";
						// The subject defaults to "Logs"; with an app name such as "Scan" it
						// becomes "Scan - logs".
						if (Mvx.TryResolve<IApplicationInfoService>(out appInfoService) && appInfoService != null)
						{
							subject = string.Format("{0} - logs", appInfoService.GetAppName());
						}

						// Prepare text for email
						string emailText = GetEmailText();

						// Send email with attached logs
						fileHelper.SendFileByEmail(zipFilePath, "support@vendor.example",
						                           subject, emailText);
					}
					catch (Exception ex)
					{
						// Any failure in resolving services, zipping or sending is logged and
						// reported to the user in one alert.
						Mvx.Error("Exception during getting logs: {0}", ex);
						Mvx.Resolve<IUserInteraction>().Alert(Localization.ContactToSupport, null, Localization.SettingsCouldNotGetLogs, Localization.OK);
					}
					finally
					{
						if (debugService != null)
							debugService.StartLogging();
						// Runs on success and on failure alike, so the panel is closed either way.
						parentViewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.None);
					}
				});
			}
		}

		#endregion

		#region Debug tracing mode

		public bool IsDebugModeEnabled
		{
			get
			{
				return appParams.IsDebugTracing;
			}
			set
			{
				// The value is stored in memory, saved, and then passed to the debug service if
				// one is registered.
				appParams.IsDebugTracing = value;
				appParamsService.SaveParameters(isDebugTracing: appParams.IsDebugTracing);
				IDebugService debugService = null;
				Mvx.TryResolve<IDebugService>(out debugService);
				if (debugService != null)
				{
					debugService.IsDebugMode = value;
				}
				RaisePropertyChanged(() => IsDebugModeEnabled);
			}
		}

		public string DebugModeLabel
		{
			get
			{
				return Localization.SettingsDetailedLogs;
			}
		}

		#endregion

		#region Methods

		private async void GetAppVersionAsync(IApplicationInfoService appService)
		{
			// GetVersion runs on a thread-pool thread, so the Version setter raises
			// PropertyChanged from that thread.
			await Task.Run(() => { return Version = appService.GetVersion(); });
		}

		#endregion

		#region Server address

		public bool AllowToChangeServer
		{
			// Fixed at false; nothing in this class changes it.
			get { return false; }
		}

		public string ServerAddressLabel
		{
			get
			{
				return Localization.SettingsServerAddress;
			}
		}

		public string ChangeServerButtonLabel
		{
			get
			{
				return Localization.ChangeServer;
			}
		}

		public string ServerAddress
		{
			get
			{
				return serverAddress;
			}
			set
			{
				serverAddress = value;
				RaisePropertyChanged(() => ServerAddress);
			}
		}

		public ICommand ChangeServerAddressCommand
		{
			get
			{
				return new MvxCommand(async () =>
				{
					// A blank or whitespace-only address stops here with an alert, and nothing is
					// saved.
					if (string.IsNullOrWhiteSpace(ServerAddress))
					{
						await userInteraction.AlertAsync(Localization.ServerAddressIsEmptyDialog, "", "OK");
						return;
					}

					// Holds a non-success code until the test returns a real status.
					HttpStatusCode response = HttpStatusCode.BadRequest;
					var showSuggestChangeServerMessage = true;

					try
					{
						response = await networkService.TestServerConnection(ServerAddress);
						showSuggestChangeServerMessage = true;
						// OK is 200 and Ambiguous is 300, so only 2xx counts as reachable: 204
						// passes, while 404 goes to the confirm dialog.
						if (response >= HttpStatusCode.OK && response < HttpStatusCode.Ambiguous)
						{
							showSuggestChangeServerMessage = true;
						}
						else
						{
							// The user's answer decides whether an unreachable address is saved
							// anyway.
							showSuggestChangeServerMessage = await userInteraction.ConfirmAsync(Localization.ServerUnreachableDialogMessage, Localization.ServerUnreachableDialogTitle, "OK", "Cancel");
						}
					}
					catch (Exception e)
					{
						// A thrown exception is handled like an unreachable server, by asking the
						// user.
						Mvx.Error("Testing new server failed:{0}", e.Message);

						showSuggestChangeServerMessage = await userInteraction.ConfirmAsync(Localization.ServerUnreachableDialogMessage, Localization.ServerUnreachableDialogTitle, "OK", "Cancel");
					}

					if (showSuggestChangeServerMessage)
					{
						// The address is persisted and also pushed to the live network service, so
						// it takes effect without a restart.
						appParamsService.SaveParameters(serverAddress:ServerAddress);
						networkService.UpdateServerAddress(ServerAddress);

						await userInteraction.AlertAsync(Localization.ServerWasChanged, "", "OK");
					}
                });
			}
		}

		#endregion

		#region Sensor

		public bool IsSensorConnected
		{
			get
			{
				return isSensorConnected;
			}
			set
			{
				isSensorConnected = value;
				RaisePropertyChanged(() => IsSensorConnected);
			}
		}

		public string SensorTitle
		{
			get
			{
				return Localization.SettingsSensor;
			}
		}

		public string FWTitleLabel
		{
			get
			{
				return Localization.SettingsFirmwareVersion;
			}
		}

		public string TangoServiceVersionLabel
		{
			get
			{
				return Localization.TangoServiceVersion;
			}
		}

		public string SensorFW
		{
			get
			{
				return firmware;
			}
			set
			{
				firmware = value;
				RaisePropertyChanged(() => SensorFW);
			}
		}

		public string SensorModelLabel
		{
			get
			{
				return Localization.SettingsSensorModel;
			}
		}

		public string SensorModel
		{
			get
			{
				return sensorModel;
			}
			set
			{
				sensorModel = value;
				RaisePropertyChanged(() => SensorModel);
			}
		}

		public string SensorStatusLabel
		{
			get
			{
				return sensorStatusLabel;
			}
			set
			{
				sensorStatusLabel = value;
				RaisePropertyChanged(() => SensorStatusLabel);
			}
		}

		#endregion

		#region Checking sensor state

		public async void CheckSensorStatusAsync()
		{
			// Set on the calling thread before the check starts, so the view shows progress at
			// once.
			SensorStatusLabel = Localization.SettingsDetectingFirmware;

			// The check runs on a thread-pool thread, so the sensor properties are raised from
			// that thread.
			await Task.Run(() => CheckSensorStatus());
		}

		private void CheckSensorStatus()
		{
			string sensorName = string.Empty;
			string fw = string.Empty;
			// Returns whether a camera was found and fills in its name and firmware through the
			// out parameters.
			if (ScanningService.GetCameraNameAndFW(out sensorName, out fw))
			{
				IsSensorConnected = true;
				SensorFW = fw.CompareTo("0.0.0.0") != 0 ? fw : Localization.SettingsUnableDetectFW;
				SensorModel = sensorName;
			}
			else
			{
				IsSensorConnected = false;
				// Only this branch sets the status label; on success it keeps the text set by
				// CheckSensorStatusAsync.
				SensorStatusLabel = Localization.SettingsSensorIsNotConnected;
			}
		}

		#endregion

		#region Private members

		/// <summary>
		/// Linear search by Language; if no supported culture matches, SelectedLanguage keeps its
		/// previous value, which starts at 0.
		/// </summary>
		private void SetSelectedLanguageToCurrent()
		{
			Culture currentLanguage = localizationService.CurrentLanguage;
			Culture[] supportedLanguages = localizationService.GetSupportedLanguages();
			for (int i = 0; i < supportedLanguages.Length; i++)
			{
				if (currentLanguage.Language == supportedLanguages[i].Language)
				{
					SelectedLanguage = i;
					return;
				}
			}
		}

		/// <summary>
		/// Builds four newline-separated lines of app and device details, or returns an empty
		/// string when no application info service is registered.
		/// </summary>
		private string GetEmailText()
		{
			// Get application info service
			IApplicationInfoService appInfoService = null;
			Mvx.TryResolve<IApplicationInfoService>(out appInfoService);
			if (appInfoService != null)
				return string.Format("App name: {0}\nApp version: {1}\nDevice name: {2}\nAndroid version: {3}",
                                     appInfoService.GetAppName(),
                                     appInfoService.GetVersion(),
                                     appInfoService.GetDeviceName(),
                                     appInfoService.GetOSVersion());
            else return string.Empty;
		}

        #endregion
    }
}
