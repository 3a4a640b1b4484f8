using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxneVia.Client.CommonUtils.ClassExtensions;

namespace IxneVia.BL.Interfaces.Enums.Converters
{
    /// <summary>
    /// StringEnumConverter that writes a value under the name it is declared under first, not
    /// under one of its aliases (see EnumExtensions.GetDeclaredName). Reading takes any name.
    /// </summary>
    public class DeclaredNameEnumConverter : StringEnumConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(((Enum)value).GetDeclaredName());
        }
    }
}
