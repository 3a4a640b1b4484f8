/*
 * Gives a named LevelDB database string and JSON-typed get, put and delete. The database lives in
 * the given folder or, by default, the settings folder. Each operation first calls
 * InitializationCheck and returns null, default or false when it fails. The constructor logs a
 * failed check but does not throw. Reads enforce MaxDataSize through AssertKeySize, which reports
 * an analytics counter and throws for oversized values. Writes are not size-checked.
 */
using System;
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Utils;

namespace IxneVia.Client.BL.Framework.Leveldb
{
	public class Storage
	{
		public Storage(string name) : this(name, null, 1, 0)
		{
		}

		public Storage(string name, string folder) : this(name, folder, 1, 0)
		{
		}

		public Storage(string name, int scheme) : this(name, null, scheme, 0)
		{
		}

		public Storage(string name, string folder, int scheme = 1, int maxDataSize = 0)
		{
			this._name = name;
			this.MaxDataSize = maxDataSize;
			// A scheme of 1 or less falls back to the virtual GetDBSchemaVersion, and larger
			// values are used as given. For example, 1 gives 1 unless a subclass overrides it,
			// while 3 gives 3. The override runs before any derived constructor body, so it must
			// not depend on derived fields.
			this._schema = ((scheme <= 1) ? this.GetDBSchemaVersion : scheme);
			this.Stroage = new global::IxneVia.Client.BL.Framework.Leveldb.LevelDBStorage(new global::IxneVia.Client.BL.Framework.Leveldb.LevelDBStorage.Options
			{
				databaseName = name,
				folder = (string.IsNullOrEmpty(folder) ? IxneVia.Client.BL.Managers.SettingsManager.IxneviaSettingsFolder : folder),
				schemaVersion = this._schema
			});
			// A missing database is only logged here; nothing in this constructor acts on it.
			if (!this.Stroage.Exists())
			{
				_logger.LogInfo(string.Format("storage {0} doesn't exist - creating it now...", name), Array.Empty<object>());
			}
			if (!this.Stroage.InitializationCheck())
			{
				_logger.LogCritical(string.Format("failed to initialize {0} storage!", this._name), Array.Empty<object>());
			}
		}

		protected virtual int GetDBSchemaVersion
		{
			get
			{
				return 1;
			}
		}

		public long MaxDataSize { get; set; }

		/// <summary>
		/// Has no try block, so the size-limit exception from AssertKeySize reaches the caller. A
		/// missing key returns null.
		/// </summary>
		public string Get(string key)
		{
			string ret;
			if (!this.Stroage.InitializationCheck())
			{
				ret = null;
			}
			else
			{
				ret = this.Stroage.Get(key);
				// Passes the string length in characters as the size.
				this.AssertKeySize(key, (ret != null) ? ret.Length : 0);
			}
			return ret;
		}

		public T Get<T>(string key)
		{
			T result;
			try
			{
				if (!this.Stroage.InitializationCheck())
				{
					result = default(T);
				}
				else
				{
					string strResult = this.Stroage.Get(key);
					if (strResult == null)
					{
						result = default(T);
					}
					else
					{
						this.AssertKeySize(key, strResult.Length);
						// Reads the key again from storage rather than reusing strResult.
						result = JsonUtils.Deserialize<T>(this.Stroage.Get(key), false, false);
					}
				}
			}
			catch
			{
				// Any failure returns default(T), including an oversized value or bad JSON.
				result = default(T);
			}
			return result;
		}

		public bool Put(string key, string data)
		{
			return this.Stroage.InitializationCheck() && this.Stroage.Put(key, data);
		}

		public bool Put<T>(string key, T data)
		{
			bool result;
			try
			{
				result = (this.Stroage.InitializationCheck() && this.Stroage.Put(key, JsonUtils.Serialize(data)));
			}
			catch (Exception e)
			{
				_logger.LogErrorEx(string.Format("failed to add to storage '{0}' key {1} ", this._name, key), e);
				result = false;
			}
			return result;
		}

		public bool Delete(string key)
		{
			bool result;
			try
			{
				result = (this.Stroage.InitializationCheck() && this.Stroage.Delete(key));
			}
			catch (Exception e)
			{
				_logger.LogErrorEx(string.Format("failed to delete  to storage '{0}' key {1}", this._name, key), e);
				result = false;
			}
			return result;
		}

		public bool InitializationCheck()
		{
			return this.Stroage.InitializationCheck();
		}

		public bool Exists()
		{
			return this.Stroage.Exists();
		}

		public global::IxneVia.Client.BL.Framework.Leveldb.LevelDBStorage Stroage { get; private set; }

		/// <summary>
		/// Returns silently when there is no limit (MaxDataSize 0 or less), when the value is empty
		/// or missing, or when the size is below the limit. Otherwise it sends an analytics counter
		/// and throws. For example, with a 1048576 limit a value of 3145728 characters is reported
		/// as 3 MB and then throws.
		/// </summary>
		private void AssertKeySize(string key, int sizeBytes)
		{
			if (this.MaxDataSize <= 0L)
			{
				return;
			}
			if (sizeBytes == 0)
			{
				return;
			}
			if (sizeBytes < this.MaxDataSize)
			{
				return;
			}
			// Divides by 1024 × 1024 and rounds to two decimals for the report and the message.
			double sizeMegaBytes = sizeBytes / 1048576.0;
			sizeMegaBytes = Math.Round(sizeMegaBytes, 2);
			LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.StorageKeySizeLimitExceeded, sizeMegaBytes, new global::System.Collections.Generic.Dictionary<string, string>
			{
				{
					"key",
					key
				}
			});
			throw new Exception(string.Format("Surpasses key size limits - key: {0} size: {1}", key, sizeMegaBytes));
		}

		private static readonly ILogger _logger = LogHelper.GetLogger(false);

		protected readonly string _name;

		protected readonly int _schema;
	}
}
