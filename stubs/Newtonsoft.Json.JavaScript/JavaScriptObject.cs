// Stand-in for the JavaScriptObject API of early Json.NET releases (JavaScriptObject,
// JavaScriptArray, JavaScriptConvert), which the served Newtonsoft.Json no longer has. It hands the
// parsing and writing on to the served Newtonsoft.Json: a JSON object reads as a JavaScriptObject,
// an array as a JavaScriptArray, whole numbers as long, other numbers as double, and strings,
// booleans and null as themselves; a JavaScriptObject member of a class that the served
// serializer reads is read the same way. Only the members the client calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json
{
    [JsonConverter(typeof(JavaScriptObjectReader))]
    public class JavaScriptObject : Dictionary<string, object>
    {
    }

    internal class JavaScriptObjectReader : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(JavaScriptObject);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            JavaScriptConvert.ToValue(JToken.ReadFrom(reader));

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }

    public class JavaScriptArray : List<object>
    {
    }

    public static class JavaScriptConvert
    {
        public static object DeserializeObject(string value)
        {
            using (var reader = new JsonTextReader(new StringReader(value)) { DateParseHandling = DateParseHandling.None })
            {
                return ToValue(JToken.ReadFrom(reader));
            }
        }

        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        internal static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JavaScriptObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        obj[property.Name] = ToValue(property.Value);
                    }
                    return obj;
                case JTokenType.Array:
                    var array = new JavaScriptArray();
                    foreach (JToken item in (JArray)token)
                    {
                        array.Add(ToValue(item));
                    }
                    return array;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
