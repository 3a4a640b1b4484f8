/*
 * Struct of two unsigned counters that serialize to JSON under the short keys "r" and "s".
 */
namespace IxneVia.Client.Core.HardwareMonitor.Structures
{
    public struct Networkdata
    {
        [Newtonsoft.Json.JsonProperty("r")]
        public ulong receive;
        [Newtonsoft.Json.JsonProperty("s")]
        public ulong send;
    }
}
