/*
 * Wraps the JSON "protocols" string array used for an app's allowed protocols.
 */
using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class ExtensionExternalUrlProtocols
    {
        [JsonProperty("protocols")]
        public string[] Protocols { get; set; }
    }
}
