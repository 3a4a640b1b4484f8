/*
 * Holds a user-agent override rule read from JSON. The "match" string is compiled into a Regex as
 * it is assigned, and kept with the replacement value, a domain and the suffix flag.
 */
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Text.RegularExpressions;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class CustomizedUserAgent {
        [JsonProperty("add_as_suffix")]
        public bool IsSuffix { get; set; }
        
        [JsonProperty("value")]
        public string UserAgent { get; set; }

        [JsonProperty("match")]
        public string RegexStr
        {
            // Write-only. A pattern that fails to compile is logged and swallowed, so Regex keeps
            // its previous value (null if never set) and deserialization continues.
            set
            {
                try
                {
                    Regex = new Regex(value);
                }
                catch (System.Exception e)
                {
                    LogHelper.GetLogger()?.LogErrorEx(string.Format("fail to set url_regex {0}", value), e);
                }
            }
        }

        [JsonProperty("domain")]
        public string Domain { get; set; }
        
        [JsonIgnore]
        public Regex Regex { get; private set; }
    }
}
