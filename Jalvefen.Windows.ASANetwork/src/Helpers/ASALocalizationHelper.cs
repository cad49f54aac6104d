/*
 * Translates between .NET region and culture objects and the uppercase names used for ASA report
 * countries and languages, and keeps the chosen name in application settings. Each forward map has
 * a reverse map built from it, so a setter stores a name and the matching getter turns it back
 * into the object. The lists offered for selection are sorted by display name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jalvefen.Windows.ASANetwork.Helpers
{
    internal static class ASALocalizationHelper
    {
        /// <summary>
        /// Keys compare by region name, so any RegionInfo built for a listed code, such as new
        /// RegionInfo("DE"), finds its entry.
        /// </summary>
        private static readonly Dictionary<RegionInfo, string> asaReportCountriesMap = new Dictionary<RegionInfo, string>()
        {
            { new RegionInfo("US"), "AMERICAN" },
            { new RegionInfo("BR"), "BRAZILIAN" },
            { new RegionInfo("CN"), "CHINESE" },
            { new RegionInfo("HR"), "CROATIAN" },
            { new RegionInfo("CZ"), "CZECH" },
            { new RegionInfo("DK"), "DANISH" },
            { new RegionInfo("NL"), "DUTCH" },
            { new RegionInfo("GB"), "ENGLISH" },
            { new RegionInfo("FI"), "FINNISH" },
            { new RegionInfo("FR"), "FRENCH" },
            { new RegionInfo("DE"), "GERMAN" },
            { new RegionInfo("GR"), "GREEK" },
            { new RegionInfo("IL"), "HEBREW" },
            { new RegionInfo("HU"), "HUNGARIAN" },
            { new RegionInfo("IT"), "ITALIAN" },
            { new RegionInfo("NO"), "NORWEGIAN" },
            { new RegionInfo("PL"), "POLISH" },
            { new RegionInfo("PT"), "PORTUGUESE" },
            { new RegionInfo("RO"), "RUMANIAN" },
            { new RegionInfo("RU"), "RUSSIAN" },
            { new RegionInfo("SI"), "SLOVENE" },
            { new RegionInfo("ES"), "SPANISH" },
            { new RegionInfo("SE"), "SWEDISH" },
            { new RegionInfo("TR"), "TURKISH" }
         };
        /// <summary>
        /// Must stay below the forward map because static fields initialize in text order;
        /// ToDictionary throws on duplicate names, so every map value must stay unique or the class
        /// fails to initialize.
        /// </summary>
        private static readonly Dictionary<string, RegionInfo> asaReportCountriesReverseMap = asaReportCountriesMap.ToDictionary(k => k.Value, v => v.Key);

        /// <summary>
        /// "en-US" and "en-GB" are both English yet map to different names, so a lookup needs the
        /// exact culture, not just the language.
        /// </summary>
        private static readonly Dictionary<CultureInfo, string> asaReportLanguagesMap = new Dictionary<CultureInfo, string>()
        {
            { new CultureInfo("en-US"), "AMERICAN" },
            { new CultureInfo("pt-BR"), "BRAZILIAN" },
            { new CultureInfo("zh-CN"), "CHINESE" },
            { new CultureInfo("hr-HR"), "CROATIAN" },
            { new CultureInfo("cs-CZ"), "CZECH" },
            { new CultureInfo("da-DK"), "DANISH" },
            { new CultureInfo("nl-NL"), "DUTCH" },
            { new CultureInfo("en-GB"), "ENGLISH" },
            { new CultureInfo("fi-FI"), "FINNISH" },
            { new CultureInfo("fr-FR"), "FRENCH" },
            { new CultureInfo("de-DE"), "GERMAN" },
            { new CultureInfo("el-GR"), "GREEK" },
            { new CultureInfo("he-IL"), "HEBREW" },
            { new CultureInfo("hu-HU"), "HUNGARIAN" },
            { new CultureInfo("it-IT"), "ITALIAN" },
            { new CultureInfo("nb-NO"), "NORWEGIAN" },
            { new CultureInfo("pl-PL"), "POLISH" },
            { new CultureInfo("pt-PT"), "PORTUGUESE" },
            { new CultureInfo("ro-RO"), "RUMANIAN" },
            { new CultureInfo("ru-RU"), "RUSSIAN" },
            { new CultureInfo("sl-SI"), "SLOVENE" },
            { new CultureInfo("es-ES"), "SPANISH" },
            { new CultureInfo("sv-SE"), "SWEDISH" },
            { new CultureInfo("tr-TR"), "TURKISH" }
         };
        private static readonly Dictionary<string, CultureInfo> asaReportLanguagesReverseMap = asaReportLanguagesMap.ToDictionary(k => k.Value, v => v.Key);

        /// <summary>
        /// Sorted again on every read, by each object's localized DisplayName.
        /// </summary>
        internal static IEnumerable<RegionInfo> AvailableASAReportCountries => asaReportCountriesMap.Keys.OrderBy(k => k.DisplayName);
        internal static IEnumerable<CultureInfo> AvailableASAReportLanguages => asaReportLanguagesMap.Keys.OrderBy(k => k.DisplayName);

        /// <summary>
        /// An empty setting means nothing chosen and yields null, but a stored name missing from
        /// the map throws KeyNotFoundException.
        /// </summary>
        internal static RegionInfo SelectedASAReportRegionInfo => string.IsNullOrEmpty(Properties.Settings.Default.ASAReportCountryCode) ? 
            null : asaReportCountriesReverseMap[Properties.Settings.Default.ASAReportCountryCode];
        internal static CultureInfo SelectedASAReportLanguageCultureInfo => string.IsNullOrEmpty(Properties.Settings.Default.ASAReportLanguageCode) ? 
            null : asaReportLanguagesReverseMap[Properties.Settings.Default.ASAReportLanguageCode];

        /// <summary>
        /// The settings are saved at once; a region that is not a key throws before anything is
        /// written.
        /// </summary>
        internal static void SetASAReportCountry(RegionInfo regionInfo)
        {
            Properties.Settings.Default.ASAReportCountryCode = asaReportCountriesMap[regionInfo];
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Same rule as for the country, so a plain "en" culture is not found.
        /// </summary>
        internal static void SetASAReportLanguage(CultureInfo cultureInfo)
        {
            Properties.Settings.Default.ASAReportLanguageCode = asaReportLanguagesMap[cultureInfo];
            Properties.Settings.Default.Save();
        }
    }
}
