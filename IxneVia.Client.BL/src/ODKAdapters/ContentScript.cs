/*
 * Holds one JSON content-script entry: string arrays for windows, URL matches, CSS files and JS
 * files, each bound from the lowercase key named beside it.
 */
using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class ContentScript
    {
        [JsonProperty("windows")]
        public string[] Windows { get; set; }
        
        [JsonProperty("matches")]
        public string[] Matches { get; set; }
        
        [JsonProperty("css")]
        public string[] Css { get; set; }
        
        [JsonProperty("js")]
        public string[] Js { get; set; }
    }
}
