/*
 * Holds a deserialized referrer rule that pairs a domain with a "rule" pattern, compiled into
 * Regex as it is assigned.
 */
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class RequestReferrerForce
    {
        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("rule")]
        public string RegexStr
        {
            // Write-only. A pattern that fails to compile is logged and swallowed, leaving Regex
            // unchanged (null if never set), so deserialization still succeeds.
            set
            {
                try
                {
                    Regex = new Regex(value);
                }
                catch (System.Exception e)
                {
                    LogHelper.GetLogger()?.LogErrorEx(string.Format("fail to set rule {0}", value), e);
                }
            }
        }
        
        [JsonIgnore]
        public Regex Regex { get; private set; }
    }
}
