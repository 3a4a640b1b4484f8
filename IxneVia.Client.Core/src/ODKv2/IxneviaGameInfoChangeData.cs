/*
 * Payload of a game-info change notification: the updated IGameInfo, flags marking which aspects
 * changed, and the reasons for the change.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ODKv2API;

namespace IxneVia.Client.Core.ODKv2
{
    public class IxneviaGameInfoChangeData : IGameInfoChangeData
    {
        public IGameInfo gameInfo { get; set; }
        public bool resolutionChanged { get; set; }
        public bool focusChanged { get; set; }
        public bool runningChanged { get; set; }
        public bool gameChanged { get; set; }

        public bool gameOverlayChanged { get; set; }

        /// <summary>
        /// ItemConverterType makes each reason serialize as its enum name instead of its number.
        /// </summary>
        [JsonProperty("reason", ItemConverterType = typeof(StringEnumConverter))]
        public GameInfoChangeReason[] reason { get; set; }
    }
}
