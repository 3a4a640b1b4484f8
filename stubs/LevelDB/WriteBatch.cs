// Stand-in for the LevelDB binding's write batch: collects puts and deletes that DB.Write applies
// together. Not the real library.
using System;
using System.Collections.Generic;

namespace LevelDB
{
    public class WriteBatch : IDisposable
    {
        internal readonly List<KeyValuePair<string, string>> Operations = new List<KeyValuePair<string, string>>();

        public WriteBatch Put(string key, string value)
        {
            Operations.Add(new KeyValuePair<string, string>(key, value ?? string.Empty));
            return this;
        }

        public WriteBatch Delete(string key)
        {
            Operations.Add(new KeyValuePair<string, string>(key, null));
            return this;
        }

        public void Clear()
        {
            Operations.Clear();
        }

        public void Dispose()
        {
            Operations.Clear();
        }
    }
}
