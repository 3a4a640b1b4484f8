/*
 * Writes DateTime values as invariant-culture round-trip ISO 8601 strings and reads them back,
 * accepting either a string token or a date the reader has already parsed.
 */
using System;
using System.Globalization;

namespace IxneVia.BL.Interfaces.Enums.Converters
{
    public class DateTimeIsoConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            DateTime result;
            // RoundtripKind keeps the Kind given by the text: a trailing Z gives Utc, an offset
            // gives Local, and no suffix gives Unspecified.
            if (reader.TokenType == Newtonsoft.Json.JsonToken.String && DateTime.TryParse((string)reader.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result))
            {
                return result;
            }
            // By default Json.NET's reader has already turned an ISO date string into a date.
            if (reader.Value is DateTime date)
            {
                return date;
            }
            // Null and any other token leave existingValue unchanged.
            return existingValue;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            DateTime dateTime = (DateTime)value;
            writer.WriteValue(dateTime.ToString("O", CultureInfo.InvariantCulture));
        }
    }
}
