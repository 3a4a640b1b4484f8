/*
 * Maps a Permissions value to a JSON array of names and back: reading ORs every name, parsed
 * without regard to case, into one value, and writing splits the value's ToString text on commas.
 */
using System;
using IxneVia.BL.Interfaces.ODKv2;

namespace IxneVia.BL.Interfaces.Enums.Converters
{
    public class MyPermissionsConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Permissions);
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Starting from zero means an empty array or any non-array token yields the zero
            // value.
            Permissions perm = (Permissions)0;
            if (reader.TokenType == Newtonsoft.Json.JsonToken.StartArray)
            {
                while (reader.Read())
                {
                    if (reader.TokenType == Newtonsoft.Json.JsonToken.String)
                    {
                        // Enum.Parse throws on a name that is not a Permissions member.
                        Permissions p = (Permissions)Enum.Parse(typeof(Permissions), reader.Value.ToString(), true);
                        perm |= p;
                    }
                    else if (reader.TokenType == Newtonsoft.Json.JsonToken.EndArray)
                    {
                        break;
                    }
                    else
                    {
                        // Numbers, nulls, or nested arrays and objects inside the array are
                        // rejected rather than skipped.
                        throw new Exception("Unexpected token when parsing enum array");
                    }
                }
            }
            return perm;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            string strValue = value.ToString();
            writer.WriteStartArray();
            // Each part is trimmed, so the text "A, B" becomes ["A","B"].
            foreach (string partialValue in  strValue.Split(','))
            {
                writer.WriteValue(partialValue.Trim());
            }
            writer.WriteEndArray();
        }
    }
    
}
