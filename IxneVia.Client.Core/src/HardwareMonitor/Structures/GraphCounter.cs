/*
 * JSON-mapped sample series for one metric, with a stored sum and an average that is computed on
 * demand when it is not already set.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.Core.HardwareMonitor.Structures
{
    public class GraphCounter
    {
        public GraphCounter()
        {
            Data = new List<int>();
        }

        [JsonProperty("data")]
        public List<int> Data { get; set; }

        [JsonProperty("sum")]
        public long DataSum { get; set; }

        [JsonProperty("avg")]
        public int Average { get; set; }

        public int GetAverage()
        {
            try
            {
                // A nonzero Average is treated as cached and returned as it is. Otherwise the
                // average is computed with truncation, so data [30, 31] caches 30, and a true
                // average of 0 is recomputed on every call.
                if (Average != 0 || Data == null)
                    return Average;
                if (Data.Count == 0)
                    return 0;
                Average = (int)Data.Average();
                return Average;
            }
            catch
            {
                return 0;
            }
        }
    }
}
