/*
 * Accepts URL schemes given either as a single "scheme" string or as a "schemes" array.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class URLProtocol
    {
        [JsonProperty("scheme")]
        public string Scheme { get; set; }

        [JsonProperty("schemes")]
        public string[] Schemes { get; set; }

        /// <summary>
        /// Merges both sources, single scheme first, and drops duplicates. For example, scheme "a"
        /// with schemes ["a","b"] gives ["a","b"]. Null or empty inputs give an empty array.
        /// </summary>
        public string[] GetAll()
        {
            List<string> protocols = new List<string>();
            
            if (!string.IsNullOrEmpty(Scheme))
            {
                protocols.Add(Scheme);
            }
            
            if (Schemes?.Count() > 0)
            {
                protocols.AddRange(Schemes);
            }

            return protocols.Distinct().ToArray();
        }
    }
}
