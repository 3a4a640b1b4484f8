// Stand-in for the JavaScriptObject / JavaScriptArray / JavaScriptConvert API of early Newtonsoft.Json
// releases (the served 13.x dropped it). Objects read as string-keyed dictionaries, arrays as lists
// and values as their plain CLR values (long, double, bool, string, DateTime, null), as that API did;
// the work is done by the served package.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json
{
    public class JavaScriptObject : Dictionary<string, object>
    {
    }

    public class JavaScriptArray : List<object>
    {
    }

    public static class JavaScriptConvert
    {
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>Reads JSON text into JavaScriptObject, JavaScriptArray and plain values.</summary>
        public static object DeserializeObject(string value)
        {
            return ToValue(JToken.Parse(value));
        }

        private static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JavaScriptObject();
                    foreach (var property in ((JObject)token).Properties())
                    {
                        obj[property.Name] = ToValue(property.Value);
                    }
                    return obj;
                case JTokenType.Array:
                    var array = new JavaScriptArray();
                    array.AddRange(token.Children().Select(ToValue));
                    return array;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
