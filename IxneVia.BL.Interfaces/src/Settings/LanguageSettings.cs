/*
 * Carries the client language code for the Language category. It accepts only codes from a fixed
 * list, then resolves the code through CultureInfo.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace IxneVia.BL.Interfaces.Settings
{
    public class LanguageSettings : SettingsContainer
    {
        // https://msdn.microsoft.com/en-us/library/ee825488(v=cs.20).aspx lists available values
        [JsonProperty("clientLanguage", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ClientLanguage { get; set; }

        /// <summary>
        /// Holds lowercase two-letter codes plus zh-tw. List matching is case-sensitive, so "EN" is
        /// rejected.
        /// </summary>
        [JsonIgnore]
        private static readonly IList<string> availableLanguages = new ReadOnlyCollection<string>(new List<string>
        {
            "en",
            "ru",
            "de",
            "pt",
            "es",
            "fr",
            "it",
            "tr",
            "ko",
            "pl",
            "ja",
            "vi",
            "zh",
            "zh-tw"
        });

        public LanguageSettings() : base(Category.Language)
        {
        }


        public override bool Validate()
        {
            // A null or missing ClientLanguage is not in the list, so it fails here with the error
            // rather than reaching CultureInfo.
            if (!availableLanguages.Contains(ClientLanguage))
            {
                Errors.Add("Language is not supported.");
                return false;
            }

            return CultureInfo.GetCultureInfo(ClientLanguage) != null;
        }
    }
}
