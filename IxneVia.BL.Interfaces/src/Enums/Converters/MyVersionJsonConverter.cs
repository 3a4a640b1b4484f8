/*
 * Converts System.Version to and from its dotted string form; a non-string token reads as null.
 */
using System;

namespace IxneVia.BL.Interfaces.Enums.Converters
{
    public class MyVersionJsonConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Version);
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (reader.Value is string)
            {
                // The constructor needs two to four numeric parts, so "1.2.3" parses while "1" or
                // "1.x" throws.
                Version oVersion = new Version((string)reader.Value);
                return oVersion;
            }
            return null;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            writer.WriteValue(((Version)value).ToString());
        }
    }

}
