using System;
using Newtonsoft.Json;

namespace IxneVia.BL.Interfaces.ODKv2.AppSettings
{
    /// <summary>
    /// Reads a launch event name (any case) into eLaunchEventType; a name the enum does not know
    /// reads as Unknown. Writes the member name.
    /// </summary>
    public class LaunchEventTypeJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(eLaunchEventType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            eLaunchEventType value;
            if (reader.Value != null && Enum.TryParse(reader.Value.ToString(), true, out value) && Enum.IsDefined(typeof(eLaunchEventType), value))
            {
                return value;
            }
            return eLaunchEventType.Unknown;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
