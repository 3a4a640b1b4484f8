using System;
using Ixnevia.Extensions;
using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Reads a manifest's app type by name, in any case; a name no type has reads as Unknown.
    /// </summary>
    public class ExtensionTypeJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ExtensionType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = reader.Value?.ToString();
            return Enum.TryParse(text, true, out ExtensionType type) && Enum.IsDefined(typeof(ExtensionType), type)
                ? type
                : ExtensionType.Unknown;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }

    /// <summary>
    /// Reads the focus take-over of a window: a name in any case, with or without underscores
    /// ("release_on_hidden"), or its number. A missing value reads as null where the property is
    /// nullable, else None; an unknown one as None.
    /// </summary>
    public class FocusGameTakeOverTypeJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (Nullable.GetUnderlyingType(objectType) ?? objectType) == typeof(ExtensionWindowData.eFocusGameTakeOverJsonType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return Nullable.GetUnderlyingType(objectType) != null ? (object)null : ExtensionWindowData.eFocusGameTakeOverJsonType.None;
            }

            if (reader.TokenType == JsonToken.Integer)
            {
                var number = Convert.ToInt32(reader.Value);
                return Enum.IsDefined(typeof(ExtensionWindowData.eFocusGameTakeOverJsonType), number)
                    ? (ExtensionWindowData.eFocusGameTakeOverJsonType)number
                    : ExtensionWindowData.eFocusGameTakeOverJsonType.None;
            }

            var text = reader.Value?.ToString().Replace("_", string.Empty);
            return Enum.TryParse(text, true, out ExtensionWindowData.eFocusGameTakeOverJsonType value) &&
                   Enum.IsDefined(typeof(ExtensionWindowData.eFocusGameTakeOverJsonType), value)
                ? value
                : ExtensionWindowData.eFocusGameTakeOverJsonType.None;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
