/*
 * Three indication kinds numbered 0 to 2, each tagged with a short name: off, dot or dot_time.
 */
using Newtonsoft.Json;

namespace IxneVia.BL.Interfaces.Enums
{
    [System.Serializable]
    public enum eIndicationType
    {
        [JsonProperty("off")] NoIndication,
        [JsonProperty("dot")] Dot,
        [JsonProperty("dot_time")] DotAndTimer
    }


}
