/*
 * Base for the crash protocol types. GetJson serialises the object with a default Newtonsoft
 * serializer, and GetFromJson parses a string into T, giving null when the result is not a T.
 * Parse errors are thrown to the caller.
 */
using System.IO;
using Newtonsoft.Json;

namespace IxneVia.Client.Core.ODKv2.Crash.Protocol
{
    abstract class DataBase<T> where T : class
    {
        public string GetJson()
        {
            var serializer = new JsonSerializer();
            using (TextWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, this as T);
                return textWriter.ToString();
            }
        }

        public static T GetFromJson(string json)
        {
            var jsonSerializer = new JsonSerializer();

            using (JsonReader reader = new JsonTextReader(new StringReader(json)))
            {
                return jsonSerializer.Deserialize(reader, typeof(T)) as T;
            }
        }
    }
}
