// Stand-in for the LevelDB binding (native key/value store): a small file-backed replacement that
// really stores string keys and values. The whole table is kept in memory and rewritten to one file
// (a temporary file, then a rename) on every write. Not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LevelDB
{
    public class DB : IDisposable
    {
        private const string kDataFile = "data.kv";
        private readonly string _file;
        private readonly SortedDictionary<string, string> _table = new SortedDictionary<string, string>(StringComparer.Ordinal);
        private readonly object _lock = new object();

        private DB(string path)
        {
            Directory.CreateDirectory(path);
            _file = Path.Combine(path, kDataFile);
            if (File.Exists(_file))
            {
                using (var reader = new BinaryReader(File.OpenRead(_file), Encoding.UTF8))
                {
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        string key = reader.ReadString();
                        _table[key] = reader.ReadString();
                    }
                }
            }
        }

        /// <summary>Opens the store in the folder; creates it when createIfMissing is set.</summary>
        public static DB Open(string path, bool createIfMissing = true)
        {
            if (!createIfMissing && !Exists(path))
                throw new IOException("database does not exist: " + path);
            return new DB(path);
        }

        public static bool Exists(string path)
        {
            return File.Exists(Path.Combine(path, kDataFile));
        }

        public string Get(string key)
        {
            lock (_lock)
            {
                string value;
                return _table.TryGetValue(key, out value) ? value : null;
            }
        }

        public void Put(string key, string value)
        {
            var batch = new WriteBatch();
            batch.Put(key, value);
            Write(batch);
        }

        public void Delete(string key)
        {
            var batch = new WriteBatch();
            batch.Delete(key);
            Write(batch);
        }

        /// <summary>Applies the batch's operations in order, then saves once.</summary>
        public void Write(WriteBatch batch)
        {
            lock (_lock)
            {
                foreach (var op in batch.Operations)
                {
                    if (op.Value == null)
                        _table.Remove(op.Key);
                    else
                        _table[op.Key] = op.Value;
                }
                Save();
            }
        }

        public IEnumerable<string> Keys()
        {
            lock (_lock)
            {
                return new List<string>(_table.Keys);
            }
        }

        private void Save()
        {
            string temp = _file + ".tmp";
            using (var writer = new BinaryWriter(File.Create(temp), Encoding.UTF8))
            {
                writer.Write(_table.Count);
                foreach (var pair in _table)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value);
                }
            }
            if (File.Exists(_file))
                File.Delete(_file);
            File.Move(temp, _file);
        }

        public void Dispose()
        {
        }
    }
}
