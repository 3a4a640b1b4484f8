/*
 * Maps an uninstall window entry: a required file and a runtime number.
 */
using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class UninstallWindow
    {
        [JsonProperty("file", Required = Required.Always)]
        public string File { get; set; }
        [JsonProperty("required_runtime")]
        public int RequiredRuntime { get; set; }
    }
}
