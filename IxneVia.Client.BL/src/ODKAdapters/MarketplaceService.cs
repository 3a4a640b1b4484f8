/*
 * Connects the client to the app store: it looks up packages and categories, caches their images,
 * smooths the download progress shown for a package, and records install and uninstall analytics.
 * Work runs in two places through one ActionQueue: the network and disk work is queued as async
 * actions, and any change to a result, package or cache field is queued back as a sync action on
 * the ISynchronizationContext the service was built with. A query returns its result object at
 * once in the Working state. The caller then watches that object until its State becomes Done,
 * Error or NetworkError.
 */
using DataManager = IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.BL.Interfaces.Synchronization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.API;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKv2;
using IxneVia.Client.BL.ODKv2.Managers;
using IxneVia.Client.BL.Utils;
using IxneVia.BL.Interfaces.Enums.Converters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Analytics;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.GAuditing;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using IxneVia.BL.Interfaces;
using Ixnevia.Extensions;
using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class MarketplaceService
    {
        /// <summary>
        /// Subfolder of the app data folder where the DownloadableCache keeps downloaded images.
        /// </summary>
        private const string k_FilesCacheDir = "MarketplaceCache";
        private const string k_CategoriesPath = "/store/categories";
        private const string k_GameCategoriesPath = "/store/gamecategories";
        /// <summary>
        /// Maps each PackageId to the single MarketplacePackage built for it, so later queries hand
        /// back the same object. Entries are never removed.
        /// </summary>
        private Dictionary<string, MarketplacePackage> m_PackagesCaching = new Dictionary<string, MarketplacePackage>();
        /// <summary>
        /// Carries every hop between the sync side and the async side; its CheckSync and CheckAsync
        /// calls guard the methods that must run on one side only.
        /// </summary>
        private readonly ActionQueue m_Actions;
        private DownloadableCache m_Cache;
        /// <summary>
        /// Stays null until the first category query succeeds. Until then getCategoryName returns
        /// ids unchanged.
        /// </summary>
        private Dictionary<string, MarketplaceCategoryData> m_CategoriesCache;
        /// <summary>
        /// Packages whose shown DownloadPercentage is still moving toward its target; the smoothing
        /// timer walks this list.
        /// </summary>
        private List<MarketplacePackage> m_ToSmooth = new List<MarketplacePackage>();
        /// <summary>
        /// Created when the first package is queued for smoothing and set back to null once the
        /// list empties.
        /// </summary>
        private ExtendedTimer m_SmoothingTimer;
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public static void LogInfo(string i_Message, params object[] i_Args)
        {
            s_Logger.LogInfo(i_Message, i_Args);
        }

        public static void LogVerbose(string i_Message, params object[] i_Args)
        {
            s_Logger.LogVerbose(i_Message, i_Args);
        }

        /// <summary>Throws unless called on the service's sync context.</summary>
        public void CheckSync()
        {
            m_Actions.CheckSync();
        }

        public MarketplaceService(ISynchronizationContext i_SyncContext)
        {
            m_Actions = new ActionQueue(i_SyncContext, typeof(MarketplaceService).Name);
            // An exception that escapes a queued action is only logged; the result it belonged to
            // keeps whatever State it last had.
            m_Actions.ThreadDispatcherUnhandledException += delegate (object sender, ActionQueueUnhandledExceptionEventArgs args)
            {
                errorOccurred(args.Exception);
            };

            initializeCache(i_SyncContext);
        }

        private void errorOccurred(Exception e)
        {
            LogInfo("Error occured: " + e.ToLongString());
        }

        /// <summary>
        /// The same PackageId always yields the same instance. Its ExtraPackageInfo is worked out
        /// only on the first call, so a later change to the extension's type is not seen by a
        /// package already cached.
        /// </summary>
        private MarketplacePackage toPackage(MarketplaceAddInData i_AddInData)
        {
            MarketplacePackage result;
            if (m_PackagesCaching.TryGetValue(i_AddInData.PackageId, out result))
            {
                return result;
            }

            ExtensionData extensionData = LoginSession.Instance.ExtensionDataManager.GetExtension(i_AddInData.PackageId);
            ExtraPackageInfo extraInfo = new ExtraPackageInfo()
            {
                IsBuiltIn = extensionData != null ? extensionData.Type == ExtensionType.BuiltIn : false
            };

            result = new MarketplacePackage(this, i_AddInData, extraInfo);
            m_PackagesCaching.Add(i_AddInData.PackageId, result);
            return result;
        }

        private MarketplacePackage packageById(string i_PackageId)
        {
            MarketplacePackage package;
            // Returns null for an id that no query has turned into a package yet.
            m_PackagesCaching.TryGetValue(i_PackageId, out package);

            return package;
        }

        private MarketplacePackage[] toPackages(IEnumerable<MarketplaceAddInData> i_AddInsData, bool i_RemovePackagesWithInvalidBestVersion)
        {
            // The Select is lazy: toPackage runs, and fills m_PackagesCaching, only when ToArray
            // enumerates it. Packages dropped by the filter below are still cached.
            IEnumerable<MarketplacePackage> packages = i_AddInsData.Select(source => toPackage(source));
            if (i_RemovePackagesWithInvalidBestVersion)
            {
                // Keeps a package that has no best matched version, and drops one only when its
                // best version's status is Disabled.
                packages = packages.Where(package => package.BestMatchedVersion == null || package.BestMatchedVersion.Status != eVersionStatus.Disabled);
            }

            return packages.ToArray();
        }

        /// <summary>
        /// Must be called from the async side. The data is applied later in a sync action, so the
        /// result's fields change only on the sync context. Any exception, including one from the
        /// cast when the data is not a MarketplaceAddInsResult, ends as State Error.
        /// </summary>
        private void applyResult_NOMT(MarketplaceResult i_Result, object i_Data, Func<object, object> i_PostProcessDataSync)
        {
            m_Actions.CheckAsync();

            m_Actions.RegisterSyncAction(() =>
            {
                try
                {
                    if (i_PostProcessDataSync != null)
                    {
                        i_Data = i_PostProcessDataSync(i_Data);
                    }

                    if (i_Result is MarketplacePackageQueryResult)
                    {

                        // Data that is null passes this cast, and applyResultForPackageQuery then
                        // marks the result Error.
                        MarketplaceAddInsResult addInsResult = (MarketplaceAddInsResult)i_Data;
                        applyResultForPackageQuery((MarketplacePackageQueryResult)i_Result, addInsResult);
                    }
                    else
                    {
                        throw new Exception("Unknown marketplace result type: " + (i_Result == null ? "null" : i_Result.GetType().Name));
                    }

                    // Leaves an Error set by applyResultForPackageQuery in place; every other path
                    // ends in Done.
                    if (i_Result.State != eMarketplaceResultState.Error)
                    {
                        i_Result.State = eMarketplaceResultState.Done;
                    }
                }
                catch (Exception e)
                {
                    LogInfo("Failed while handling result: {0}", e.ToLongString());
                    i_Result.State = eMarketplaceResultState.Error;
                }
            });
        }

        /// <summary>
        /// A null response or any non-Success code marks the result Error and leaves Packages as it
        /// was; otherwise Packages gets the converted packages, without the disabled ones.
        /// </summary>
        private void applyResultForPackageQuery(MarketplacePackageQueryResult i_Result, MarketplaceAddInsResult requestResult)
        {
            if (requestResult == null || requestResult.Result != eAPIResult.Success)
            {
                i_Result.State = eMarketplaceResultState.Error;
                return;
            }

            var addins = requestResult.Addins;
            i_Result.Packages = toPackages(addins, true);
        }

        /// <summary>
        /// Used when fetching the data threw; the Error state is set on the sync side like every
        /// other result change.
        /// </summary>
        private void applyError_NOMT(MarketplaceResult i_Result)
        {
            m_Actions.CheckAsync();

            m_Actions.RegisterSyncAction(() =>
            {
                i_Result.State = eMarketplaceResultState.Error;
            });
        }

        /// <summary>
        /// Sets Working before queuing, so a caller who reads State right after the query never
        /// sees the result's earlier state. i_GetDataAsync runs on the async side.
        /// </summary>
        private void performQuery_OMT(MarketplaceResult i_Result, Func<object> i_GetDataAsync)
        {
            i_Result.State = eMarketplaceResultState.Working;

            m_Actions.RegisterAsyncAction(() =>
            {
                try
                {
                    object data = i_GetDataAsync();
                    applyResult_NOMT(i_Result, data, null);
                }
                catch (Exception e)
                {
                    applyError_NOMT(i_Result);
                    LogInfo("Failed on handleResult_OMT. Exception: {0}", e.ToLongString());
                }
            });
        }

        /// <summary>
        /// Falls back to the id when no categories are loaded or the id is unknown. With a category
        /// "7" titled "Strategy" cached, "7" gives "Strategy" and "9" gives "9".
        /// </summary>
        internal string getCategoryName(string i_Id)
        {
            if (m_CategoriesCache == null)
            {
                return i_Id;
            }

            MarketplaceCategoryData cat;
            if (m_CategoriesCache.TryGetValue(i_Id, out cat))
            {
                return cat.Title;
            }

            return i_Id;
        }

        private void initializeCache(ISynchronizationContext i_SyncContext)
        {
            // With KeepContentInMemoryAfterWriting passed, the cache is asked to keep a file's
            // content in memory after it is written.
            m_Cache = new DownloadableCache(Path.Combine(SettingsManager.IxneviaAppDataFolder, k_FilesCacheDir), CacheFlags.KeepContentInMemoryAfterWriting);

            // Every cache callback, including the three events below, is posted to the sync
            // context rather than run on the cache's own thread.
            m_Cache.OnResultThread = delegate (CacheActionDelegate action)
            {
                i_SyncContext.Post(state =>
                {
                    CacheActionDelegate toInvoke = (CacheActionDelegate)state;
                    toInvoke();
                }, action);
            };

            m_Cache.CacheException += m_Cache_CacheException;
            m_Cache.CacheFileError += m_Cache_CacheFileError;
            m_Cache.CacheFileReady += m_Cache_CacheFileReady;
        }

        /// <summary>
        /// Runs on the sync context. A category image only records its path. A package icon is
        /// decoded off the sync side and then assigned on it. The other image types only record the
        /// file path on the package, and file types not listed here are ignored.
        /// </summary>
        private void m_Cache_CacheFileReady(string i_Id, string i_FullPath, object i_State)
        {
            // The state is the CacheState given to GetFile; it names either a category or a
            // package.
            CacheState state = (CacheState)i_State;
            ePackageFileType type = state.FileData.Type;

            if (state.Category != null)
            {
                state.Category.ImageFilename = i_FullPath;
            }
            else if (type == ePackageFileType.RegularIcon || type == ePackageFileType.MouseOverIcon)
            {
                m_Actions.RegisterAsyncAction(() =>
                {
                    // Bitmap loading and conversion happen in an async action so decoding the file
                    // does not hold up the sync context.
                    var mainThreadImage = new Bitmap(i_FullPath);
                    var threadImage = GeneralUtils.ConvertBitmapToImageSourceAndFreeze(mainThreadImage);
                    // A frozen WPF image can be read from a thread other than the one that made
                    // it, which lets the sync action below use it.
                    threadImage.Freeze();
                    m_Actions.RegisterSyncAction(() =>
                    {
                        if (type == ePackageFileType.RegularIcon)
                        {
                            state.Package.RegularIcon = threadImage;
                        }
                        else if (type == ePackageFileType.MouseOverIcon)
                        {
                            state.Package.MouseOverIcon = threadImage;
                        }
                    });
                });
            }
            else if (type == ePackageFileType.AppImage)
            {
                state.Package.AppImageFilename = i_FullPath;
            }
            else if (type == ePackageFileType.AppLargeImage)
            {
                state.Package.LargeImageFilename = i_FullPath;
            }
            else if (type == ePackageFileType.AppSmallImage)
            {
                state.Package.SmallImageFilename = i_FullPath;
            }
        }

        private void m_Cache_CacheFileError(string i_Id, Exception i_Exception, object i_State)
        {
            LogInfo("Failed file '{0}' with exception: {1}", i_Id, i_Exception.ToLongString());
        }

        private void m_Cache_CacheException(string i_Message, Exception i_Exception)
        {
            LogInfo("Cache error: '{0}', exception: {1}", i_Message, i_Exception.ToLongString());
        }

        /// <summary>
        /// Download callback handed to the cache. It must run on the async side, and it blocks
        /// while WebClient writes the file at the state's URL to the path the cache chose.
        /// </summary>
        private void downloadImageForCache(string i_Id, string i_FullPath, object i_State)
        {
            m_Actions.CheckAsync();

            CacheState state = (CacheState)i_State;
            using (WebClient webclient = new WebClient())
            {
                string url = state.FileData.URL;
                webclient.DownloadFile(url, i_FullPath);
            }
        }

        /// <summary>
        /// The cache is keyed by file id and checked against the MD5 checksum. When the file is
        /// ready, m_Cache_CacheFileReady sets the category's ImageFilename.
        /// </summary>
        internal void downloadImage_OMT(MarketplaceCategory i_Category)
        {
            MarketplaceFileData fileData = i_Category.CategoryData.File;
            string filename;
            m_Cache.GetFile(fileData.Id, fileData.MD5Checksum, out filename, new CacheState() { FileData = fileData, Category = i_Category }, downloadImageForCache);
        }

        /// <summary>
        /// Temporary path of a package's downloaded content; a package named Foo at version 1.2.0
        /// gives AddIn_Foo_1.2.0.dll in the temp folder.
        /// </summary>
        private static string getContentFilename(MarketplacePackage i_Package, Version i_Version)
        {
            return Path.Combine(SettingsManager.IxneviaTempFolder, string.Format("AddIn_{0}_{1}.dll", i_Package.Data.Name, i_Version));
        }

        /// <summary>
        /// The WebClientEx sender carries the package. The raw percentage only becomes the
        /// smoothing target; the shown value catches up through the timer.
        /// </summary>
        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            MarketplacePackage package = (sender as WebClientEx).Package;
            package.ForSmoothingDownloadPercentage = e.ProgressPercentage;
            HandleSmoothDownloadPercentage_OMT(package);
        }

        /// <summary>
        /// Unhooks both handlers and disposes the client first. The final state then goes onto the
        /// ForSmoothing field on the sync side, and the timer copies it to DownloadContentState
        /// when smoothing ends.
        /// </summary>
        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            WebClientEx webClient = sender as WebClientEx;
            MarketplacePackage package = webClient.Package;
            webClient.DownloadFileCompleted -= webClient_DownloadFileCompleted;
            webClient.DownloadProgressChanged -= webClient_DownloadProgressChanged;
            webClient.Dispose();

            // A cancelled download with no error also becomes Error, but only an actual error is
            // logged.
            if (e.Cancelled || e.Error != null)
            {
                m_Actions.RegisterSyncAction(() =>
                {
                    if (e.Error != null)
                    {
                        LogInfo("Failed download of {0} with error: {1}", package.Data.Name, e.Error.ToLongString());
                    }

                    package.ForSmoothingDownloadContentState = eDownloadContentState.Error;
                });
            }
            else
            {
                m_Actions.RegisterSyncAction(() =>
                {
                    package.ForSmoothingDownloadContentState = eDownloadContentState.Done;
                });
            }
        }

        /// <summary>
        /// A package is queued at most once. Only one timer runs at a time, ticking every 50 ms
        /// without overlap.
        /// </summary>
        public void HandleSmoothDownloadPercentage_OMT(MarketplacePackage i_Package)
        {
            if (!m_ToSmooth.Contains(i_Package))
            {
                m_ToSmooth.Add(i_Package);
            }

            if (m_SmoothingTimer == null)
            {
                m_SmoothingTimer =
                    new ExtendedTimer()
                    {
                        AllowReentrant = false,
                        IntervalMilli = 50,
                        OnTimer = m_SmoothingTimer_Tick
                    };

                m_SmoothingTimer.StartNow();
            }
        }

        /// <summary>
        /// Each tick moves the shown percentage one step toward its target and never overshoots.
        /// With shown 40 and target 43, three ticks give 41, 42, 43. A target that falls below the
        /// shown value, say to 30, is taken at once. Once the content state is Done, the target is
        /// forced to 100.
        /// </summary>
        private void m_SmoothingTimer_Tick_OMT()
        {
            // Finished packages are collected first and removed afterwards, because removing from
            // m_ToSmooth inside its own foreach would throw.
            List<MarketplacePackage> toRemove = new List<MarketplacePackage>();
            foreach (MarketplacePackage package in m_ToSmooth)
            {
                if (package.ForSmoothingDownloadContentState == eDownloadContentState.Done)
                {
                    package.ForSmoothingDownloadPercentage = 100;
                }

                if (package.DownloadPercentage > package.ForSmoothingDownloadPercentage)
                {
                    // jump back
                    package.DownloadPercentage = package.ForSmoothingDownloadPercentage;
                }
                else if (package.DownloadPercentage < package.ForSmoothingDownloadPercentage)
                {
                    package.DownloadPercentage++;
                }

                if (package.DownloadPercentage >= 100 &&
                    package.ForSmoothingDownloadContentState == eDownloadContentState.Done || package.ForSmoothingDownloadContentState == eDownloadContentState.Error)
                {
                    toRemove.Add(package);
                }
            }

            // On leaving the list, a package's shown percentage and content state are set to the
            // final values the download reported.
            foreach (MarketplacePackage package in toRemove)
            {
                m_ToSmooth.Remove(package);
                package.DownloadPercentage = package.ForSmoothingDownloadPercentage;
                package.DownloadContentState = package.ForSmoothingDownloadContentState;
            }

            // With nothing left to smooth the timer is stopped and dropped; the next progress
            // event creates a new one.
            if (m_ToSmooth.Count == 0 && m_SmoothingTimer != null)
            {
                m_SmoothingTimer.Stop();
                m_SmoothingTimer = null;
            }
        }

        /// <summary>
        /// The timer fires off the sync context, so the real tick is queued as a sync action.
        /// </summary>
        private void m_SmoothingTimer_Tick(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() => m_SmoothingTimer_Tick_OMT());
        }

        /// <summary>
        /// A built-in package is only registered as installed. Any other package must have a best
        /// matched version, and its downloaded temp file must match the MD5 of that version's
        /// IngameContent file. On a match, analytics is sent (which also registers the install) and
        /// the temp file is deleted; on a mismatch the file is left and false is returned.
        /// </summary>
        internal bool installPackage_OMT(MarketplacePackage i_Package)
        {
            if (!i_Package.ExtraInfo.IsBuiltIn)
            {
                if (i_Package.BestMatchedVersion == null)
                {
                    LogInfo("No version to install for package '{0}'", i_Package.Data.Name);
                    return false;
                }

                string validContentChecksum = null;
                // When several IngameContent files are listed, the last one's checksum is used;
                // with none, the expected checksum stays null.
                foreach (var file in i_Package.BestMatchedVersion.Files)
                {
                    if (file.Type == ePackageFileType.IngameContent)
                    {
                        validContentChecksum = file.MD5Checksum;
                    }
                }

                string content = getContentFilename(i_Package, i_Package.BestMatchedVersion.Version);
                string contentChecksum = FilesHelper.GetMD5HashFromFile(content);
                if (contentChecksum != validContentChecksum)
                {
                    LogInfo("Checksum mismatch for {0}. Existing: {1}, expecting {2}", i_Package.Data.Name, contentChecksum, validContentChecksum);
                    return false;
                }

                SendInstalledAppAnalytic(i_Package.PackageId);

                File.Delete(content);
                return true;
            }

            LoginSession.Instance.PackageManager.AddNewInstalledPackage(i_Package.Data.PackageId, eInstallPackageSource.FromWeb);
            return true;
        }

        /// <summary>
        /// Registers the package as installed and then reports the install. Everything runs inside
        /// one try, so a failure part way is only logged, and the steps already done stay done.
        /// </summary>
        public static void SendInstalledAppAnalytic(string packageId, DataManager.InstallPackageData data = null)
        {
            try
            {
                LoginSession.Instance.PackageManager.AddNewInstalledPackage(packageId, eInstallPackageSource.FromWeb);

                var eventId = eIxneviaAnalytics.C110_AppInstalled;

                // Cleared on every reported install.
                LoginSession.CommandLineArgumentLaunchedFromInstaller = false;

                var extraParams = new Dictionary<string, string>
                {
                    { AnalyticsContants.ExtraAppId, packageId },
                    { AnalyticsContants.ExtraAppChannel, LoginSession.Instance.NewSettingManager.GetExtensionChannel(packageId)},
                    { AnalyticsContants.ExtraSource, data?.Source?.ToString() ?? AppInstallationSource.OpenApp.ToString() },
                    { AnalyticsContants.ExtraParentAppId, null }
                };

                var urlParams =
                    LoginSession.Instance.SettingsManager.GenericSettings.Get<URLParams>(GenericSettingKeys.UrlParamsWithExtensionKey(packageId));

                // The UTM and referrer values are added only when URL parameters were stored for
                // this extension and are not empty.
                if (urlParams != null && !urlParams.IsEmpty())
                {
                    extraParams.Add(AnalyticsContants.ExtraAppUtmSource, urlParams.Source);
                    extraParams.Add(AnalyticsContants.ExtraAppUtmMedium, urlParams.Medium);
                    extraParams.Add(AnalyticsContants.ExtraAppUtmCampaign, urlParams.Campaign);
                    extraParams.Add(AnalyticsContants.ExtraAppUtmTerm, urlParams.Term);
                    extraParams.Add(AnalyticsContants.ExtraAppUtmContent, urlParams.Content);
                    extraParams.Add(AnalyticsContants.ExtraAppReferrer, urlParams.Referrer);
                }

                if (data?.StoreOrigin != null)
                {
                    // The store origin is sent as a JSON string.
                    extraParams.Add(AnalyticsContants.ExtraStoreOrigin, JsonUtils.Serialize(data.StoreOrigin));
                }

                var extension = LoginSession.Instance.ExtensionDataManager.GetExtension(packageId);

                if (extension != null)
                {
                    // The version is reported only when the extension data knows the package.
                    extraParams.Add(AnalyticsContants.ExtraAppVersion, extension.Metadata.Version.ToString());
                }

                LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eventId, extraParams: extraParams);
                SettingsBL.StaticStats.SaveAsync();

                GAnalyticsAuditerHelper.AuditEvent("InstallApp", packageId, eEventCategories.AppLifeCycle);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Error sending installed app analytic:" + packageId, e);
            }
        }

        /// <summary>
        /// A built-in package is removed from the package manager by its Name. For any other
        /// package only the download state and percentage are reset, to Idle and 0. i_DueToInvalid
        /// is only logged.
        /// </summary>
        internal void uninstallPackage_OMT(MarketplacePackage i_Package, bool i_DueToInvalid = false)
        {
            LogInfo("Uninstalling package {0}. Invalid: {1}", i_Package.Data.Name, i_DueToInvalid);

            if (i_Package.ExtraInfo.IsBuiltIn)
            {
                LoginSession.Instance.PackageManager.DeleteInstalledPackage(i_Package.Data.Name, eInstallPackageSource.FromWeb);
            }
            else
            {
                i_Package.DownloadContentState = eDownloadContentState.Idle;
                i_Package.DownloadPercentage = 0;
            }
        }

        /// <summary>
        /// Reports under the literal keys app_name, app_channel and, when given, app_version.
        /// Failures are logged, never thrown.
        /// </summary>
        public static void ReportAppUninstalled(string i_Id, string app_version = null)
        {
            try
            {
                GAnalyticsAuditerHelper.AuditEvent("UninstallApp", i_Id, eEventCategories.AppLifeCycle);

                Dictionary<string, string> extraParams = new Dictionary<string, string>();
                extraParams.Add("app_name", i_Id);
                extraParams.Add("app_channel", LoginSession.Instance.NewSettingManager.GetExtensionChannel(i_Id));
                if (app_version != null)
                {
                    extraParams.Add("app_version", app_version);
                }

                LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.C119_AppUninstalled, extraParams: extraParams);
                SettingsBL.StaticStats.SaveAsync();
            }
            catch (Exception e)
            {
                s_Logger.LogError("Error when reporting app uninstall for app {0}: {1}", i_Id, e);
            }
        }

        //  1 Get package update datas
        public eAPIResult GetPackageUpdateData(out PackagesInfo o_PackagesInfo)
        {
            // Uses the package data already loaded. Only when none is loaded does it run a
            // blocking UpdateSync and read it again. Both a failed update and still-missing data
            // give InternalError.
            o_PackagesInfo = LoginSession.Instance.PackageUpdateDataManager.PackagesInfo;
            if (o_PackagesInfo == null)
            {
                if (!LoginSession.Instance.PackageUpdateDataManager.UpdateSync(false, true))
                {
                    return eAPIResult.InternalError;
                }
                o_PackagesInfo = LoginSession.Instance.PackageUpdateDataManager.PackagesInfo;
                if (o_PackagesInfo == null)
                {
                    return eAPIResult.InternalError;
                }
            }
            return eAPIResult.Success;
        }

        //  2 Convert package data
        public MarketplaceAddInData ConvertPackageData(PackageInfo i_PackageInfo)
        {
            // A package without files still yields one version, with an empty file list.
            List<MarketplaceFileData> files = new List<MarketplaceFileData>();
            if (i_PackageInfo.Files != null)
            {
                foreach (var item in i_PackageInfo.Files)
                {
                    // The dictionary key becomes the file type. Each value must be a
                    // MarketplaceFileInfo, or the cast throws.
                    files.Add(new MarketplaceFileData(item.Key, ((MarketplaceFileInfo)item.Value).DownloadUrl, ((MarketplaceFileInfo)item.Value).MD5));
                }
            }

            // The add-in always gets exactly one version, marked Enabled, built from the package's
            // own version and version range.
            var versions = new MarketplaceVersionData[]
            {
                new MarketplaceVersionData(
                        i_PackageInfo.PackageVersion,
                        eVersionStatus.Enabled,
                        i_PackageInfo.MinimalIxneviaVersion,
                        i_PackageInfo.MaximumIxneviaVersion,
                        files.ToArray())
            };

            return new MarketplaceAddInData(i_PackageInfo.Name, i_PackageInfo.PackageID, i_PackageInfo.Title, i_PackageInfo.FullTitle, versions);
        }

        //  3 Converts the packages range into Marketplace add-in data
        private MarketplaceAddInData[] convertPackagesRange(IEnumerable<PackageInfo> i_FeaturedPackages)
        {
            // Keeps the input order, one add-in per package.
            List<MarketplaceAddInData> addInData = new List<MarketplaceAddInData>();
            foreach (var item in i_FeaturedPackages)
            {
                var data = ConvertPackageData(item);
                addInData.Add(data);
            }
            return addInData.ToArray();
        }

        //  4 Selects and returns only the desired packages
        private MarketplaceAddInsResult SelectSpecificPackages(string uid)
        {
            #region Extension

            #region Request 1: Get General Version Info

            //  1
            var result = new MarketplaceAddInsResult { Result = GetPackageUpdateData(out PackagesInfo packagesInfo) };
            // When the catalogue data cannot be had, the failure code is returned with no Addins.
            if (result.Result != eAPIResult.Success)
            {
                return result;
            }

            //  2
            List<PackageInfo> selectedPackages = new List<PackageInfo>();
            // Takes every catalogue extension whose UID equals the requested id.
            Array.ForEach(packagesInfo.Extensions, poop =>
            {
                if (poop.UID == uid)
                {
                    selectedPackages.Add(poop.ToPackageInfo());
                }
            });

            #endregion Request 1: Get General Version Info

            #region Request 2: Get App Info

            //  1
            var extensions = LoginSession.Instance.ExtensionDataManager.GetExtensions();

            //  2
            foreach (var extension in extensions)
            {
                // Installed built-in extensions with the same UID are added as well, so an id
                // found in both places gives two entries.
                if (extension.Type == ExtensionType.BuiltIn)
                {
                    if (extension.UID != uid)
                    {
                        continue;
                    }

                    selectedPackages.Add(new PackageInfo
                    {
                        PackageID = extension.UID,
                        Name = extension.Metadata.Name,
                        ShortTitle = extension.Metadata.DockButtonTitle,
                        Title = extension.Metadata.DockButtonTitle,
                        PackageVersion = extension.Metadata.Version,
                        MinimalIxneviaVersion = extension.Metadata.MinimumIxneviaVersion,
                        MinimalGEPVersion = extension.Metadata.MinimumGepVersion
                    });
                }
            }

            #endregion Request 2: Get App Info

            #region final

            result.Addins = convertPackagesRange(selectedPackages);

            #endregion final

            #endregion Extension

            return result;
        }

        public MarketplacePackageQueryResult QueryPackageId(string packageId, bool forDownload = false)
        {
            // A package already in the cache is returned at once as Done, with no request made.
            // Otherwise the result comes back Working and is filled in later by performQuery_OMT.
            MarketplacePackageQueryResult result = new MarketplacePackageQueryResult(this);
            result.IsDownloadResult = forDownload;

            MarketplacePackage package = packageById(packageId);
            if (package != null)
            {
                result.Packages = new MarketplacePackage[] { package };
                result.State = eMarketplaceResultState.Done;
            }
            else
            {
                s_Logger.LogInfo("Query package id: " + packageId);
                performQuery_OMT(result, () => SelectSpecificPackages(packageId));
            }

            return result;
        }

        /// <summary>
        /// Searches the catalogue (and the built-in apps) for packages whose title holds the text,
        /// in any case; the caller watches the returned result's State and Packages.
        /// </summary>
        public MarketplacePackageQueryResult QuerySearch(string i_SearchText)
        {
            // Every call makes a new request; earlier search results are not reused.
            MarketplacePackageQueryResult result = new MarketplacePackageQueryResult(this);
            s_Logger.LogInfo("Query search: " + i_SearchText);
            performQuery_OMT(result, () => SelectSearchedPackages(i_SearchText));
            return result;
        }

        private MarketplaceAddInsResult SelectSearchedPackages(string i_SearchText)
        {
            var result = new MarketplaceAddInsResult { Result = GetPackageUpdateData(out PackagesInfo packagesInfo) };
            if (result.Result != eAPIResult.Success)
            {
                return result;
            }

            // Case-insensitive substring test: searching "chat" matches the title "Team Chat", and
            // a null title never matches. An empty search text matches every non-null title, since
            // IndexOf of an empty string returns 0.
            Func<string, bool> matches = title => title != null && title.IndexOf(i_SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
            // Catalogue matches come first, with any that ToPackageInfo turns into null dropped,
            // followed by matching built-in extensions.
            IEnumerable<PackageInfo> found = packagesInfo.Extensions.Where(extension => matches(extension.DockButtonTitle)).Select(extension => extension.ToPackageInfo()).Where(info => info != null)
                .Concat(LoginSession.Instance.ExtensionDataManager.GetExtensions()
                    .Where(extension => extension.Type == ExtensionType.BuiltIn && matches(extension.Metadata.DockButtonTitle))
                    .Select(extension => new PackageInfo
                    {
                        PackageID = extension.UID,
                        Name = extension.Metadata.Name,
                        ShortTitle = extension.Metadata.DockButtonTitle,
                        Title = extension.Metadata.DockButtonTitle,
                        PackageVersion = extension.Metadata.Version,
                        MinimalIxneviaVersion = extension.Metadata.MinimumIxneviaVersion,
                        MinimalGEPVersion = extension.Metadata.MinimumGepVersion
                    }));
            result.Addins = convertPackagesRange(found);
            return result;
        }

        /// <summary>The store's app categories, as the service lists them.</summary>
        public MarketplaceCategoriesQueryResult QueryCategories()
        {
            // The result is returned in the Working state; the callback fills it on the sync side
            // before State becomes Done.
            MarketplaceCategoriesQueryResult result = new MarketplaceCategoriesQueryResult(this);
            queryCategories_OMT(result, k_CategoriesPath, categories =>
            {
                result.Categories = categories;
                result.QueryDataState = eCategoriesQueryDataState.CategoriesDataQueried;
                result.QueryDataState = eCategoriesQueryDataState.Done;
            });
            return result;
        }

        /// <summary>The store's game categories, as the service lists them.</summary>
        public MarketplaceGameCategoriesQueryResult QueryGameCategories()
        {
            // Same flow as QueryCategories, reading the game categories path instead.
            MarketplaceGameCategoriesQueryResult result = new MarketplaceGameCategoriesQueryResult(this);
            queryCategories_OMT(result, k_GameCategoriesPath, categories =>
            {
                result.Categories = categories;
                result.QueryDataState = eCategoriesQueryDataState.CategoriesDataQueried;
                result.QueryDataState = eCategoriesQueryDataState.Done;
            });
            return result;
        }

        /// <summary>
        /// Fetches the categories on the async side; on the sync side they are kept for
        /// getCategoryName and handed to i_ApplySync. A request that fails (no answer, or an HTTP
        /// error) leaves the result in NetworkError; an answer that is no success, in Error.
        /// </summary>
        private void queryCategories_OMT(MarketplaceResult i_Result, string i_Path, Action<MarketplaceCategory[]> i_ApplySync)
        {
            i_Result.State = eMarketplaceResultState.Working;

            m_Actions.RegisterAsyncAction(() =>
            {
                MarketplaceCategoryDataResult data;
                try
                {
                    data = getCategoriesData(i_Path);
                }
                catch (Exception e)
                {
                    LogInfo("Failed querying {0}. Exception: {1}", i_Path, e.ToLongString());
                    // Even this failure state is set through a sync action, so the result changes
                    // only on the sync context.
                    m_Actions.RegisterSyncAction(() => i_Result.State = eMarketplaceResultState.NetworkError);
                    return;
                }

                m_Actions.RegisterSyncAction(() =>
                {
                    if (data.Result != eAPIResult.Success)
                    {
                        i_Result.State = eMarketplaceResultState.Error;
                        return;
                    }

                    // App and game categories share this one cache. A later query overwrites
                    // entries with the same Id and keeps all others.
                    m_CategoriesCache = m_CategoriesCache ?? new Dictionary<string, MarketplaceCategoryData>();
                    foreach (MarketplaceCategoryData category in data.Categories)
                    {
                        m_CategoriesCache[category.Id] = category;
                    }

                    i_ApplySync(data.Categories.Select(category => new MarketplaceCategory(this, category)).ToArray());
                    i_Result.State = eMarketplaceResultState.Done;
                });
            });
        }

        /// <summary>
        /// Asks the product's service (its ServerUrl) for the categories under i_Path; throws when
        /// the request fails.
        /// </summary>
        private static MarketplaceCategoryDataResult getCategoriesData(string i_Path)
        {
            // Fails fast when no server URL is set, and queryCategories_OMT turns this into
            // NetworkError.
            var service = LoginSession.Instance.IxneviaService;
            if (string.IsNullOrEmpty(service.ServerUrl))
            {
                throw new InvalidOperationException("No server to ask for the store's categories");
            }

            // Trimming the trailing slash keeps a ServerUrl that ends in '/' from producing a
            // double slash before the path.
            JObject answer = JObject.Parse(service.ActualSend(service.ServerUrl.TrimEnd('/') + i_Path, null, APIMethod.Get));
            return new MarketplaceCategoryDataResult
            {
                Result = answer["Result"].ToObject<eAPIResult>(),
                Categories = (answer["Categories"] ?? new JArray()).Select(category => new MarketplaceCategoryData
                {
                    Id = (string)category["Id"],
                    Title = (string)category["Title"],
                    File = category["File"] == null || category["File"].Type == JTokenType.Null ? null :
                        new MarketplaceFileData(category["File"]["Type"].ToObject<ePackageFileType>(), (string)category["File"]["URL"], (string)category["File"]["MD5Checksum"])
                }).ToArray()
            };
        }
    }

    /// <summary>
    /// Lets the WebClient progress and completion handlers get the package back from the sender.
    /// </summary>
    public class WebClientEx : WebClient
    {
        public WebClientEx(MarketplacePackage i_Package)
        {
            Package = i_Package;
        }

        public MarketplacePackage Package { get; private set; }
    }

    /// <summary>
    /// Passed through the cache as its opaque state. Category is set for category images and
    /// Package for package files, and m_Cache_CacheFileReady checks Category first.
    /// </summary>
    internal class CacheState
    {
        public MarketplaceFileData FileData { get; set; }
        public MarketplacePackage Package { get; set; }
        public MarketplaceCategory Category { get; set; }
    }

    public class ODKException : Exception
    {
        public ODKException(eODKExceptionKind i_Kind) : this("", i_Kind) { }

        /// <summary>
        /// The kind is appended to the message in parentheses after the quoted text.
        /// </summary>
        public ODKException(string i_Message, eODKExceptionKind i_Kind)
            : base("ODK Error: '" + i_Message + "' (" + i_Kind + ")")
        {
            Kind = i_Kind;
        }

        public eODKExceptionKind Kind { get; private set; }
    }

    /// <summary>
    /// JSON shape of an extension's basic metadata. When a property marked Required.Always is
    /// missing, Newtonsoft throws during deserialization.
    /// </summary>
    public class ExtensionBasicMetadata : IExtensionBasicMetadata
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("author", Required = Required.Always)]
        public string Author { get; set; }

        [JsonProperty("author_display")]
        public string AuthorDisplayName { get; set; }

        /// <summary>
        /// Getter only, so it is written when the object is serialized and skipped when it is read
        /// back. It shows the display name when one is set and the author otherwise.
        /// </summary>
        [JsonProperty("author_display_name")]
        public string AuthorDisplay
        {
            get
            {
                return AuthorDisplayName ?? Author;
            }
        }

        /// <summary>
        /// Versions are read and written through MyVersionJsonConverter.
        /// </summary>
        [JsonProperty("version", Required = Required.Always)]
        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version Version { get; set; }

        [JsonProperty("minimum-ixnevia-version", Required = Required.Always)]
        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimumIxneviaVersion { get; set; }

        [JsonProperty("minimum-gep-version")]
        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimumGepVersion { get; set; }

        [JsonProperty("access-name")]
        public string AccessName { get; set; }
    }
}
