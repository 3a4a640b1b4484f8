/*
 * Downloads package files into a shared on-disk cache laid out as root/PackageID/Version/FileName,
 * and runs as one lazily created instance. A request first checks the cache, with an MD5 check
 * when a checksum is given. On a miss it registers its callbacks under the download URL in
 * m_CurrentlyDownloadingUrls. Only the first request for a URL starts the transfer, so concurrent
 * requests share one download. A transfer tries a diff download when Diff is set and otherwise
 * fetches the full file into a temp path. On completion the file is verified and moved into the
 * cache, the URL entry is removed, and every subscriber is notified on the GUI thread.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Threading;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.Managers
{
    public class ODKv2PackageDownloadHelper
    {
        /// <summary>
        /// The private constructor runs on first access to Instance, which is when the cache folder
        /// is created.
        /// </summary>
        public static ODKv2PackageDownloadHelper Instance { get { return _instance.Value; } }

        private string m_CachePath = HelperCommonConfiguration.PackagesCacheFolder;

        private ODKv2PackageDownloadHelper()
        {
            // Failures to create the folder are ignored, so later file operations may still find
            // it missing.
            try
            {
                if (!Directory.Exists(m_CachePath))
                {
                    Directory.CreateDirectory(m_CachePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps only the highest version folder in each package folder. With 1.0, 2.0 and 1.5 in
        /// that order, 1.0 is kept first, deleted when 2.0 is seen, and 1.5 is deleted as lower,
        /// leaving 2.0. Folders with equal versions are both left alone.
        /// </summary>
        public void DeleteOldCacheVersions()
        {
            try
            {
                foreach (string packageDir in Directory.GetDirectories(m_CachePath))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(packageDir);
                    
                    Version latestVersion = null;
                    foreach (string versionDir in Directory.GetDirectories(dirInfo.FullName))
                    {
                        // A folder name that Version cannot parse throws, and the outer catch then
                        // ends the whole sweep without logging.
                        Version currentVersion = new Version(new DirectoryInfo(versionDir).Name);
                        if (latestVersion == null)
                        {
                            latestVersion = currentVersion;
                        }

                        if (currentVersion > latestVersion)
                        {
                            // Rebuilds the path of the folder kept so far from its version string,
                            // then moves on to the newer one.
                            Directory.Delete(Path.Combine(dirInfo.FullName, latestVersion.ToString()), true);
                            latestVersion = currentVersion;
                        }
                        else if (currentVersion < latestVersion)
                        {
                            Directory.Delete(versionDir, true);
                        }
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// One requester's callbacks. On success FileReady is called directly, while OnError and
        /// OnProgress are null-checked before being called.
        /// </summary>
        private struct FileDownloadEvents
        {
            public Action<PackageFileInfo, FileInfo> FileReady;
            public Action<PackageFileInfo, Exception> OnError;
            public Action<PackageFileInfo, ProgressChangedEventArgs> OnProgress;
        }

        /// <summary>
        /// A key exists while a download of that URL is in flight, and its list holds every
        /// requester waiting on it. Code touches this map inside lock on the dictionary itself.
        /// </summary>
        private Dictionary<string, List<FileDownloadEvents>> m_CurrentlyDownloadingUrls = new Dictionary<string, List<FileDownloadEvents>>();

        private static readonly Lazy<ODKv2PackageDownloadHelper> _instance = new Lazy<ODKv2PackageDownloadHelper>(() => { return new ODKv2PackageDownloadHelper();});
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Same as a plain download except isUpdate is true, which only adds a tracking event
        /// before a full-file download.
        /// </summary>
        public void UpdatePackage(PackageFileInfo info,
            Action<PackageFileInfo, FileInfo> fileReadyCallback,
            Action<PackageFileInfo, Exception> fileErrorCallback = null,
            Action<PackageFileInfo, ProgressChangedEventArgs> fileProgressCallback = null)
        {
            DownloadPackageFileAsync(info, true, fileReadyCallback, fileErrorCallback, fileProgressCallback);
        }

        public void DownloadPackageFileAsync(PackageFileInfo info,
            Action<PackageFileInfo, FileInfo> fileReadyCallback,
            Action<PackageFileInfo, Exception> fileErrorCallback = null,
            Action<PackageFileInfo, ProgressChangedEventArgs> fileProgressCallback = null)
        {
            DownloadPackageFileAsync(info, false, fileReadyCallback, fileErrorCallback, fileProgressCallback);
        }

        /// <summary>
        /// Returns at once and does the work on the thread pool. Exceptions thrown synchronously by
        /// the implementation are logged and passed to the error callback on the GUI thread.
        /// </summary>
        public void DownloadPackageFileAsync(PackageFileInfo info,
            bool isUpdate,
            Action<PackageFileInfo, FileInfo> fileReadyCallback,
            Action<PackageFileInfo, Exception> fileErrorCallback = null,
            Action<PackageFileInfo, ProgressChangedEventArgs> fileProgressCallback = null)
        {
            Task.Run(() =>
            {
                try
                {
                    DownloadPackageFileAsyncImpl(info, isUpdate, fileReadyCallback, fileErrorCallback, fileProgressCallback);
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx("Download package error: " + info.FileName, ex);
                    // If an error occurs and the requestor wants to be notified of it - call for the error callback.
                    if (fileErrorCallback != null)
                        RunOnGUI.RunGUIAsync(() => { fileErrorCallback?.Invoke(info, ex); });
                }
            });
        }

        private void DownloadPackageFileAsyncImpl(PackageFileInfo info,
            bool isUpdate,
            Action<PackageFileInfo, FileInfo> fileReadyCallback,
            Action<PackageFileInfo, Exception> fileErrorCallback = null,
            Action<PackageFileInfo, ProgressChangedEventArgs> fileProgressCallback = null)
        {
            bool shouldStartDownload = false;
            bool shouldUseCache = false;

            _logger.LogVerbose("DownloadPackageFileAsync locking m_CurrentlyDownloadingUrls");
            string cachFilePath;

            lock (m_CurrentlyDownloadingUrls)
            {
                // The cache path is set even on a miss, and it becomes the destination for the
                // download.
                if (findFileInCache(info, out cachFilePath))
                {
                    shouldUseCache = true;
                }
                else
                {
                    // For two calls A then B for the same URL, A creates the list and starts the
                    // download, B only appends its callbacks, and both are notified when it
                    // completes.
                    if (!m_CurrentlyDownloadingUrls.ContainsKey(info.DownloadUrl))
                    {
                        shouldStartDownload = true;
                        m_CurrentlyDownloadingUrls[info.DownloadUrl] = new List<FileDownloadEvents>();
                    }

                    m_CurrentlyDownloadingUrls[info.DownloadUrl].Add(new FileDownloadEvents { FileReady = fileReadyCallback, OnError = fileErrorCallback, OnProgress = fileProgressCallback});                    
                }
            }
            _logger.LogVerbose("DownloadPackageFileAsync Releasing lock on m_CurrentlyDownloadingUrls");
            if (shouldUseCache)
            {
                // On a cache hit no download entry is created. The callback gets a null FileInfo
                // if the path could not be wrapped.
                FileInfo cacheFilePath = null;
                try
                {
                    cacheFilePath = new FileInfo(cachFilePath);
                }
                catch
                {
                }
                RunOnGUI.RunGUIAsync(() => { fileReadyCallback?.Invoke(info, cacheFilePath); });
                return;
            }

            // Later requesters for an in-flight URL return here and wait for the shared
            // completion.
            if (shouldStartDownload)
            {
                StartDownladPackage(info, isUpdate, cachFilePath);
            }
        }

        private async void StartDownladPackage(PackageFileInfo info, bool isUpdate, string cacheFilePath)
        {

            // With no Diff, the full file is fetched. Otherwise a diff is tried first, and the
            // full file is fetched only when that returns false.
            if (info.Diff == null)
            {
                DownloadFullFileAsync(info, isUpdate, cacheFilePath);
            }
            else
            {
                // try to download diff packages
                bool res = await TryToDownloadDiff(info, cacheFilePath);
                if (!res)
                {
                    DownloadFullFileAsync(info, isUpdate, cacheFilePath);
                }
            }
        }

        /// <summary>
        /// Returns false both when the diff downloader reports failure and when it throws, so the
        /// caller always falls back to the full file. The downloader gets this helper's progress
        /// and completion handlers.
        /// </summary>
        private async Task<bool> TryToDownloadDiff(PackageFileInfo info, string cacheFilePath)
        {
            try
            {
                PackageDiffDownloader diffDownloader = new PackageDiffDownloader(
                    info, 
                    cacheFilePath, 
                    onDownloadProgressChanged,
                    onDownloadFileComplete);
                if (await diffDownloader.TryToDownloadDiff(m_CachePath))
                {
                    return true;
                }
                _logger.LogInfo("Cannot download and apply update from diff, download full version");
            }
            catch (Exception exception)
            {
                _logger.LogWarningEx("error while download diff version: " + info.ContainingPackage.PackageID + ". download full version", exception);
            }
            
            return false;
            
        }

        private async void DownloadFullFileAsync(PackageFileInfo info, bool isUpdate, string cacheFilePath)
        {
            string downloadurl = info.DownloadUrl;
            Uri validatedUri;
            // On an unusable URL the completion handler runs directly with an error and a null
            // temp path. Subscribers still get the error and the URL entry is cleared, and the MD5
            // and move step is skipped because Error is set.
            if (!Uri.TryCreate(downloadurl, UriKind.RelativeOrAbsolute, out validatedUri))
            {
                onDownloadFileComplete(info, cacheFilePath, downloadurl, null, new AsyncCompletedEventArgs(new UriFormatException("Invalid Url"), false, null));
                return;
            }

            if (isUpdate)
            {
                LoginSession.Instance.IxneviaTracking.TrackEvent(eIxneviaTracking.WC_DownloadID, 0, info.ContainingPackage.PackageID, null, true);
            }

            // Downloads into a fresh temp file, which is moved to the cache path only after it
            // succeeds and passes the MD5 check.
            string TempFilePath = HelperCommonConfiguration.GenerateTempFileName();
            try
            {
                string cacheFileName = string.Empty;
                // The cache file name is needed only for the log line, so failures to read it are
                // ignored.
                try
                {
                    cacheFileName = new FileInfo(cacheFilePath).Name;
                }
                catch { }
                if (info.ContainingPackage != null)
                {
                    _logger.LogInfo(string.Format("Downloading file for opk: {0} ({1})", info.ContainingPackage.PackageID, cacheFileName));
                }
                await DownloadFile(info, downloadurl, cacheFilePath, TempFilePath, onDownloadProgressChanged, onDownloadFileComplete);
            }
            catch (Exception exception)
            {
                _logger.LogErrorEx("doDownloadFileAsync error:" + downloadurl, exception);
                return;
            }
        }

        /// <summary>
        /// Bridges WebClient events to the helper's delegates. Exceptions from the transfer are
        /// logged here and not rethrown.
        /// </summary>
        private async Task DownloadFile(
            PackageFileInfo info,
            string downloadURL,
            string cacheFilePath,
            string targetPath,
            OnFileProgressDelegate progressCB,
            OnFileCompleteDelegate compelteCB)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // Attach an event handler to get informed when the file is done downloading
                    AsyncCompletedEventHandler localCompletedHandler = null;
                    DownloadProgressChangedEventHandler localProgressHandler = null;
                    // After reporting completion, the handler detaches both handlers from the
                    // client.
                    localCompletedHandler = new AsyncCompletedEventHandler((sender, e) =>
                    {
                        compelteCB(info, cacheFilePath, downloadURL, targetPath, e);
                        // Unregister to be nice
                        client.DownloadFileCompleted -= localCompletedHandler;
                        client.DownloadProgressChanged -= localProgressHandler;
                    });

                    // Attach an event handler when some progress occurs
                    localProgressHandler = new DownloadProgressChangedEventHandler((sender, e) =>
                    {
                        progressCB(info, downloadURL, e);
                    });

                    client.DownloadFileCompleted += localCompletedHandler;
                    client.DownloadProgressChanged += localProgressHandler;

                    await client.DownloadFileTaskAsync(downloadURL, targetPath);
                }
            }
            catch (Exception exception)
            {
                _logger.LogErrorEx("Download file error:" + downloadURL, exception);
            }
        }

        private bool findFileInCache(PackageFileInfo info, out string o_CacheFilePath)
        {
            // For PackageID "pkg" at version 1.2.3 and file app.opk, the path is
            // root/pkg/1.2.3/app.opk.
            string packageFolder = Path.Combine(Path.Combine(m_CachePath, info.ContainingPackage.PackageID),info.ContainingPackage.PackageVersion.ToString());

            o_CacheFilePath = Path.Combine(packageFolder, info.FileName);
            if (!File.Exists(o_CacheFilePath))
            {
                return false;
            }

            // With no checksum to compare, the file being present is enough for a cache hit.
            if (String.IsNullOrEmpty(info.MD5))
            {
                _logger.LogInfo("Found file '{0}' in cache (no MD5 checksum to match to).", info.FileName);
                return true;
            }

            string cachedFileMD5 = FilesHelper.GetMD5HashFromFile(o_CacheFilePath);
            // The comparison ignores case, so upper- and lower-case hex digests of the same bytes
            // match.
            if (info.MD5.Equals(cachedFileMD5, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogInfo("Found file '{0}' in cache.", info.FileName);
                return true;
            }

            // A mismatched file is left in place and is replaced when the new download is moved
            // in.
            return false;
        }

        /// <summary>
        /// Copies a local package file into the cache as app.opk under uid and version, in the
        /// background. It does nothing if the source is missing or the target already exists, and
        /// the file is not checked against an MD5.
        /// </summary>
        public void UpdatePackageCacheFolder(string uid, string version, string sourcefile)
        {
            Task.Run(() =>
            {
                try
                {
                    if (!File.Exists(sourcefile))
                        return;

                    string packagefolder = Path.Combine(Path.Combine(m_CachePath, uid), version);
                    Directory.CreateDirectory(packagefolder);

                    string packagefilename = Path.Combine(packagefolder, "app.opk");

                    if(File.Exists(packagefilename))
                        return;

                    File.Copy(sourcefile, packagefilename);
                }
                catch (Exception e)
                {
                    _logger.LogWarningEx($"Fail to update package cache file: {sourcefile} ", e);
                }
            });
        }


        /// <summary>
        /// Uses the given version if there is one, and otherwise the package's own version. For
        /// "pkg" with version 2.0 passed in, the result is root/pkg/2.0.
        /// </summary>
        public string GetPackageChachFolder(PackageFileInfo info, Version version = null)
        {
            string packageFolder = Path.Combine(m_CachePath, info.ContainingPackage.PackageID);
            return Path.Combine(packageFolder, version?.ToString() ?? info.ContainingPackage.PackageVersion.ToString());
        }

        internal delegate void OnFileProgressDelegate(PackageFileInfo fileInfo, string downloadurl, ProgressChangedEventArgs args);

        /// <summary>
        /// Takes the subscriber list under the lock and calls the callbacks outside it. They are
        /// not routed through RunOnGUI here.
        /// </summary>
        private void onDownloadProgressChanged(PackageFileInfo fileInfo, string downloadurl, ProgressChangedEventArgs e)
        {
            try
            {
                _logger.LogVerbose("onDownloadProgressChanged locking m_CurrentlyDownloadingUrls");
                List<FileDownloadEvents> subscribers;
                lock (m_CurrentlyDownloadingUrls)
                {
                    m_CurrentlyDownloadingUrls.TryGetValue(downloadurl, out subscribers);
                }
                _logger.LogVerbose("onDownloadProgressChanged Releasing lock on m_CurrentlyDownloadingUrls");
                if (subscribers != null)
                {
                    foreach (FileDownloadEvents subscriber in subscribers)
                    {
                        subscriber.OnProgress?.Invoke(fileInfo, e);
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogErrorEx("onDownloadProgressChanged error:" + fileInfo.DownloadUrl, exception);
            }
        }

        internal delegate void OnFileCompleteDelegate(
            PackageFileInfo i_PackageFileInfo,
            string cacheFilePath,
            string downloadurl,
            string tempPath,
            AsyncCompletedEventArgs args);

        /// <summary>
        /// Under the lock, verifies the temp file and moves it into the cache, and always removes
        /// the URL entry. The outcome is then reported on the GUI thread, checked in this order:
        /// error, then cancellation, then MD5 mismatch, then success.
        /// </summary>
        private void onDownloadFileComplete(
            PackageFileInfo i_PackageFileInfo,
            string cacheFilePath,
            string downloadurl,
            string tempPath,
            AsyncCompletedEventArgs e)
        {


            // The list is read again under the lock below, and that value is the one dispatched.
            List<FileDownloadEvents> subscribers = m_CurrentlyDownloadingUrls[downloadurl];

            bool shouldReportMD5 = false;
            string computedMD5 = null;

            _logger.LogVerbose("OnDownloadFileComplete locking m_CurrentlyDownloadingUrls");
            lock (m_CurrentlyDownloadingUrls)
            {
                try
                {
                    m_CurrentlyDownloadingUrls.TryGetValue(downloadurl, out subscribers);

                    // Only error in the AsyncCompletedEventArgs parameter tell you if the download is successfull.
                    if (e.Error == null && !e.Cancelled)
                    {
                        if (!String.IsNullOrEmpty(i_PackageFileInfo.MD5))
                        {
                            computedMD5 = FilesHelper.GetMD5HashFromFile(tempPath);
                            // True means the checksums differ. The file then stays at the temp
                            // path and the cache is not touched.
                            shouldReportMD5 = !i_PackageFileInfo.MD5.Equals(computedMD5, StringComparison.OrdinalIgnoreCase);
                        }

                        if (!shouldReportMD5)
                        {
                            string cacheDirectory = Path.GetDirectoryName(cacheFilePath);

                            if (!Directory.Exists(cacheDirectory))
                            {
                                Directory.CreateDirectory(cacheDirectory);
                            }

                            // An existing cache file, for example one that failed its MD5 check
                            // earlier, is deleted first because File.Move does not overwrite.
                            if (File.Exists(cacheFilePath))
                            {
                                File.Delete(cacheFilePath);
                            }
                            _logger.LogInfo("Successfully downloaded '{0}' to '{1}'. Moving to '{2}' and notifying {3} subscribers.", i_PackageFileInfo.DownloadUrl, tempPath, cacheFilePath, subscribers.Count);
                            File.Move(tempPath, cacheFilePath);
                        }
                    }
                }
                catch (Exception exception)
                {
                    _logger.LogErrorEx(string.Format("Error while downloaded '{0}' to '{1}'. Moving to '{2}' and notifying {3} subscribers.", i_PackageFileInfo.DownloadUrl, tempPath, cacheFilePath, subscribers.Count), exception);
                }
                finally
                {
                    // Removing the entry in finally means the next request for this URL starts a
                    // new download, whatever the outcome.
                    m_CurrentlyDownloadingUrls.Remove(downloadurl);
                }
            }

            _logger.LogVerbose("OnDownloadFileComplete Releasing lock on m_CurrentlyDownloadingUrls");
            RunOnGUI.RunGUIAsync(() => {

                FileInfo cacheFilePathInfo = null;
                try
                {
                    cacheFilePathInfo = new FileInfo(cacheFilePath);
                }
                catch
                {
                }

                if (subscribers == null)
                    return;

                if (e.Error != null)
                {
                    reportDownloadError(i_PackageFileInfo, e, subscribers);
                }
                else if (e.Cancelled)
                {
                    reportDownloadCancel(i_PackageFileInfo, subscribers);
                }
                else if (shouldReportMD5)
                {
                    reportMD5Error(i_PackageFileInfo, subscribers, computedMD5);
                }
                else
                {
                    foreach (FileDownloadEvents fileInfo in subscribers)
                    {
                        // Each subscriber gets a FileInfo for the cache path, or null if it could
                        // not be created.
                        fileInfo.FileReady(i_PackageFileInfo, cacheFilePathInfo);
                    }
                }
            });
        }

        /// <summary>
        /// Each subscriber gets its own "MD5 mismatch" exception, and the log line records the
        /// expected and computed digests.
        /// </summary>
        private static void reportMD5Error(PackageFileInfo info, List<FileDownloadEvents> subscribers, string computedMD5)
        {
            _logger.LogError("Wrong MD5 for file '{0}'. Expected: {1}, was: {2}", info.FileName, info.MD5, computedMD5);

            foreach (FileDownloadEvents subscriber in subscribers)
            {
                subscriber.OnError?.Invoke(info, new Exception("MD5 mismatch"));
            }
        }

        /// <summary>
        /// Each subscriber is reported a new "User Cancelled" exception through OnError.
        /// </summary>
        private static void reportDownloadCancel(PackageFileInfo info, List<FileDownloadEvents> subscribers)
        {
            _logger.LogWarning("User canceled download of file '{0}'.", info.DownloadUrl);

            foreach (FileDownloadEvents subscriber in subscribers)
            {
                subscriber.OnError?.Invoke(info, new Exception("User Cancelled"));
            }
        }

        /// <summary>
        /// Each subscriber receives the same exception that WebClient reported.
        /// </summary>
        private static void reportDownloadError(PackageFileInfo info, AsyncCompletedEventArgs e, List<FileDownloadEvents> subscribers)
        {
            _logger.LogError("Download error for file '{0}'.", info.DownloadUrl);

            foreach (FileDownloadEvents subscriber in subscribers)
            {
                subscriber.OnError?.Invoke(info, e.Error);
            }
        }
    }
}
