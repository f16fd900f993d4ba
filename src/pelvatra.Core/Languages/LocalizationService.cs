/*
 * Keeps the UI language consistent across three places: the culture of the Localization resources,
 * a single AppLanguage row in the data store, and the display names of the supported cultures.
 * Initialize reads the stored row, or, with none, matches the system UI language. It then always
 * calls ChangeLanguage, which sets the resource culture, raises LanguageChanged, writes the choice
 * back and refreshes display names, in that order. CurrentLanguage queries the store on every
 * access instead of caching. Exceptions from data-store calls are logged and not rethrown.
 */
using System;
using System.Linq;
using System.Globalization;

using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Database.Data;
using MvvmCross.Platform;

namespace pelvatra.Core.Languages
{
    public class LocalizationService : ILocalizationService
    {
        /// <summary>
        /// Only English is listed, so a lookup by any other Language finds nothing. Index 0 is the
        /// fallback throughout, so the array must never be empty, and DisplayName stays null until
        /// ChangeLanguagesDisplayName runs.
        /// </summary>
        Culture[] supportedLanguages = new Culture[] { new Culture() { Language = Language.English, Code = "en-us" } };
        IDataStore              dataStore            = null;

        public LocalizationService (IDataStore dataStore)
        {
            this.dataStore = dataStore;
        }

        /// <summary>
        /// Starts from English and replaces it with the stored language. With nothing stored, it
        /// uses the first supported culture whose code begins with the system UI two-letter name,
        /// ignoring case, e.g. system "en" matches "en-us".
        /// </summary>
        public void Initialize()
        {
            var lang = Language.English;
            try
            {
                // The predicate accepts any row, so this reads the one language row if present.
                // ChangeLanguage updates that row instead of inserting a second one.
                var storedLanguage  = dataStore.GetSingleItem<AppLanguage> (l => true);
                if (storedLanguage != null)
                    lang = storedLanguage.Language;
                else
                {
                    // Default language initialization
                    var def = supportedLanguages.FirstOrDefault(c => string.Compare(c.Code.Substring(0,2).ToLower(), CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower()) == 0);
                    // No match, e.g. a system UI language of "ru", keeps English.
                    if (def != null)
                        lang = def.Language;
                }
            }
            catch(Exception ex)
            {
                // A read failure leaves lang as English, because the assignments above come only
                // after the calls that can throw.
                Mvx.Error ("Exception during getting stored language, will be applied default language: {0}", ex);
            }

            // Runs even after a read failure, so startup always passes through the same apply,
            // persist and refresh path.
            ChangeLanguage(lang);
        }

        /// <summary>
        /// Each get queries the store. A missing row, a stored language absent from
        /// supportedLanguages, or a read exception all yield supportedLanguages[0].
        /// </summary>
        public Culture CurrentLanguage
        {
            get
            {
                try
                {
                    var storedLanguage  = dataStore.GetSingleItem<AppLanguage> (l => true);
                    if (storedLanguage != null)
                    {
                        var lang = supportedLanguages.FirstOrDefault (c => c.Language == storedLanguage.Language);
                        return lang ?? supportedLanguages[0];
                    }
                    else
                        return supportedLanguages[0];
                }
                catch(Exception ex)
                {
                    Mvx.Error ("Exception during getting current language: {0}", ex);
                    return supportedLanguages[0];
                }
            }
        }

        public string CurrentCultureCode 
        { 
            // Before ChangeLanguage has assigned a culture, this reports the system UI language
            // instead, e.g. "en" under en-US.
            get 
            { 
                // Workaround to be able to change culture at runtime
                return (Resources.Localization.Culture != null) ? Resources.Localization.Culture.TwoLetterISOLanguageName : CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            } 
        }

        /// <summary>
        /// An unsupported language skips setting the culture, notifying and persisting, and logs a
        /// warning, but display names are still refreshed.
        /// </summary>
        public void ChangeLanguage (Language lang)
        {
            var culture  = supportedLanguages.FirstOrDefault (c => c.Language == lang);
            if (culture != null)
            {
                // Builds the culture from the stored code, e.g. "en-us", after which
                // CurrentCultureCode returns "en".
                Resources.Localization.Culture = new CultureInfo(culture.Code);
                Mvx.Trace ("Language was changed to {0}", Resources.Localization.Culture.DisplayName);

                // Handlers run synchronously and before the choice is saved, so they cannot rely
                // on the store already holding the new language.
                if (LanguageChanged != null)
                    LanguageChanged (Resources.Localization.Culture.TwoLetterISOLanguageName);
            }
            else
                Mvx.Warning ("Language {0} is not supported.", lang);

            try
            {
                if (culture != null)
                {
                    // Updates the existing row when there is one, so repeated changes never add
                    // rows, and otherwise inserts the first row.
                    var storedLanguage  = dataStore.GetSingleItem<AppLanguage> (l => true);
                    if (storedLanguage != null)
                    {
                        storedLanguage.Language = culture.Language;
                        dataStore.Update<AppLanguage> (storedLanguage);
                    }
                    else
                        dataStore.Insert<AppLanguage> ( new AppLanguage() { Language = culture.Language });
                }
            }
            catch(Exception ex)
            {
                Mvx.Error ("Exception during saving current language: {0}", ex);
            }

            // Runs after the culture change so ToLocalizedString reads resource strings in the new
            // culture.
            ChangeLanguagesDisplayName ();
        }

        /// <summary>
        /// Returns the internal array itself, so changes callers make to its Culture objects alter
        /// the service's own state.
        /// </summary>
        public Culture[] GetSupportedLanguages()
        {
            return supportedLanguages;
        }

        public event Action<string>  LanguageChanged;

        void ChangeLanguagesDisplayName ()
        {
            foreach ( var culture in supportedLanguages )
            {
                culture.DisplayName = culture.Language.ToLocalizedString ();
            }
        }
    }
}
