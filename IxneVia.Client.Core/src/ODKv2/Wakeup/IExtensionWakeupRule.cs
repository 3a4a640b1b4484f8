/*
 * Contract for a stoppable wakeup rule; the attributes map Type, Parameters and Name to JSON keys
 * and mark UID as ignored.
 */
using Newtonsoft.Json;

namespace IxneVia.Client.Core.ODKv2.Wakeup
{
    public interface IExtensionWakeupRule
    {
        [JsonProperty("type")]
        string Type { get; }
        [JsonProperty("parameters")]
        object Parameters { get; }
        [JsonIgnore]
        string UID { get; }
        [JsonProperty("name")]
        string Name { get; }
        void Stop();
    }
}
