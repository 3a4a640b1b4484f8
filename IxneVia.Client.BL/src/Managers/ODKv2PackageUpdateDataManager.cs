/*
 * Keeps an in-memory catalog of store packages refreshed from a remote JSON index and downloads
 * the files of single packages. Run starts a one-shot timer, and each expiry calls tryUpdate.
 * Under m_DownloadLocker, tryUpdate reloads settings, then fetches and parses the index through
 * downloadUpdatedPackageData and DeserializePackages and rebuilds m_Packages. It then rearms the
 * timer for a cool-down retry, a long wait, or a wait for the running game to end. m_UpdateState
 * is shared by the timer thread, the GameTerminated handler and the synchronous and thread-pool
 * update entry points, while GetPackageInfo reads m_Packages and UpdatePackage fetches and checks
 * one package's files into a temporary directory.
 */
namespace IxneVia.Client.BL.Managers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Threading;
    using Ionic.Zip;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using IxneVia.BL.Interfaces.Games;
    using IxneVia.Client.API;
    using IxneVia.Client.BL;
    using IxneVia.Client.BL.Managers;
    using IxneVia.Client.BL.ODKAdapters;
    using IxneVia.Client.BL.ODKv2.Managers.DataManager;
    using IxneVia.Client.CommonUtils;
    using IxneVia.Client.CommonUtils.Logging;
    using IxneVia.Client.CommonUtils.IxneviaAPI;
    using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
    using IxneVia.Client.CommonUtils.SharedFramework;
    using IxneVia.Client.CommonUtils.Utils;
    using Ixnevia.Extensions;
    
    public class ODKv2PackageUpdateDataManager : IODKv2PackageUpdateDataManager
    {
        /// <summary>
        /// Defaults used until updateParameters replaces them; each is passed back as whole
        /// seconds, so any sub-second part is dropped.
        /// </summary>
        private TimeSpan m_InitialTimeout = TimeSpan.FromMinutes(1);
        private TimeSpan m_InitialSilentTimeout = TimeSpan.FromMinutes(5);
        private TimeSpan m_CoolDownDelay = TimeSpan.FromSeconds(10);
        private TimeSpan m_NextCheckDelay = TimeSpan.FromHours(2);
        /// <summary>
        /// Consecutive failed downloads allowed before tryUpdate gives up and waits
        /// m_NextCheckDelay; the count so far is kept in m_CurrentAttempt.
        /// </summary>
        private int m_NumberOfRetries = 3;
        /// <summary>
        /// Default for the gzipped index, overridden by the PackagesUpdateBaseUrlGzip system
        /// parameter; the plain index address below is fixed.
        /// </summary>
        private string m_UpdateGizzipedJsonURL = "http://apps.store.example/prod/StoreExtentions.json.gz";
        private const string m_UpdateJsonUnzippedURL = "http://apps.store.example/prod/StoreExtentions.json";
        /// <summary>
        /// One-shot timer (AutoReset false) that drives the scheduled updates; it stays null until
        /// Run, which uses that to start only once.
        /// </summary>
        private System.Timers.Timer m_Timer;
        /// <summary>
        /// Written by tryUpdate and downloadUpdatedPackageData and read without a lock by the
        /// game-terminated handler, IsDownloadingUpdateInfo and the first check in tryUpdate.
        /// </summary>
        private eUpdateState m_UpdateState;
        private int m_CurrentAttempt;
        /// <summary>
        /// Fetches the index text for each update; Invalidate is called on it when the text yields
        /// no usable packages.
        /// </summary>
        private ODKv2PackageDataFileBL _packageDataFile = new ODKv2PackageDataFileBL();
        /// <summary>
        /// Serializes whole update runs, so only one fetch-and-parse proceeds at a time.
        /// </summary>
        private object m_DownloadLocker = new object();
        /// <summary>
        /// Package lookup by PackageID, rebuilt on each successful update and guarded by locking
        /// the dictionary itself.
        /// </summary>
        private Dictionary<string, PackageInfo> m_Packages = new Dictionary<string, PackageInfo>();

        public event EventHandler PackageInfoUpdated;

        /// <summary>
        /// downloadUpdatedPackageData returns WaitForEndGame, Retrying or WaitingForNextCheck, and
        /// tryUpdate picks the next timer interval from that result.
        /// </summary>
        private enum eUpdateState
        {
            InitialTimeout,
            Downloading,
            CoolingDown,
            WaitingForNextCheck,
            Retrying,
            WaitForEndGame,
        }
        
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        public ODKv2PackageUpdateDataManager()
        {
            updateParameters();
        }

        /// <summary>
        /// Reads each timing, the retry count and the gzip index URL from LoginSession system
        /// parameters. The current value is passed as the default, so a missing parameter keeps the
        /// previous value. It runs in the constructor and again before every update, so changed
        /// parameters apply from the next run.
        /// </summary>
        private void updateParameters()
        {
            m_InitialTimeout =
                TimeSpan.FromSeconds(LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.PackagesUpdateInitialTimeoutInSeconds, (int)m_InitialTimeout.TotalSeconds));
            m_InitialSilentTimeout =
                TimeSpan.FromSeconds(LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.PackagesUpdateInitialSilentTimeoutInSeconds, (int)m_InitialSilentTimeout.TotalSeconds));
            m_CoolDownDelay =
                TimeSpan.FromSeconds(LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.PackagesUpdateCoolDownDelayInSeconds, (int)m_CoolDownDelay.TotalSeconds));
            m_NextCheckDelay =
                TimeSpan.FromSeconds(LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.PackagesUpdateNextCheckDelayInSeconds, (int)m_NextCheckDelay.TotalSeconds));
            m_NumberOfRetries =
                LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.PackagesUpdateNumberOfRetries, m_NumberOfRetries);
            m_UpdateGizzipedJsonURL =
                LoginSession.Instance.GetSystemParam(eSystemParamTypeString.PackagesUpdateBaseUrlGzip, m_UpdateGizzipedJsonURL);
        }

        /// <summary>
        /// Later calls return at once because the timer already exists. The first update fires
        /// after the silent delay (5 min by default) when the program starts silent, otherwise
        /// after 1 min. GameTerminated is hooked so that an update deferred by a running game can
        /// run as soon as the game ends.
        /// </summary>
        public void Run()
        {
            if (m_Timer != null)
                return;
            m_Timer = new System.Timers.Timer();
            if (LoginSession.CommandLineArgumentStartSilent)
                m_Timer.Interval = m_InitialSilentTimeout.TotalMilliseconds;
            else
                m_Timer.Interval = m_InitialTimeout.TotalMilliseconds;
            m_Timer.Elapsed += onTimerElapsed;
            m_Timer.AutoReset = false;
            LoginSession.Instance.GamesManager.GameTerminated += GamesManager_GameTerminated;
            m_Timer.Start();
        }

        /// <summary>
        /// Timer callback; performs a non-forced update, which defers itself while a game is being
        /// played.
        /// </summary>
        private void onTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            tryUpdate(false);
        }

        /// <summary>
        /// Acts only when the last update was deferred for a running game. It rearms the timer to
        /// fire after 10 ms, so the update runs from the timer callback rather than in the
        /// game-termination caller.
        /// </summary>
        private void GamesManager_GameTerminated(GameInfo i_GameInfo)
        {
            if (m_UpdateState == eUpdateState.WaitForEndGame)
            {
                s_Logger.LogInfo("Game terminated. Trying to update package data again.");
                m_Timer.Stop();
                m_Timer.Interval = 10;
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Runs one update and arms the timer for the next one. Returns true only when new data was
        /// parsed and registered. onlyCheck suppresses PackageInfoUpdated but not the update
        /// itself.
        /// </summary>
        private bool tryUpdate(bool i_ForceUpdate, bool onlyCheck = false)
        {
            // Stopped first so a pending expiry cannot start another run meanwhile; the interval
            // chosen below takes effect at the Start at the end.
            m_Timer.Stop();
            // Unlocked quick check, so a second caller returns false at once instead of blocking
            // until the running download finishes.
            if (m_UpdateState == eUpdateState.Downloading)
            {
                s_Logger.LogWarning("Trying to download updated packages info while the same download is in progress.");
                return false;
            }
            var shouldReport = false;
            lock (m_DownloadLocker)
            {
                // Repeated under the lock; the lock holder always replaces Downloading with the
                // result before releasing the lock, so this is normally not reached.
                if (m_UpdateState == eUpdateState.Downloading)
                {
                    // should never be here
                    s_Logger.LogError("Trying to download updated packages info while the same download is in progress.");
                    return false;
                }
                updateParameters();
                // downloadUpdatedPackageData sets Downloading first; its return value replaces it
                // here.
                m_UpdateState = downloadUpdatedPackageData(i_ForceUpdate);
                // A game is running: the attempt count resets and the timer waits
                // m_NextCheckDelay, unless GamesManager_GameTerminated shortens the wait.
                if (m_UpdateState == eUpdateState.WaitForEndGame)
                {
                    s_Logger.LogInfo("Game is currently running. Will wait for it to end or will check again in {0:00}:{1:00}:{2:00} hours",
                        m_NextCheckDelay.Hours, m_NextCheckDelay.Minutes, m_NextCheckDelay.Seconds);
                    m_CurrentAttempt = 0;
                    m_Timer.Interval = m_NextCheckDelay.TotalMilliseconds;
                }
                else if (m_UpdateState == eUpdateState.Retrying)
                {
                    // With 3 retries, failures one and two give attempts 1 and 2 and a 10 s
                    // cool-down. The third gives 3, which is not below 3, so the state becomes
                    // WaitingForNextCheck with a 2 h wait. m_CurrentAttempt resets only on success
                    // or when a game is running.
                    ++m_CurrentAttempt;
                    if (m_CurrentAttempt < m_NumberOfRetries)
                    {
                        s_Logger.LogInfo("Failed to download updated data. Trying again in {0:00}:{1:00} minutes", m_CoolDownDelay.Minutes, m_CoolDownDelay.Seconds);
                        m_Timer.Interval = m_CoolDownDelay.TotalMilliseconds;
                    }
                    else
                    {
                        s_Logger.LogInfo("Failed to download updated data {0} times. Aborting and trying again in {1:00}:{2:00}:{3:00} hours", m_NumberOfRetries,
                            m_NextCheckDelay.Hours, m_NextCheckDelay.Minutes, m_NextCheckDelay.Seconds);
                        // Only records the state; the else-if chain has already matched Retrying,
                        // so the success branch below is not entered and no event is raised.
                        m_UpdateState = eUpdateState.WaitingForNextCheck;
                        m_Timer.Interval = m_NextCheckDelay.TotalMilliseconds;
                    }
                }
                else if (m_UpdateState == eUpdateState.WaitingForNextCheck)
                {
                    s_Logger.LogInfo("Package data updated. Will check again in {0:00}:{1:00}:{2:00} hours", m_NextCheckDelay.Hours, m_NextCheckDelay.Minutes, m_NextCheckDelay.Seconds);
                    shouldReport = true;
                    m_CurrentAttempt = 0;
                    m_Timer.Interval = m_NextCheckDelay.TotalMilliseconds;
                    // Raised while m_DownloadLocker is still held, so handlers run before another
                    // update can start and must not wait on an update running on another thread.
                    if (PackageInfoUpdated != null && !onlyCheck)
                        PackageInfoUpdated.Invoke(this, EventArgs.Empty);
                }
            }
            m_Timer.Start();
            return shouldReport;
        }

        /// <summary>
        /// Fetches and parses the index and returns the next state. A non-forced call during a game
        /// gives WaitForEndGame. Empty text, a fetch error, an empty package list or a parse or
        /// registration exception give Retrying. Success gives WaitingForNextCheck once m_Packages
        /// has been rebuilt.
        /// </summary>
        private eUpdateState downloadUpdatedPackageData(bool i_ForceUpdate)
        {
            // Marks the run as active, so IsDownloadingUpdateInfo and concurrent tryUpdate calls
            // see it for the whole fetch and parse.
            m_UpdateState = eUpdateState.Downloading;
            if (!i_ForceUpdate && LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame() != null)
            {
                return eUpdateState.WaitForEndGame;
            }
            string packageData = null;
            try
            {
                // The gzip address comes from the current system parameters; the plain address is
                // the fixed constant.
                _packageDataFile.GzipUrl = m_UpdateGizzipedJsonURL;
                _packageDataFile.PlainUrl = m_UpdateJsonUnzippedURL;
                packageData = _packageDataFile.GetLatest();
                if (string.IsNullOrEmpty(packageData))
                    return eUpdateState.Retrying;
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Failed getting packages data file", e);
                return eUpdateState.Retrying;
            }
            try
            {
                List<ExtensionInfo> pkgs = DeserializePackages(packageData);
                if (pkgs != null && pkgs.Count > 0)
                {
                    PackagesInfo pkgsInfo = new PackagesInfo(pkgs.ToArray());
                    parseAndRegisterDownloadedPackageData(pkgsInfo);
                }
                else
                {
                    // Invalidate is called on the data file object both here and when registration
                    // throws, before Retrying is returned.
                    _packageDataFile.Invalidate();
                    s_Logger.LogWarning("pkgsInfo is null");
                    return eUpdateState.Retrying;
                }
                return eUpdateState.WaitingForNextCheck;
            }
            catch (Exception ex)
            {
                _packageDataFile.Invalidate();
                s_Logger.LogErrorEx("Failed updating packages data.", ex);
                return eUpdateState.Retrying;
            }
        }


        /// <summary>
        /// Parses text shaped like {"Extensions": [ {...}, ... ]} into ExtensionInfo objects one
        /// element at a time, so a malformed element is logged and skipped rather than failing the
        /// list. Unreadable input, a non-object root or a missing Extensions property give an empty
        /// list, never null. For example, [{...}, 5, {...}] under Extensions yields 2 items.
        /// </summary>
        private static List<ExtensionInfo> DeserializePackages(string packageData)
        {
            List<ExtensionInfo> extensions = new List<ExtensionInfo>();
            try
            {
                // packageData is read through ASCII bytes; null becomes an empty string, which
                // yields the empty list.
                using (var ms = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(packageData ?? "")))
                using (var sr = new StreamReader(ms))
                using (var jreader = new JsonTextReader(sr))
                {
                    try
                    {
                        // A read failure is only logged; the StartObject check below then decides
                        // whether anything is parsed.
                        jreader.Read();
                    }
                    catch (JsonReaderException jsonEx)
                    {
                        s_Logger.LogErrorEx("Cannot deserialize packages", jsonEx);
                        s_Logger.LogInfo("Trying to download unzipped packages json.");
                    }
                    catch (Exception ex)
                    {
                        s_Logger.LogCriticalEx("Failed to read StoreExtensions.json file.", ex);                        
                    }
                    if (jreader.TokenType == JsonToken.StartObject)
                    {
                        // Loads the whole root object, then walks only its Extensions value; if
                        // that property is absent the indexer yields null and the outer catch
                        // returns the empty list.
                        using (var reader = JObject.Load(jreader)["Extensions"].CreateReader())
                        {

                            reader.Read();
                            if (reader.TokenType == JsonToken.StartArray)
                            {
                                while (reader.Read())
                                {
                                    JObject jsonO = null;
                                    try
                                    {
                                        // Non-object tokens, including the closing EndArray, are
                                        // skipped. JObject.Load leaves the reader on the element's
                                        // EndObject, so the next Read moves to the following
                                        // element.
                                        if (reader.TokenType != JsonToken.StartObject)
                                            continue;
                                        jsonO = JObject.Load(reader);
                                        var item = JsonConvert.DeserializeObject<ExtensionInfo>(jsonO.ToString());
                                        extensions.Add(item);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (jsonO == null)
                                            s_Logger.LogError("Could not parse package.");
                                        else s_Logger.LogError("Could not parse package: " + jsonO.ToString());
                                        s_Logger.HandleCatch(ex);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Error while trying to deserialize packages: ", ex);
            }
            return extensions;
        }

        /// <summary>
        /// Publishes the new PackagesInfo, then rebuilds m_Packages under the dictionary lock, so
        /// GetPackageInfo waits during the rebuild. Extensions that ToPackageInfo cannot convert
        /// are skipped. A repeated PackageID makes Dictionary.Add throw, and
        /// downloadUpdatedPackageData turns that into Retrying after the map was cleared and partly
        /// refilled and PackagesInfo replaced.
        /// </summary>
        private void parseAndRegisterDownloadedPackageData(PackagesInfo pkgsInfo)
        {
            s_Logger.LogInfo("parsed update data of {0} extensions.", pkgsInfo.Extensions.Length);

            PackagesInfo = pkgsInfo;
            s_Logger.LogInfo("clearing and updating packages");
            lock (m_Packages)
            {
                m_Packages.Clear();
                foreach (var extensionInfo in pkgsInfo.Extensions)
                {
                    PackageInfo packageInfo = extensionInfo.ToPackageInfo();
                    if (packageInfo == null)
                    {
                        s_Logger.LogError("Skipping extension " + extensionInfo.UID);
                        continue;
                    }
                    m_Packages.Add(packageInfo.PackageID, packageInfo);
                }
            }
        }

        /// <summary>
        /// Time of the last sync forced by GetPackageInfo; MinValue lets the first call sync at
        /// once.
        /// </summary>
        private DateTime _lastForceSync = DateTime.MinValue;
        /// <summary>
        /// Looks up a package by ID. When onlyCheck is set or no catalog has loaded yet, it first
        /// runs a forced synchronous update, at most once per 20 seconds. An ID missing from the
        /// map is retried under its new ID from ExtensionDataManager.OldToNewPackageIdMapping.
        /// Built-in packages come back only with i_IncludeBuiltIn, and a null ID or no match gives
        /// null.
        /// </summary>
        public PackageInfo GetPackageInfo(string i_PackageID, bool onlyCheck = false, bool i_IncludeBuiltIn = false)
        {
            if(i_PackageID == null)
            {
                s_Logger.LogError("GetPackageInfo called with null package id");
                return null;
            }

            if (onlyCheck || LoginSession.Instance.PackageUpdateDataManager.PackagesInfo == null)
            {
                var timespan = DateTime.Now - _lastForceSync;
                // For calls 5 s and 25 s after a sync, the first uses the existing data and the
                // second syncs again; the timestamp is taken after UpdateSync returns.
                if (timespan.TotalSeconds > 20)
                {
                    // Blocks the caller for the whole download and parse; onlyCheck is passed
                    // through so these syncs do not raise PackageInfoUpdated.
                    LoginSession.Instance.PackageUpdateDataManager.UpdateSync(onlyCheck);
                    _lastForceSync = DateTime.Now;
                }
            }
            
            PackageInfo packageInfo;
            lock (m_Packages)
            {
                if (!m_Packages.TryGetValue(i_PackageID, out packageInfo))
                {
                    if (ExtensionDataManager.OldToNewPackageIdMapping.TryGetValue(i_PackageID, out string newID) && newID != null)
                    {
                        m_Packages.TryGetValue(newID, out packageInfo);
                    }
                }
            }

            if (packageInfo != null)
            {
                if (packageInfo.Type == ExtensionType.BuiltIn && !i_IncludeBuiltIn)
                    return null;
            }

            return packageInfo;
        }

        /// <summary>
        /// True from the start of downloadUpdatedPackageData until tryUpdate stores its result.
        /// </summary>
        public bool IsDownloadingUpdateInfo
        {
            get { return m_UpdateState == eUpdateState.Downloading; }
        }

        /// <summary>
        /// Last catalog parsed successfully; null until the first update registers data.
        /// </summary>
        public PackagesInfo PackagesInfo { get; private set; }

        public ODKv2PackageDownloadHelper PackageDownloadHelper => ODKv2PackageDownloadHelper.Instance;

        /// <summary>
        /// Runs tryUpdate on the calling thread, forced by default so a running game does not defer
        /// it; returns true only when new data was registered.
        /// </summary>
        public bool UpdateSync(bool onlyCheck = false, bool i_ForceUpdate = true)
        {
            s_Logger.LogInfo("Updating packages info synchronously.");
            return tryUpdate(i_ForceUpdate, onlyCheck);
        }

        /// <summary>
        /// Runs a forced update on a thread-pool thread and reports its result to i_Callback.
        /// </summary>
        public void UpdateAsync(Action<bool> i_Callback)
        {
            s_Logger.LogInfo("Updating packages info asynchronously on demand.");
            ThreadPool.QueueUserWorkItem(updateAsync, i_Callback);
        }

        /// <summary>
        /// The callback gets tryUpdate's result; after an exception it is called with false,
        /// provided the cast to Action&lt;bool&gt; succeeded.
        /// </summary>
        private void updateAsync(object data)
        {
            Action<bool> callback = null;
            try
            {
                callback = (Action<bool>)data;
                var result = tryUpdate(true);
                callback(result);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("updateAsync error", ex);
                if (callback != null)
                    callback(false);
            }
        }

        /// <summary>
        /// Downloads each file of the package into a new temporary directory and returns its path,
        /// which the caller then owns. Any failed download, MD5 mismatch or file name resolving
        /// outside the directory deletes the directory and returns null. MD5 is checked only when
        /// one is given, ignoring case. A package with no files returns an empty directory.
        /// </summary>
        public string UpdatePackage(PackageInfo i_PackageInfo)
        {
            string tempDirectory = HelperCommonConfiguration.GenerateTempFileName();
            Directory.CreateDirectory(tempDirectory);

            bool validated = true;

            foreach (var kvInfo in i_PackageInfo.Files)
            {
                var fileInfo = kvInfo.Value;
                string downloadedFile = downloadSpecificFileSync(fileInfo.DownloadUrl);
                if (downloadedFile != null)
                {
                    if (!String.IsNullOrEmpty(fileInfo.MD5))
                    { 
                        string calculatedMD5 = FilesHelper.GetMD5HashFromFile(downloadedFile);
                        if (!fileInfo.MD5.Equals(calculatedMD5, StringComparison.OrdinalIgnoreCase))
                        {
                            //wrong MD5
                            s_Logger.LogError("Wrong MD5 for file '{0}' of package '{1}' ({2}). Expected: {3}, was: {4}", fileInfo.FileName, i_PackageInfo.ShortTitle, i_PackageInfo.PackageID, fileInfo.MD5, calculatedMD5);
                            validated = false;
                            break;
                        }
                    }

                    // A null FileName combines to the directory itself, which isInsideDirectory
                    // rejects; a name such as ..\x resolves to the parent and is rejected too.
                    string fullManagedAppFilePath = Path.Combine(tempDirectory, fileInfo.FileName ?? string.Empty);
                    if (!isInsideDirectory(tempDirectory, fullManagedAppFilePath))
                    {
                        s_Logger.LogError("Invalid file name '{0}' of package '{1}' ({2})", fileInfo.FileName, i_PackageInfo.ShortTitle, i_PackageInfo.PackageID);
                        File.Delete(downloadedFile);
                        validated = false;
                        break;
                    }
                    // Moved, not copied, so the downloaded temp file keeps living under its final
                    // name.
                    File.Move(downloadedFile, fullManagedAppFilePath);
                }
                else
                {
                    validated = false;
                    break;
                }
            }

            if (!validated)
            {
                s_Logger.LogInfo("Deleting temporary directory {0} for package '{1}' ({2})", tempDirectory, i_PackageInfo.ShortTitle, i_PackageInfo.PackageID);
                Directory.Delete(tempDirectory, true);
                return null;
            }

            return tempDirectory;
        }

        /// <summary>
        /// Normalizes the base to exactly one trailing separator before the prefix test. So
        /// C:\tmp\abc accepts C:\tmp\abc\f but not C:\tmp\abcd\f, and the directory itself does not
        /// count as inside. Case is ignored.
        /// </summary>
        private static bool isInsideDirectory(string i_Directory, string i_Path)
        {
            string baseDirectory = Path.GetFullPath(i_Directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(i_Path).StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Downloads to a fresh temp file name and returns that path, or null on any failure; the
        /// caller must move or delete the file.
        /// </summary>
        private string downloadSpecificFileSync(string i_URL)
        {
            string tempFile = HelperCommonConfiguration.GenerateTempFileName();
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(i_URL, tempFile);
                }
                s_Logger.LogInfo("Downloaded file from {0} to {1}", i_URL, tempFile);
            }
            catch (Exception e)
            {
                s_Logger.LogError("Failed to download file from {0} : " + e, i_URL);
                return null;
            }
            return tempFile;
        }

    }
}
