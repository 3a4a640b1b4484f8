using System;
using System.Collections.Generic;
using System.IO;

namespace IxneVia.Client.BL.Framework.Leveldb
{
	/// <summary>
	/// One LevelDB database in a folder: opened on the first InitializationCheck, string keys and
	/// values. A database written under another schema version is dropped and started afresh.
	/// </summary>
	public class LevelDBStorage : IEnumerable<KeyValuePair<string, string>>
	{
		public class Options
		{
			public string databaseName;
			public string folder;
			public int schemaVersion;
		}

		private const string kSchemaKey = "__schema_version";
		private readonly Options _options;
		private readonly object _lock = new object();
		private global::LevelDB.DB _db;
		private bool _initFailed;

		public LevelDBStorage(Options options)
		{
			_options = options;
		}

		private string Path
		{
			get { return System.IO.Path.Combine(_options.folder ?? string.Empty, _options.databaseName); }
		}

		public bool Exists()
		{
			return global::LevelDB.DB.Exists(Path);
		}

		public bool InitializationCheck()
		{
			lock (_lock)
			{
				if (_db != null)
					return true;
				if (_initFailed)
					return false;
				try
				{
					_db = global::LevelDB.DB.Open(Path, true);
					string schema = _options.schemaVersion.ToString();
					if (_db.Get(kSchemaKey) != schema)
					{
						var batch = new global::LevelDB.WriteBatch();
						foreach (string key in _db.Keys())
							batch.Delete(key);
						batch.Put(kSchemaKey, schema);
						_db.Write(batch);
					}
				}
				catch (Exception)
				{
					_db = null;
					_initFailed = true;
				}
				return _db != null;
			}
		}

		public string Get(string key)
		{
			return _db?.Get(key);
		}

		public bool Put(string key, string data)
		{
			try
			{
				_db.Put(key, data);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool Delete(string key)
		{
			try
			{
				_db.Delete(key);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void Write(LevelDBBatchWriter batchWriter)
		{
			_db.Write(batchWriter.Native);
		}

		public IEnumerable<string> GetKeysEnumerator()
		{
			foreach (string key in _db.Keys())
			{
				if (key != kSchemaKey)
					yield return key;
			}
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			foreach (string key in GetKeysEnumerator())
				yield return new KeyValuePair<string, string>(key, _db.Get(key));
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>With writeOnDispose the batch is written to this storage when it is disposed.</summary>
		public LevelDBBatchWriter CreateBatchWriter(bool writeOnDispose)
		{
			return writeOnDispose ? new LevelDBBatchWriter(this) : new LevelDBBatchWriter();
		}
	}
}
