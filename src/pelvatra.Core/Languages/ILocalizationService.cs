/*
 * Contract for the UI language: Initialize picks the starting language, ChangeLanguage switches
 * it, and LanguageChanged reports the new culture code.
 */
using System;

using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Analytics;

namespace pelvatra.Core.Languages
{
    /// <summary>
    /// Numbering starts at 1, so default(Language) is 0 and matches no member.
    /// </summary>
    public enum Language
    {
        English = 1,
        Russian
    };

    public interface ILocalizationService
    {
        void         Initialize();
        Culture      CurrentLanguage { get; }
        string       CurrentCultureCode { get; }
        void         ChangeLanguage (Language lang);
        Culture[]    GetSupportedLanguages();
        event Action<string>              LanguageChanged; 
    }
}
