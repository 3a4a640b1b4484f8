/*
 * Json.NET converter that reads and writes System.Version as its dotted string, so "1.2.3"
 * round-trips in both directions.
 */
using Newtonsoft.Json;
using System;

namespace IxneVia.Client.BL.Utils
{
    public class MyVersionJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(System.Version);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Version versionToReturn = null;
            // Any non-string token, including JSON null, gives null; a malformed string makes the
            // Version constructor throw.
            if(reader.Value is string)
            {
                string valueString = (string)reader.Value;
                versionToReturn = new Version(valueString);
            }
            return versionToReturn;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((Version)value).ToString());
        }
    }
}
