/*
 * JSON model of a shelf's display text, images and options, read with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class EgsShelfData
    {
        /// <summary>
        /// Required.Always makes deserialization throw when title is missing or null; the same
        /// holds for every property here except tooltip_url and show_as_iframe.
        /// </summary>
        [JsonProperty("title", Required = Required.Always)]
        public string Title { get; set; }

        [JsonProperty("tooltip_text", Required=Required.Always)]
        public string TooltipText { get; set; }

        [JsonProperty("tooltip_url")]
        public string TooltipUrl { get; set; }

        [JsonProperty("logo", Required = Required.Always)]
        public string Logo { get; set; }

        [JsonProperty("background", Required = Required.Always)]
        public string Background { get; set; }

        [JsonProperty("loading_text", Required = Required.Always)]
        public string LoadingText { get; set; }

        [JsonProperty("ftue_header", Required = Required.Always)]
        public string FtueHeader { get; set; }

        [JsonProperty("ftue_body", Required = Required.Always)]
        public string FtueBody { get; set; }

        /// <summary>
        /// Optional: when it is absent from the JSON, the false set in the constructor stays.
        /// </summary>
        [JsonProperty("show_as_iframe")]
        [DefaultValue(false)]
        public bool ShowAsIFrame { get; set; }

        public EgsShelfData()
        {
            ShowAsIFrame = false;
        }
    }
}
