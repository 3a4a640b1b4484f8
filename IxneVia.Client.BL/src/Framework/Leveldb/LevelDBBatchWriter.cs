/*
 * Wraps a LevelDB WriteBatch that gathers puts and deletes. When built with a LevelDBStorage, an
 * explicit Dispose (for example, at the end of a using block) writes the batch to that storage and
 * then frees it. Finalization only frees the batch and writes nothing.
 */
namespace IxneVia.Client.BL.Framework.Leveldb
{
	public class LevelDBBatchWriter : global::System.IDisposable
	{
		~LevelDBBatchWriter()
		{
			this.Dispose(false);
		}

		public LevelDBBatchWriter()
		{
			this._writeBatch = new global::LevelDB.WriteBatch();
		}

		public LevelDBBatchWriter(global::IxneVia.Client.BL.Framework.Leveldb.LevelDBStorage storage)
		{
			this._writeBatch = new global::LevelDB.WriteBatch();
			this._storage = storage;
		}

		public void Put(string key, string value)
		{
			this._writeBatch.Put(key, value);
		}

		public void Delete(string key)
		{
			this._writeBatch.Delete(key);
		}

		/// <summary>
		/// Stores the value as JSON from JsonUtils. Any serialization or batch error returns false
		/// instead of throwing.
		/// </summary>
		public bool Put<T>(string key, T data)
		{
			bool result;
			try
			{
				this._writeBatch.Put(key, global::IxneVia.Client.CommonUtils.Utils.JsonUtils.Serialize(data));
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public void Clear()
		{
			this._writeBatch.Clear();
		}

		/// <summary>
		/// Returns null once the writer has been disposed.
		/// </summary>
		internal global::LevelDB.WriteBatch Native
		{
			get
			{
				return this._writeBatch;
			}
		}

		/// <summary>
		/// The disposedValue guard makes repeat calls no-ops. The storage receives the writer while
		/// its batch is still alive, and only afterwards is the batch disposed and cleared.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposedValue)
			{
				if (disposing && this._storage != null)
				{
					this._storage.Write(this);
				}
				this.disposedValue = true;
				global::LevelDB.WriteBatch writeBatch = this._writeBatch;
				if (writeBatch != null)
				{
					writeBatch.Dispose();
				}
				this._writeBatch = null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			global::System.GC.SuppressFinalize(this);
		}

		private global::LevelDB.WriteBatch _writeBatch;

		private readonly global::IxneVia.Client.BL.Framework.Leveldb.LevelDBStorage _storage;

		private bool disposedValue;
	}
}
