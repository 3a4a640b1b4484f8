/*
 * Binds the JSON "matches" string array and implements IExternallyConnectable over it.
 */
using IxneVia.BL.Interfaces.ODKv2;
using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class ExtensionExternallyConnectable : IExternallyConnectable
    {
        [JsonProperty("matches")]
        public string[] Matches { get; set; }
    }
}
