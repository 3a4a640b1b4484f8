using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxneVia.Client.CommonUtils.Web
{
    /// <summary>
    /// The JSON answer of a DNS-over-HTTPS query (application/dns-json).
    /// </summary>
    public class DnsQueryResponse
    {
        [JsonProperty("Status")]
        public int Status { get; set; }

        [JsonProperty("Answer")]
        public List<HostInfo> Answer { get; set; } = new List<HostInfo>();

        public class HostInfo
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("type")]
            public int Type { get; set; }

            [JsonProperty("TTL")]
            public int TTL { get; set; }

            [JsonProperty("data")]
            public string Data { get; set; }
        }
    }
}
