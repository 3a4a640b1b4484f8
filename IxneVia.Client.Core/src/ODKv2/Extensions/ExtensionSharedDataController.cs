/*
 * Persists strings that one extension shares with another in a local Storage database, keyed by an
 * origin/target UID pair. SetData serializes the value, stores it and raises OnChanged; RemoveData
 * deletes the record without raising the event. GetData chooses its lookup by where the "*"
 * wildcard appears. With both UIDs explicit it returns that one record, keyed by whichever UID is
 * not the caller. With only the target wildcarded it returns everything the origin shared, keyed
 * by target; with only the origin wildcarded it returns everything shared to the target, keyed by
 * origin.
 */
using Newtonsoft.Json;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Leveldb;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using static IxneVia.Client.Core.ODKv2.Extensions.ExtensionSharedData.Keys;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace IxneVia.Client.Core.ODKv2.Extensions
{
    /// <summary>
    /// Carries the origin, the target and the serialized string from a successful SetData.
    /// </summary>
    public class ExtensionSharedDataEventArgs: EventArgs
    {
        public string Origin { get; private set; }
        public string Target { get; private set; }
        public string Data { get; private set; }

        public ExtensionSharedDataEventArgs(string originUID, string targetUID, string data): base()
        {
            Origin = originUID;
            Target = targetUID;
            Data = data;
        }
    }

    public class ExtensionSharedDataController
    {
        /// <summary>
        /// Raised synchronously only after a successful Put in SetData, never for removals.
        /// </summary>
        public event EventHandler<ExtensionSharedDataEventArgs> OnChanged;

        private const string kDBName = "shared_data.db";
        private const int kDBSchemaVersion = 1;

        public const string kAll = "*"; // * is a wild card value that makes the get API return all shared records of the other side
        /// <summary>
        /// Opened in the constructor with the database name and schema version, so each controller
        /// instance owns its own Storage object.
        /// </summary>
        private Storage _storage;

        public ExtensionSharedDataController():base()
        {
            _storage = new Storage(kDBName, kDBSchemaVersion);
        }

        /// <summary>
        /// Bad input returns false rather than throwing, unlike RemoveData and GetData.
        /// </summary>
        public bool SetData(string originUID, string targetUID, object data)
        {
            if(string.IsNullOrEmpty(originUID) || string.IsNullOrEmpty(targetUID)) { return false; }
            if(data is null) { return false; }

            // Falls back to ToString when the serializer yields null.
            var dataString = JsonUtils.Serialize(data) ?? data.ToString();
            var key = new Key(originUID, targetUID);
            if (_storage.Put(key, dataString))
            {
                NotifyOnChanged(originUID, targetUID, dataString);
                return true;
            }
            return false;
        }

        public bool RemoveData(string originUID, string targetUID)
        {
            if (string.IsNullOrEmpty(originUID) || string.IsNullOrEmpty(targetUID)) 
            {
                throw new ArgumentException("origin and target must be set");
            }
            var key = new Key(originUID, targetUID);
            return _storage.Delete(key);
        }

        public bool GetData(string callerUID, string originUID, string targetUID, out Dictionary<string, string> result)
        {
            if (string.IsNullOrEmpty(originUID) || string.IsNullOrEmpty(targetUID)) { throw new ArgumentException("origin and target must be set"); }
            // Both sides as wildcards would mean "every record", which is refused.
            if (originUID == kAll && targetUID == kAll) { throw new ArgumentException("invalid arguments. origin id or target id must be set"); }

            result = new Dictionary<string, string>();
            if (!(originUID == kAll) && !(targetUID == kAll))
            {
                return GetExplicitSahredData(callerUID, originUID, targetUID, ref result);
            }
            else if (!(originUID == kAll) && targetUID == kAll)
            {
                return GetAllOriginData(originUID, ref result);
            }
            else if (originUID == kAll && !(targetUID == kAll))
            {
                return GetAllTragetData(targetUID, ref result);
            }
            return false;
        }

        /// <summary>
        /// Scans every stored record. With prefix P and separator "|", origin "a" builds "P|a|",
        /// and the key "P|a|b" contributes result["b"]. Because the separator follows the origin,
        /// "a" does not match keys of origin "ab".
        /// </summary>
        private bool GetAllOriginData(string originUID, ref Dictionary<string, string> result)
        {
            var stroage = _storage.Stroage;
            var beginningOfKey = $"{Key.kPrefix}{Key.kSeparator}{originUID}{Key.kSeparator}";
            foreach (var kv in stroage)
            {
                var key = kv.Key;
                if (key.StartsWith(beginningOfKey))
                {
                    var target = key.Substring(beginningOfKey.Length);
                    result[target] = kv.Value;
                }
            }
            return true;
        }

        private bool GetAllTragetData(string tragetId, ref Dictionary<string, string> result)
        {
            var stroage = _storage.Stroage;
            // The origin part only matches lowercase letters, and the target is used in the
            // pattern without escaping. The pattern is anchored at the end of the key.
            var regex = new Regex($@"{Key.kPrefix}\{Key.kSeparator}[a-z]*\{Key.kSeparator}{tragetId}$");
            foreach (var kv in stroage)
            {
                var key = kv.Key;
                if (regex.IsMatch(key))
                {
                    var keyParts = key.Split(Key.kSeparator);
                    // The regex guarantees at least three parts; requiring no more than three
                    // means only keys shaped as prefix, origin, target are kept, with index 1
                    // being the origin.
                    if(keyParts.Length <= 3)
                    {
                        var origin = keyParts[1];
                        result[origin] = kv.Value;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Example: caller "a" reading origin "a" and target "b" gets result["b"]; a caller
        /// matching neither UID gets the entry under the origin. A missing or empty value leaves
        /// the result empty but still returns true.
        /// </summary>
        private bool GetExplicitSahredData(string callerUID, string originUID, string targetUID, ref Dictionary<string, string> result)
        {
            var key = new Key(originUID, targetUID);
            var data = _storage.Get(key);
            if (!string.IsNullOrEmpty(data))
            {
                var otherExtensionUID = callerUID == originUID ? targetUID : originUID;
                result.Add(otherExtensionUID, data);
            }
            return true;
        }

        private void NotifyOnChanged(string origin, string target, string data)
        {
            OnChanged?.Invoke(this, new ExtensionSharedDataEventArgs(origin, target, data));
        }
    }
}
