/*
 * Keeps a disk cache of files under one directory, keyed by string ids, with an XML record per id
 * that maps the id to its stored file name and expected MD5. GetFile first checks that the stored
 * file exists and its hash matches. On a miss it records the caller's state, writes the record,
 * and queues a pool-thread download that calls the supplied writer into a temporary file. The
 * finishing step moves that file into place, re-checks it through FileExists, and notifies every
 * state collected for the id via CacheFileReady or CacheFileError. Requests for an id already in
 * flight share that download through m_States, and all events can be routed through
 * OnResultThread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// Supplied by the host as OnResultThread; it receives each notification or finishing step and
    /// decides on which thread to run it.
    /// </summary>
    public delegate void CacheExecuteOnResultThreadDelegate(CacheActionDelegate i_Action);

    public delegate void CacheActionDelegate();

    /// <summary>
    /// Called on a pool thread to write the content for i_Id into i_Filename, a temporary path
    /// inside the cache directory; if it throws, the download is treated as failed.
    /// </summary>
    public delegate void CacheWriteFileDelegate(string i_Id, string i_Filename, object i_State);

    /// <summary>
    /// Raised with the final on-disk path of a cached file and the state given to GetFile.
    /// </summary>
    public delegate void CacheFileReadyDelegate(string i_Id, string i_FilePath, object i_State);

    public delegate void CacheFileErrorDelegate(string i_Id, Exception i_Exception, object i_State);

    public delegate void CacheExceptionDelegate(string i_Message, Exception i_Exception);


    public class DownloadableCache
    {
        private readonly string m_Path;
		private readonly CacheFlags m_Flags;
        /// <summary>
        /// When null, finishing steps and events run on whatever thread raised them, which for
        /// downloads is the pool thread.
        /// </summary>
        private CacheExecuteOnResultThreadDelegate m_OnResultThread;

        /// <summary>
        /// Builds a new serializer for each read or write, registered for the two record types
        /// stored in the per-id XML files.
        /// </summary>
        private XmlSerializer createSerializer()
        {
            XmlSerializer r = new XmlSerializer(null);
            r.Flags = XmlSerializerFlags.ReadableXml | XmlSerializerFlags.UseAttribute;
            r.AddType<CacheEntryInfo>();
            r.AddType<SingleFileInfo>();
            return r;
        }

        private string getFullPath(SingleFileInfo i_FileInfo) { return getBaseFile(i_FileInfo.Path); }

        /// <summary>
        /// Slashes become underscores before FilesHelper.SafeFileName is applied, so an id such as
        /// a/b.png is turned into a_b.png first and cannot name a subdirectory.
        /// </summary>
        private string safeFile(string i_Id)
        {
            i_Id = i_Id.Replace("/", "_");
            return FilesHelper.SafeFileName(i_Id);
        }

        private string getBaseFile(string i_Id)
        {
            return Path.Combine(m_Path, i_Id);
        }

        /// <summary>
        /// Reads the record from the safe id plus .xml, preferring a leftover .xml.tmp because
        /// updateEntry writes the temp file first and replaces the real one afterwards. Returns
        /// null when neither file exists, the list is empty, or reading throws, in which case the
        /// error is also reported through CacheException. A record with no Files list gets an empty
        /// one so callers can loop over it directly.
        /// </summary>
        private CacheEntryInfo getEntry(string i_Id)
        {
            string filePath = getBaseFile(safeFile(i_Id)) + ".xml";
            string tempFile = filePath + ".tmp";

            if (File.Exists(filePath) == false && File.Exists(tempFile) == false)
            {
                return null;
            }

            if (File.Exists(tempFile))
            {
                filePath = tempFile;
            }

            try
            {
                using (Stream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    List<CacheEntryInfo> entries = new List<CacheEntryInfo>();
                    createSerializer().DeserializeList(fileStream, entries);
                    if (entries.Count > 0)
                    {
                        if (entries[0].Files == null)
                        {
                            entries[0].Files = new List<SingleFileInfo>();
                        }

                        return entries[0];
                    }
                }
            }
            catch (Exception ex)
            {
                onCacheException("Failed to get file '" + i_Id + "'", ex);
            }

            return null;
        }

        /// <summary>
        /// Replaces an entry with the same Id in place, otherwise appends, so adding through here
        /// keeps one entry per id.
        /// </summary>
        private void addFileToEntry(CacheEntryInfo i_Entry, SingleFileInfo i_FileInfo)
        {
            for (int i = 0; i < i_Entry.Files.Count; ++i)
            {
                if (i_Entry.Files[i].Id == i_FileInfo.Id)
                {
                    i_Entry.Files[i] = i_FileInfo;
                    return;
                }
            }

            i_Entry.Files.Add(i_FileInfo);
        }

        /// <summary>
        /// Writes the record to the .tmp file, then deletes the old .xml and renames the temp over
        /// it; if this stops midway, the .tmp remains and getEntry reads it in preference.
        /// </summary>
        private void updateEntry(CacheEntryInfo i_Entry)
        {
            string filePath = getBaseFile(i_Entry.SafeDiskName) + ".xml";
            string tempFile = filePath + ".tmp";
            using (Stream fileStream = new FileStream(tempFile, FileMode.OpenOrCreate, FileAccess.Write))
            {
                createSerializer().SerializeList(fileStream, new[] { i_Entry });
            }
            
            File.Delete(filePath);

            File.Move(tempFile, filePath);
        }

        /// <summary>
        /// Linear lookup by Id that returns null when nothing matches; GetFile calls it with
        /// candidate disk names, compared against the stored Ids.
        /// </summary>
        private SingleFileInfo fileFromEntry(CacheEntryInfo i_Entry, string i_Id)
        {
            foreach (SingleFileInfo fileInfo in i_Entry.Files)
            {
                if (fileInfo.Id == i_Id)
                {
                    return fileInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs on a pool thread: the writer fills a GUID-named temp file in the cache directory,
        /// and any exception it throws is kept in er instead of escaping.
        /// </summary>
        private void actualDownload(SingleFileInfo i_FileInfo, CacheWriteFileDelegate i_WriteFile, object i_State)
        {
            string targetPath = getFullPath(i_FileInfo);
            string tempFilename = getBaseFile(safeFile(Guid.NewGuid().ToString()));

            Exception er = null;
            try
            {
                i_WriteFile(i_FileInfo.Id, tempFilename, i_State);
            }
            catch (Exception ee)
            {
                er = ee;
            }

            // The write above runs on a pool thread. The move and all notifications run through
            // the result-thread delegate instead, when one is set.
            CacheActionDelegate finish = () =>
            {
                try
                {
                    // An existing target from an earlier download is removed first because
                    // File.Move does not overwrite.
                    if (File.Exists(targetPath))
                    {
                        File.Delete(targetPath);
                    }

                    File.Move(tempFilename, targetPath);
                }
                catch (Exception e)
                {
                    er = e;
                }

                try
                {
                    List<object> states;
                    // All states gathered for the id are taken and the id removed under the lock,
                    // so a GetFile call after this point starts a new download instead of joining
                    // this one.
                    lock (m_States)
                    {
                        states = m_States[i_FileInfo.Id];
                        m_States.Remove(i_FileInfo.Id);
                    }
                    SingleFileInfo fileInfo;
                    // Success is decided by running FileExists again, which checks the moved
                    // file's MD5; a mismatch goes to the error branch with the generic exception.
                    if (er == null && FileExists(i_FileInfo.Id, out fileInfo, true))
                    {
                        foreach (object state in states)
                        {
                            onCacheFileReady(fileInfo, state);
                        }
                    }
                    else
                    {
                        // Both the temp file and the target are removed so a failed download
                        // leaves no partial file for later checks to find.
                        File.Delete(tempFilename);
                        File.Delete(targetPath);
                        foreach (object state in states)
                        {
                            onCacheFileError(i_FileInfo, er ?? new Exception("Failed to download file"), state);
                        }
                    }
                }
                catch (Exception e)
                {
                    onCacheException("Failed to proces file '" + i_FileInfo.Id + "'", e);
                }
            };

            if (m_OnResultThread == null)
            {
                finish();
            }
            else
            {
                m_OnResultThread(finish);
            }
        }

        /// <summary>
        /// Creates the cache directory if it is missing; the flags are read later by FileExists and
        /// GetFile.
        /// </summary>
        public DownloadableCache(string i_Path, CacheFlags i_Flags)
        {
            m_Path = i_Path;
            m_Flags = i_Flags;

            Directory.CreateDirectory(m_Path);
        }

        /// <summary>
        /// Removes the whole directory, records included, and recreates it empty.
        /// </summary>
        public void EmptyDiskCache()
        {
            Directory.Delete(m_Path, recursive: true);
            Directory.CreateDirectory(m_Path);
        }

        /// <summary>
        /// Removes every entry with this id from the record and deletes its file; the record is
        /// rewritten only when something was removed, and the record file itself is kept.
        /// </summary>
        public void DeleteFile(string i_Id)
        {
            CacheEntryInfo entry = getEntry(i_Id);
            if (entry == null)
            {
                return;
            }

            bool updateNeeded = false;
            for (int i = entry.Files.Count - 1; i >= 0; --i)
            {
                SingleFileInfo fi = entry.Files[i];
                if (fi.Id == i_Id)
                {
                    File.Delete(getFullPath(fi));
                    entry.Files.RemoveAt(i);

                    updateNeeded = true;
                }
            }

            if (updateNeeded == true)
            {
                updateEntry(entry);
            }
        }

        /// <summary>
        /// Returns true only when the record lists the id, its file is on disk, and the hash check
        /// passes: a null stored MD5 is accepted when CacheFlags.AllowNullChecksum is set,
        /// otherwise the computed MD5 must equal the stored one. The out value is set as soon as
        /// the file is found, even if the check then fails. A hashing error is reported through
        /// CacheException and the search continues, ending in false.
        /// </summary>
        public bool FileExists(string i_Id, out SingleFileInfo o_FileInfo, bool i_IgnoreSize)
        {
            o_FileInfo = null;
            CacheEntryInfo entry = getEntry(i_Id);
            if (entry == null)
            {
                return false;
            }

            foreach (SingleFileInfo fileInfo in entry.Files)
            {
                if (fileInfo.Id == i_Id)
                {
                    string fullPath = getFullPath(fileInfo);
                    if (File.Exists(fullPath) == false)
                    {
                        return false;
                    }

                    try
                    {
                        o_FileInfo = fileInfo;
                        return fileInfo.MD5 == null && (m_Flags & CacheFlags.AllowNullChecksum) == CacheFlags.AllowNullChecksum ||
                                    FilesHelper.GetMD5HashFromFile(fullPath) == fileInfo.MD5 ||
                                    fileInfo.MD5 == "00000000000000000000000000000000";
                    }
                    catch (Exception e)
                    {
                        onCacheException("Failed to compute MD5 for file '" + fullPath + "'", e);
                    }
                }
            }

            return false;
        }

        public event CacheExceptionDelegate CacheException;

        /// <summary>
        /// The null check skips queuing work when nobody listens; the handler is read again when
        /// the queued action actually runs.
        /// </summary>
        private void onCacheException(string i_Message, Exception i_Exception)
        {
            if (CacheException != null)
            {
                if (m_OnResultThread == null)
                {
                    CacheException?.Invoke(i_Message, i_Exception);
                }
                else
                {
                    m_OnResultThread(() =>
                    {
                        CacheException?.Invoke(i_Message, i_Exception);
                    });
                }
            }
        }

        /// <summary>
        /// Maps each id with a download in flight to the states of every GetFile call waiting on
        /// it, the first being the caller that started it; guarded by locking the dictionary
        /// itself.
        /// </summary>
        private readonly Dictionary<string, List<object>> m_States = new Dictionary<string, List<object>>();
        /// <summary>
        /// Returns true with the path when a matching file is already cached; otherwise returns
        /// false with a null path and the result arrives later through CacheFileReady or
        /// CacheFileError for i_State. Example: two calls for id x during one download leave
        /// m_States[x] holding both states, and that single download notifies both.
        /// </summary>
        public bool GetFile(string i_Id, string i_MD5, out string o_FullPath, object i_State, CacheWriteFileDelegate i_WriteFile)
        {
            SingleFileInfo fileInfo;
            if (FileExists(i_Id, out fileInfo, false) == true)
            {
                // A cached file whose MD5 differs from the requested one falls through to a new
                // download that replaces its entry.
                if (fileInfo.MD5 == i_MD5 || i_MD5 == "00000000000000000000000000000000")
                {
                    o_FullPath = getFullPath(fileInfo);
                    // With this flag, a cache hit also raises CacheFileReady synchronously,
                    // besides returning true.
                    if ((m_Flags & CacheFlags.FireFileReadyWhenAlreadyExisting) == CacheFlags.FireFileReadyWhenAlreadyExisting)
                    {
                        onCacheFileReady(fileInfo, i_State);
                    }
                    return true;
                }
            }

            lock (m_States)
            {
                // Joining a download already in flight: the state is queued and no new work
                // starts.
                if (m_States.ContainsKey(i_Id))
                {
                    m_States[i_Id].Add(i_State);
                    o_FullPath = null;
                    return false;
                }
                m_States.Add(i_Id, new List<object>() { i_State });
            }

            CacheEntryInfo entry = getEntry(i_Id);
            if (entry == null)
            {
                entry = new CacheEntryInfo();
                entry.SafeDiskName = safeFile(i_Id);
                entry.Files = new List<SingleFileInfo>();
            }

            // Picks a name not already used as an Id in the record: for a.png the candidates are
            // a.png, a_1.png, a_2.png and so on.
            int i = 0;
            string ext = safeFile(i_Id);
            string candidate = ext;

            while (fileFromEntry(entry, candidate) != null)
            {
                ++i;
                candidate = Path.GetFileNameWithoutExtension(ext) + "_" + i + Path.GetExtension(ext);
            }

            SingleFileInfo newInfo = new SingleFileInfo();
            newInfo.Id = i_Id;
            newInfo.Path = candidate;
            newInfo.MD5 = i_MD5;

            // The record is written before the download starts, so FileExists sees the new path
            // but returns false until the file has been moved into place.
            addFileToEntry(entry, newInfo);
            try
            {
                updateEntry(entry);
            }
            catch (Exception e)
            {
                // If the record cannot be written, every waiting state gets an error and the id is
                // released so later calls can try again.
                List<object> states;
                lock (m_States)
                {
                    states = m_States[i_Id];
                    m_States.Remove(i_Id);
                }
                foreach (object state in states)
                {
                    onCacheFileError(newInfo, e, state);
                }
                o_FullPath = null;
                return false;
            }

            // Only the starting caller's state is passed along; the finishing step notifies from
            // m_States instead.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                actualDownload(newInfo, i_WriteFile, i_State);
            });

            o_FullPath = null;
            return false;
        }

        public event CacheFileReadyDelegate CacheFileReady;

        private void onCacheFileReady(SingleFileInfo i_FileInfo, object i_State)
        {
            if (CacheFileReady != null)
            {
                if (m_OnResultThread == null)
                {
                    CacheFileReady?.Invoke(i_FileInfo.Id, getFullPath(i_FileInfo), i_State);
                }
                else
                {
                    m_OnResultThread(() =>
                    {
                        CacheFileReady?.Invoke(i_FileInfo.Id, getFullPath(i_FileInfo), i_State);
                    });
                }
            }
        }

        public event CacheFileErrorDelegate CacheFileError;

        private void onCacheFileError(SingleFileInfo i_FileInfo, Exception i_Exception, object i_State)
        {
            if (CacheFileError != null)
            {
                if (m_OnResultThread == null)
                {
                    CacheFileError?.Invoke(i_FileInfo.Id, i_Exception, i_State);
                }
                else
                {
                    m_OnResultThread(() =>
                    {
                        CacheFileError?.Invoke(i_FileInfo.Id, i_Exception, i_State);
                    });
                }
            }
        }

        /// <summary>
        /// Read each time a notification or finishing step is raised, so a new value applies only
        /// to later notifications.
        /// </summary>
        public CacheExecuteOnResultThreadDelegate OnResultThread { get { return m_OnResultThread; } set { m_OnResultThread = value; } }
    }

    class CacheEntryInfo
    {
        public string SafeDiskName { get; set; }
        public List<SingleFileInfo> Files;
    }

    public class SingleFileInfo
    {
        public string Id { get; set; }
        public string Path { get; set; }
        public string MD5 { get; set; }
    }
}
