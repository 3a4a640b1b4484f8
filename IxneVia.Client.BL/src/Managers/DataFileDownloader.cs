using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// A data file the client keeps from a server: fetched from its gzip address (or its plain
    /// address when that fails), asked for only when the server's copy is newer than the
    /// last-modified stamp the subclass keeps, saved to a local file and held in memory until
    /// ReleaseCache. When the server cannot be reached, the copy in memory or on disk is used.
    /// </summary>
    public abstract class DataFileDownloader
    {
        protected static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>The content last read and the server's last-modified stamp of it.</summary>
        protected class InMemoryFallback
        {
            public string _content;
            public string _serverLastModified = "";
        }

        private readonly object m_Lock = new object();
        protected InMemoryFallback _inMemoryFallback = new InMemoryFallback();

        public string GzipUrl { get; set; }

        public string PlainUrl { get; set; }

        /// <summary>The file's name in the logs.</summary>
        public abstract string FileDescription { get; }

        /// <summary>The server's last-modified stamp of the copy the client has, empty for none.</summary>
        protected abstract string GetCacheLastModified();

        /// <summary>Where the downloaded copy is kept; null keeps it in memory only.</summary>
        protected abstract FileInfo GetLocalCachedFile();

        /// <summary>A file the server does not have is expected: no error is logged for it.</summary>
        protected virtual bool Disable404Logs => false;

        /// <summary>Keeps the server's last-modified stamp of the copy just downloaded.</summary>
        protected virtual void SetLastModified(string date = "")
        {
        }

        /// <summary>Called once a newer copy has been downloaded and is held in memory.</summary>
        protected virtual void OnCachedInMemoryUpdated()
        {
        }

        /// <summary>True when the server holds a newer copy than the client, or the client has none.</summary>
        public bool HasUpdate()
        {
            FileInfo localFile = GetLocalCachedFile();
            if (localFile == null || !localFile.Exists)
            {
                return true;
            }

            foreach (string url in new[] { GzipUrl, PlainUrl })
            {
                if (string.IsNullOrEmpty(url))
                {
                    continue;
                }
                try
                {
                    using (HttpWebResponse response = Request(url, "HEAD"))
                    {
                        return response.StatusCode == HttpStatusCode.OK;
                    }
                }
                catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotModified)
                {
                    return false;
                }
                catch (Exception ex)
                {
                    LogFailure(url, ex);
                }
            }
            return false;
        }

        /// <summary>
        /// The newest content: downloaded when the server's copy is newer, else the copy in memory
        /// or on disk. Null when there is none.
        /// </summary>
        public string GetLatest()
        {
            lock (m_Lock)
            {
                bool isGzip = true;
                foreach (string url in new[] { GzipUrl, PlainUrl })
                {
                    bool gzip = isGzip;
                    isGzip = false;
                    if (string.IsNullOrEmpty(url))
                    {
                        continue;
                    }
                    try
                    {
                        using (HttpWebResponse response = Request(url, "GET"))
                        using (Stream body = response.GetResponseStream())
                        using (Stream content = gzip ? new GZipStream(body, CompressionMode.Decompress) : body)
                        using (var reader = new StreamReader(content, Encoding.UTF8))
                        {
                            string data = reader.ReadToEnd();
                            string lastModified = response.Headers[HttpResponseHeader.LastModified] ?? "";
                            s_Logger.LogInfo("{0} downloaded from {1} (last modified {2})", FileDescription, url, lastModified);
                            Store(data, lastModified);
                            return data;
                        }
                    }
                    catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotModified)
                    {
                        return ReadCached();
                    }
                    catch (Exception ex)
                    {
                        LogFailure(url, ex);
                    }
                }
                return ReadCached();
            }
        }

        /// <summary>Drops the copy held in memory; the next read takes the one on disk.</summary>
        public void ReleaseCache()
        {
            lock (m_Lock)
            {
                _inMemoryFallback._content = null;
            }
        }

        /// <summary>Forgets the copy the client has, so the next read downloads the whole file.</summary>
        public virtual void Invalidate()
        {
            lock (m_Lock)
            {
                _inMemoryFallback = new InMemoryFallback();
                FileInfo localFile = GetLocalCachedFile();
                try
                {
                    localFile?.Delete();
                }
                catch (Exception ex)
                {
                    s_Logger.LogWarningEx("Failed to delete the cached " + FileDescription, ex);
                }
            }
        }

        private HttpWebResponse Request(string i_Url, string i_Method)
        {
            var request = (HttpWebRequest)WebRequest.Create(i_Url);
            request.Method = i_Method;
            string lastModified = GetCacheLastModified();
            FileInfo localFile = GetLocalCachedFile();
            bool hasCopy = _inMemoryFallback._content != null || (localFile != null && localFile.Exists);
            if (hasCopy && !string.IsNullOrEmpty(lastModified) && DateTime.TryParse(lastModified, out DateTime since))
            {
                request.IfModifiedSince = since;
            }
            return (HttpWebResponse)request.GetResponse();
        }

        private void Store(string i_Data, string i_LastModified)
        {
            FileInfo localFile = GetLocalCachedFile();
            if (localFile != null)
            {
                try
                {
                    Directory.CreateDirectory(localFile.DirectoryName);
                    File.WriteAllText(localFile.FullName, i_Data, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    s_Logger.LogWarningEx("Failed to save the " + FileDescription, ex);
                }
            }

            _inMemoryFallback = new InMemoryFallback { _content = i_Data, _serverLastModified = i_LastModified };
            SetLastModified(i_LastModified);
            OnCachedInMemoryUpdated();
        }

        private string ReadCached()
        {
            if (_inMemoryFallback._content != null)
            {
                return _inMemoryFallback._content;
            }

            FileInfo localFile = GetLocalCachedFile();
            try
            {
                if (localFile != null && File.Exists(localFile.FullName))
                {
                    _inMemoryFallback._content = File.ReadAllText(localFile.FullName, Encoding.UTF8);
                    return _inMemoryFallback._content;
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("Failed to read the cached " + FileDescription, ex);
            }
            return null;
        }

        private void LogFailure(string i_Url, Exception i_Exception)
        {
            if ((i_Exception as WebException)?.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.NotFound && Disable404Logs)
            {
                return;
            }
            s_Logger.LogWarningEx($"Failed to download the {FileDescription} from {i_Url}", i_Exception);
        }
    }
}
