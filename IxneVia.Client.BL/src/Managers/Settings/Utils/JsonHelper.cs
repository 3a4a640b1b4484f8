/*
 * Converts settings JSON between nested documents and flat dictionaries keyed by dotted paths,
 * merges one JSON object into another in place, and turns JSON into the settings container type
 * chosen by a category. Flattening walks the token tree recursively and stores each leaf under its
 * path. Unflattening splits each key on dots and creates the objects and arrays the path names.
 * Private helpers read the bracketed index out of segments such as "a[1]". Merging and category
 * deserialization report problems through the shared static logger.
 */
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL.Managers.NewSettings;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.BL.Managers.Settings.Utils
{
    public static partial class JsonHelper
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Deserializes JSON into a Dictionary with a single level of depth
        /// </summary>
        public static Dictionary<string, object> DeserializeAndFlatten(string json)
        {
            var dictionary = new Dictionary<string, object>();
            // A malformed string makes JToken.Parse throw, and this method does not catch it. The
            // empty prefix keeps the root out of every key.
            JToken token = JToken.Parse(json);
            FillDictionaryFromJToken(dictionary, token, "");
            return dictionary;
        }
        /// <summary>
        /// Allows converting multi-level dictionaries in the form of "a.b.c" : 5 into a single JSON representation
        /// </summary>
        public static string UnflattenAndSerialize(Dictionary<string, object> dict)
        {
            // Declared dynamic so the fill helpers can index objects by name and arrays by
            // position through the same variable.
            dynamic jObject = new JObject();
            FillJTokenFromDictionary(dict, jObject);
            return JsonUtils.Serialize(jObject);
        }

        /// <summary>
        /// Merges two JObjects without reconstructing either object
        /// </summary>
        public static void MergeJOBjects(JObject newObj, JObject currObj)
        {
            // Keys found only in currObj are kept. Each key of newObj either recurses, or
            // overwrites the value in currObj.
            foreach (var item in newObj)
            {
                if (item.Value.Type == JTokenType.Object && currObj[item.Key] is JObject)
                {
                    // Descends into the existing child object only when currObj holds an object
                    // under the same key; otherwise the new object replaces the value.
                    MergeJOBjects((JObject)item.Value, (JObject)currObj[item.Key]);
                }
                else if (item.Value.Type == JTokenType.Array)
                {
                    // Arrays are not merged element by element: the new array replaces the current
                    // value whole after the error is logged.
                    _logger.LogError("Tried to merge JObject with JArray");
                    currObj[item.Key] = (JArray)newObj[item.Key];
                }
                else
                {
                    currObj[item.Key] = newObj[item.Key];
                }
            }
        }
        /// <summary>
        /// A category with no case, or JSON that fails to deserialize, yields null, and the
        /// exception is logged rather than rethrown.
        /// </summary>
        public static SettingsContainer Deserialize(ODKv2API.SettingsCategory category, string json)
        {
            SettingsContainer settingsResult = null;
            
            try
            {
                switch (category)
                {
                    case ODKv2API.SettingsCategory.Capture:
                        settingsResult = JsonUtils.Deserialize<CaptureSettings>(json, false, false);
                        break;
                    
                    case ODKv2API.SettingsCategory.Games:
                        settingsResult = JsonUtils.Deserialize<GamesSettings>(json, false, false);
                        break;
                    
                    case ODKv2API.SettingsCategory.General:
                        settingsResult = JsonUtils.Deserialize<GeneralSettings>(json, false, false);
                        break;
                    
                    case ODKv2API.SettingsCategory.Hotkeys:
                        settingsResult = JsonUtils.Deserialize<HotkeySettings>(json, false, false);
                        break;
                    
                    case ODKv2API.SettingsCategory.Language:
                        settingsResult = JsonUtils.Deserialize<LanguageSettings>(json, false, false);
                        break;
                    
                    case ODKv2API.SettingsCategory.Sounds:
                        settingsResult = JsonUtils.Deserialize<SoundsSettings>(json, false, false);
                        break;
                    
                    case ODKv2API.SettingsCategory.Privacy:
                        settingsResult = JsonUtils.Deserialize<PrivacySettings>(json, false, false);
                        break;
                    
                    case ODKv2API.SettingsCategory.None:
                        settingsResult = JsonUtils.Deserialize<DynamicSettings>(json, false, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to deserialize settings json", ex);
            }

            return settingsResult;
        }
        /// <summary>
        /// Example: the key "a[1].b.c" splits into "a[1]", "b" and "c". The walk creates array "a",
        /// pads it to two objects and enters index 1, then creates object "b". The last segment
        /// receives the value, giving {"a":[{},{"b":{"c":"..."}}]}.
        /// </summary>
        private static void FillJTokenFromDictionary(Dictionary<string, object> dict, dynamic json)
        {
            foreach (KeyValuePair<string, object> item in dict)
            {
                var groups = item.Key.Split('.');
                dynamic currObj = json;

                foreach (var propertyName in groups)
                {
                    // Only segments whose text differs from the last one are walked here; the last
                    // segment is assigned after the loop.
                    if (propertyName != groups.Last())
                    {
                        currObj = AddPropertyToJObject(currObj, groups, propertyName);
                    }
                }

                // A path such as "a[0].c" leaves currObj on the array, so the element named by the
                // second-to-last segment is entered before assigning.
                if (currObj is JArray)
                {
                    currObj = EnterArray(currObj, groups);
                }

                // Values are stored as their ToString text, so 5 becomes the string "5" and the
                // original JSON type is not kept.
                currObj[groups.Last()] = item.Value.ToString();
            }
        }
        private static object AddPropertyToJObject(dynamic currObj, string[] groups, string prop)
        {
            if (currObj is JArray)
            {
                // Inside an array the index comes from the preceding segment: "a[1]" created the
                // array, and the current segment goes into element 1. The array is padded with
                // empty objects until that index exists.
                int index = int.Parse(SubstringBetween(FindParentGroup(prop, groups), '[', ']'));
                while (currObj.Count <= index)
                {
                    currObj.Add(new JObject());
                }
                currObj = currObj[index];
            }
            if (currObj[prop] == null)
            {
                // A bracketed segment names an array. "a[1]" creates or reuses the array under
                // "a", and its index is applied when the next segment is walked.
                if (prop.Contains('['))
                {
                    prop = prop.Split('[')[0];
                    if (currObj[prop] == null)
                    {
                        currObj[prop] = new JArray();
                    }
                }
                else
                {
                    currObj[prop] = new JObject();
                }
            }
            currObj = currObj[prop];
            return currObj;
        }
        private static dynamic EnterArray(dynamic currObj, string[] groups)
        {
            var currArr = (JArray)(currObj);
            int index = int.Parse(SubstringBetween(groups[groups.Length - 2], '[', ']'));
            // At most one object is appended here, so the index must not exceed the current count
            // for the lookup below to succeed.
            if (currArr == null || currArr.Count < index + 1)
            {
                currArr.Add(new JObject());
            }
            currObj = currArr[index];
            return currObj;
        }
        /// <summary>
        /// Adds each value under the token to the dictionary by its path: object members joined by
        /// dots, array items by their bracketed index ("a.b[0].c"), the form UnflattenAndSerialize reads.
        /// </summary>
        private static void FillDictionaryFromJToken(Dictionary<string, object> dict, JToken token, string prefix)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    // Each property extends the prefix with a dot, so {"a":{"b":1}} yields the key
                    // "a.b".
                    foreach (JProperty prop in token.Children<JProperty>())
                    {
                        FillDictionaryFromJToken(dict, prop.Value, Join(prefix, prop.Name));
                    }
                    break;
                case JTokenType.Array:
                    int index = 0;
                    foreach (JToken value in token.Children())
                    {
                        // Array items append "[i]" with no dot, so {"a":[1,2]} yields "a[0]" and
                        // "a[1]".
                        FillDictionaryFromJToken(dict, value, Join(prefix, "[" + index++ + "]", true));
                    }
                    break;
                default:
                    // Leaves, including JSON null, are stored under their full path, and empty
                    // objects or arrays add no entry. Add throws if two paths coincide, as with a
                    // property literally named "a.b" beside {"a":{"b":…}}.
                    dict.Add(prefix, ((JValue)token).Value);
                    break;
            }
        }
        /// <summary>
        /// Join("a", "b") gives "a.b", Join("a", "[0]", true) gives "a[0]", and an empty prefix
        /// returns the name alone.
        /// </summary>
        private static string Join(string prefix, string name, bool isArray = false)
        {
            return string.IsNullOrEmpty(prefix) ? name : (prefix + (isArray ? name : "." + name));
        }
        /// <summary>
        /// Gets a substring between a beginning char and an end char in a string
        /// </summary>
        private static string SubstringBetween(string str, char beginning, char end)
        {
            // Uses the first beginning char and the last end char. "x[12]" gives "12", "x[]" gives
            // "", and a string missing either char gives null. The int.Parse callers throw on both
            // "" and null.
            if (!str.Contains(beginning) || !str.Contains(end))
            {
                return null;
            }
            var beginningIndex = str.IndexOf(beginning);
            var endIndex = str.LastIndexOf(end);
            var start = beginningIndex + 1;
            if (start >= endIndex)
            {
                return "";
            }
            return str.Substring(start, endIndex - start);
        }
        /// <summary>
        /// Returns the segment just before the first one equal to current, so "b" in "a[1]", "b",
        /// "c" gives "a[1]". It is called only once an array has been entered, so current is never
        /// the first segment.
        /// </summary>
        private static string FindParentGroup(string current, string[] groups)
        {
            for (int i = 0; i < groups.Length; i++)
            {
                if (groups[i] == current)
                {
                    return groups[i - 1];
                }
            }
            return null;
        }
    }
}
