/*
 * Maps a Language to its shown name. English comes from the localization resources, Russian is a
 * fixed literal, and any other value falls back to the enum's own ToString text.
 */
using pelvatra.Core.Resources;

namespace pelvatra.Core.Languages
{
    public static class LanguageExtensions
    {
        public static string ToLocalizedString(this Language lang)
        {
            switch (lang)
            {
                case Language.English:
                    return Localization.LanguageEnglish;

                case Language.Russian:
                    return "Русский";

                default:
                    return lang.ToString();
            }
        }
    }
}
