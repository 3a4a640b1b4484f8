/*
 * Binds the logging options: blocking and externally_connectable flags plus allowed domains.
 * Missing keys leave false or null.
 */
using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class ExtensionLoggerOptions
    {
        [JsonProperty("disable_blocking")]
        public bool DisableBlocking { get; set; }
        [JsonProperty("allowed_domains")]
        public string[] AllowedDomains { get; set; }

        [JsonProperty("ignore_externally_connectable")]
        public bool IgnoreExternallyConnectable { get; set; }
    }
}
