/*
 * Describes one toast in JSON form, which ToastNotifierService validates and turns into toast XML.
 * Members marked DefaultValueHandling.Ignore are left out of serialized JSON when null or default.
 * Only Texts is required, and it must hold one to three entries.
 */
using Newtonsoft.Json;

namespace Ixnevia.Notifications.Toast
{
    public class ToastNotificationParams
    {
        [JsonProperty("header", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Header { get; set; }

        /// <summary>
        /// The first entry becomes the first toast text line; ValidateParams rejects a null array,
        /// an empty one, or one with more than three entries.
        /// </summary>
        [JsonProperty("texts")]
        public string[] Texts { get; set; }

        /// <summary>
        /// When this is set, Url must parse as an absolute Uri, or building the toast throws.
        /// </summary>
        [JsonProperty("logoOverride", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public LogoOverride LogoOverride { get; set; }

        [JsonProperty("heroImage", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string HeroImage { get; set; }

        [JsonProperty("inlineImage", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string InlineImage { get; set; }

        [JsonProperty("attribution", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Attribution { get; set; }

        [JsonProperty("buttons", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Button[] Buttons { get; set; }

        /// <summary>
        /// Launch and ActivationType are written as attributes on the toast XML element rather than
        /// passed through the builder.
        /// </summary>
        [JsonProperty("launch", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Launch { get; set; }

        [JsonProperty("activationType", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ActivationType { get; set; }
    }

    public class LogoOverride
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Cast by numeric value to the toolkit's crop enum, so member order in AppLogoCrop must
        /// match it; null leaves the crop unset.
        /// </summary>
        [JsonProperty("cropType", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public AppLogoCrop? CropType { get; set; }
    }

    public class Button
    {
        /// <summary>
        /// Required; it comes back as ButtonID when the button is clicked, except for protocol
        /// buttons, which do not carry it.
        /// </summary>
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        /// <summary>
        /// Used only when ActivationType equals "protocol" in any letter case; otherwise it is
        /// ignored and the ID is sent instead.
        /// </summary>
        [JsonProperty("launch", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Launch { get; set; }

        [JsonProperty("activationType", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ActivationType { get; set; }
    }
}
