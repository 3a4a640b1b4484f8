using System;
using System.Collections.Generic;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// JSON through Newtonsoft.Json with the client's common settings.
    /// </summary>
    public static class JsonUtils
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// No JSON (a value never stored) gives default(T). Bad JSON throws, unless i_ThrowOnError
        /// is false: then it gives default(T) (logged when i_LogError).
        /// </summary>
        public static T Deserialize<T>(this string i_Json, bool i_ThrowOnError = true, bool i_LogError = true)
        {
            if (i_Json == null)
            {
                return default(T);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(i_Json);
            }
            catch (Exception ex)
            {
                if (i_LogError)
                {
                    s_Logger.LogWarningEx("Failed to deserialize " + typeof(T).Name, ex);
                }
                if (i_ThrowOnError)
                {
                    throw;
                }
                return default(T);
            }
        }

        public static string Serialize(this object i_Object)
        {
            return JsonConvert.SerializeObject(i_Object);
        }

        /// <summary>
        /// The object's JSON form with the property added (replaced when it is there); the object
        /// itself is left as it was.
        /// </summary>
        public static JObject AddProperty(this object i_Object, string i_Name, object i_Value)
        {
            JObject result = JObject.FromObject(i_Object);
            result[i_Name] = i_Value == null ? JValue.CreateNull() : JToken.FromObject(i_Value);
            return result;
        }

        /// <summary>
        /// Null when the object cannot be serialized.
        /// </summary>
        public static string TrySerializing(object i_Object)
        {
            try
            {
                return Serialize(i_Object);
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("Failed to serialize " + i_Object?.GetType().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// default(T) for null, empty or bad JSON.
        /// </summary>
        public static T TryDeserializing<T>(string i_Json)
        {
            if (string.IsNullOrEmpty(i_Json))
            {
                return default(T);
            }
            return Deserialize<T>(i_Json, false, true);
        }

        /// <summary>
        /// The object's JSON properties by name.
        /// </summary>
        /// <summary>
        /// The value of the named property, or null when the object has none.
        /// </summary>
        public static JToken GetProperty(this JObject i_Object, string i_Name)
        {
            return i_Object?[i_Name];
        }

        public static Dictionary<string, object> ObjectToDictionary(object i_Object)
        {
            return JObject.FromObject(i_Object).ToObject<Dictionary<string, object>>();
        }

        /// <summary>
        /// True when both serialize to the same JSON tree (property order aside).
        /// </summary>
        public static bool DeepEquals(object i_First, object i_Second)
        {
            JToken first = i_First == null ? JValue.CreateNull() : i_First as JToken ?? JToken.FromObject(i_First);
            JToken second = i_Second == null ? JValue.CreateNull() : i_Second as JToken ?? JToken.FromObject(i_Second);
            return JToken.DeepEquals(first, second);
        }
    }
}
