/*
 * Shows the license agreement with a language picker. The constructor finds the current language's
 * index in the supported list. Changing that index switches the app language and refreshes every
 * bound property, so each localized label is read again. Accepting saves the acceptance flag,
 * which IntroductionViewModel reads at its next start, and opens the gallery. Declining closes the
 * application.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;

#pragma warning disable 1998

namespace pelvatra.Core.ViewModels
{
    using Services.Analytics;
    using Services.Application;
    using Services.Database.Data;
    using Services.FileSystem;
    using Services.UserSettings;

    using Languages;

    using MvvmCross.Core.ViewModels;
    using MvvmCross.Platform;

    using Resources;

    public class LicenseAgreementViewModel : MvxViewModel
    {
        IFileHelperService fileHelperService = Mvx.Resolve<IFileHelperService>();
        readonly IAppParamsService appParamsService = Mvx.Resolve<IAppParamsService>();
        readonly IAnalyticsService analyticsService = Mvx.Resolve<IAnalyticsService>();
        readonly ILocalizationService localizationService = Mvx.Resolve<ILocalizationService>();
        readonly ISystemUtilsService systemUtilsService = Mvx.Resolve<ISystemUtilsService>();

        public LicenseAgreementViewModel()
        {
            supportedLanguages = localizationService.GetSupportedLanguages();
            var currentLanguage = localizationService.CurrentLanguage.Language;
            
            // The first matching entry wins. If nothing matches, the index stays 0 and no language
            // change is made. A match above index 0 goes through the setter, so the same language
            // is applied again and an analytics event is recorded during construction.
            for(int i = 0; i < supportedLanguages.Length; ++i)
            {
                if(currentLanguage == supportedLanguages[i].Language)
                {
                    this.SelectedLanguageIndex = i;
                    break;
                }
            }
        }

        public override void Start()
        {
            analyticsService.TrackScreenView("License agreement");
            base.Start();
        }

        public string LicenseFile
        {
            get 
            {
                // The service is asked again on every read, so a refresh after a language change
                // fetches the file afresh.
                return fileHelperService.GetEULAFile();
            }
        }

        public string AcceptLicenseButtonLabel
        {
            get { return Localization.LicenseAccept; }
        }

        public string DisagreeLicenseButtonLabel
        {
            get { return Localization.LicenseDoNotAccept; }
        }

        public string LicenseFileNotFoundLabel
        {
            get { return Localization.LicenseFileNotFound; }
        }

        public string EULAUrl
        {
            get
            {
                return Localization.WebPageEula;
            }
        }

        public string RealSenseLicenseUrl
        {
            get
            {
                return "https://software.intel.com/sites/landingpage/realsense/camera-sdk/v1.1/documentation/html/index.html?docm_legal_information.html";
            }
        }

        public ICommand AcceptLicenseCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The flag is saved before navigation, so the license screen is skipped from
                    // the next launch on.
                    appParamsService.SaveParameters(isLicenseAccepted: true);
                    analyticsService.TrackEvent(AnalyticsCategory.LicenseAgreement, "Accepted");
                    ShowViewModel<GalleryViewModel>();
                });
            }
        }

        public ICommand DeclineLicenseCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    analyticsService.TrackEvent(AnalyticsCategory.LicenseAgreement, "Declined");
                    // No flag is saved, so the license is offered again on the next start.
                    systemUtilsService.CloseApplication();
                });
            }
        }

        public string LanguageLabel
        {
            get { return Localization.Language; }
        }

        public IEnumerable<string> Languages
        {
            // Names keep the order of supportedLanguages, so a picker index maps straight onto the
            // array index used by SelectedLanguageIndex.
            get { return supportedLanguages.Select(c => c.DisplayName); }
        }

        public int SelectedLanguageIndex
        {
            get
            {
                return selectedLanguageIndex;
            }
            set
            {
                if (selectedLanguageIndex != value)
                {
                    if (value == -1)
                        return; //WP8 Hack : When the input panel is opened, the combobox returns -1 for SelectedLanguageIndex

                    // Only -1 is filtered. Any other index outside the array makes the lookup
                    // below throw after the field has already been updated.
                    selectedLanguageIndex = value;
                    localizationService.ChangeLanguage(supportedLanguages[selectedLanguageIndex].Language);
                    // This re-reads every binding, since the labels take Localization values on
                    // each get and none of them raises a change on its own.
                    RaiseAllPropertiesChanged();

                    analyticsService.TrackEvent(AnalyticsCategory.Language, supportedLanguages[selectedLanguageIndex].Language.ToString());
                }
            }
        }

        private Culture[] supportedLanguages = null;
        /// <summary>
        /// Starts at 0, so a constructor match at index 0 causes no change and nothing is tracked.
        /// </summary>
        private int selectedLanguageIndex = 0;
    }
}
