/*
 * Restores an extension's unpacked files into its PathOnDisk folder, first from the local package
 * cache and otherwise by downloading the package through the update manager. TryToRecoverAsync
 * runs the flow on a thread-pool task: it builds the cache path, tries extraction, and falls back
 * to DownloadLatestOPKAndInstall. That method checks the server version against the installed one,
 * records the attempt in a static history shared by all instances, downloads the package, and
 * extracts it through the same extraction helper. Outcomes of the download path are logged and
 * sent as an analytics counter, while cache hits are only logged.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using Ixnevia.Extensions;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.BL.Managers;
using IExtensionsUpdateManager = IxneVia.Client.BL.Managers.IODKv2PackageUpdateDataManager;


namespace IxneVia.Client.Core.ODKv2
{
    // Helper utility to recover broken OPK in case app's "PathOnDisk" doesn't exists
    internal class ExtensionRecoveryUtility
    {
        /// <summary>
        /// Outcome of the download path. The member name is sent as the analytics "error" value
        /// through ToString, so renaming a member changes the reported text.
        /// </summary>
        private enum RecoveryResult
        {
            Success = 0,
            MissingPackageInfo = 1,
            VersionMismatch = 2,
            AlreadyFailed = 3,
            ExtractError = 4,
            DownloadError = 5
        }

        /// <summary>
        /// Extension being recovered. Its UID, Version, DisplayName and PathOnDisk drive the cache
        /// path, the version check and the extraction target.
        /// </summary>
        private readonly IExtensionData            extensionData            = null;
        private readonly IExtensionsUpdateManager  packageUpdateDataManager = null;

        static protected     ILogger                             _logger           = LogHelper.GetLogger();
        /// <summary>
        /// Maps an extension UID to the package version last attempted by download. It is static,
        /// so it spans all instances. An entry is removed only on success, so a failed UID/version
        /// pair is refused with AlreadyFailed on later calls until the server version changes.
        /// </summary>
        private static       Dictionary<string, Version>         recoveryHistory   = new Dictionary<string, Version>();


        public ExtensionRecoveryUtility(IExtensionData extensionData, IExtensionsUpdateManager packageUpdateDataManager)
        {
            this.extensionData            = extensionData;
            this.packageUpdateDataManager = packageUpdateDataManager;
        }

        /// <summary>
        /// Returns a task that completes after one recovery attempt. Errors are logged inside and
        /// never surface through the task, so callers that await it learn only that the attempt
        /// finished, not whether it succeeded.
        /// </summary>
        public Task TryToRecoverAsync()
        {
            return Task.Run(async () =>
            {
                try
                {
                   
                    // Try to get OPK from cache -> avoid download from server
                    string opkCachePath = GetCacheOPKPath();
                    // An empty path means the cache path could not be built. Extraction is then
                    // skipped, and the download path is taken with that same value.
                    if (!string.IsNullOrEmpty(opkCachePath))
                    {
                        if (TryToExtractOPKFromPath(opkCachePath))
                        {
                            // Cache hit: the method finishes without touching recoveryHistory or
                            // sending analytics.
                            return;
                        }
                    }

                    var result = await DownloadLatestOPKAndInstall(opkCachePath);
                    if (result != RecoveryResult.Success)
                    {
                        _logger.LogWarning($"fail to recover opk '{extensionData.DisplayName}'");
                        ReportAnalyics(false, result.ToString());

                    }
                    else
                    {
                        _logger.LogInfo($"successfully recover opk '{extensionData.DisplayName}'");
                        // Clearing the entry lets a later breakage of the same version be
                        // recovered again.
                        recoveryHistory.Remove(extensionData.UID);
                        ReportAnalyics(success: true);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx($"recover opk '{extensionData.DisplayName}' error ", e);
                }
            });
        }

        /// <summary>
        /// Unzips the package at opkPath into the extension's PathOnDisk. It returns false when the
        /// file is missing, when UnpackZip reports failure, or when anything throws. The download
        /// path also calls this, through ValidateDownloadedAppAndExtract.
        /// </summary>
        private bool TryToExtractOPKFromPath(string opkPath)
        {
            try
            {
                if (!File.Exists(opkPath))
                {
                    return false;
                }

                if (!FilesHelper.UnpackZip(opkPath, extensionData.PathOnDisk))
                {
                    return false;
                }

                _logger.LogInfo($"successfully extract opk '{extensionData.DisplayName}' from cache '{opkPath}'");
                return true;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"opk '{opkPath}' extraction error", e);
                return false;
            }
        }

        /// <summary>
        /// Checks run in order: package info must exist, phasing is applied when the phase version
        /// matches the installed one, the server version must equal the installed version, and the
        /// UID/version pair must not be in recoveryHistory. For example, installed 3.2 with server
        /// 3.3 returns VersionMismatch and nothing is downloaded. Early exits return completed
        /// tasks; otherwise the task completes from the download callbacks.
        /// </summary>
        private Task<RecoveryResult> DownloadLatestOPKAndInstall(string opkPath)
        {
            // Try to make sure current app data folder is empty
            // So in case opk isn't extracted, we will be in the same state as we won't try to recover
            FilesHelper.SafeDeleteFile(opkPath);


            // Get info about latest OPK version
            var packageInfo = packageUpdateDataManager.GetPackageInfo(extensionData.UID, true);
            if (packageInfo == null)
            {
                _logger.LogWarning($"Missing package info for {opkPath}");
                return Task.FromResult(RecoveryResult.MissingPackageInfo);
            }

            // apply phase version if we in the middle of version downgrade
            if (packageInfo.PhaseInfo?.Version == extensionData.Version)
            {
                _logger.LogInfo($"apply phase version for '${extensionData.DisplayName}' {opkPath}");
                packageInfo.ApplyPhasingIfRelevant(extensionData.Version);
            }

            // In case server version is different from the current -> skip recovery -> app downgrade
            if (packageInfo.PackageVersion != extensionData.Version)
            {
                _logger.LogWarning($"Package version mismatch info for {opkPath} [current:{extensionData.Version}, pi:{packageInfo.PackageVersion}]");
                return Task.FromResult(RecoveryResult.VersionMismatch);
            }

            if (recoveryHistory.TryGetValue(extensionData.UID, out var tryRecoverVersion))
            {
                if (tryRecoverVersion == packageInfo.PackageVersion)
                {
                    _logger.LogWarning($"Already tried to recover {opkPath}");
                    return Task.FromResult(RecoveryResult.AlreadyFailed);
                }
            }
            // The version is recorded before the download starts. If the download or extraction
            // fails, this entry stays, and the next attempt for this version returns
            // AlreadyFailed.
            recoveryHistory[extensionData.UID] = packageInfo.PackageVersion;

            // Bridges the callback-based download to the awaited task. TrySetResult ignores any
            // second completion.
            var tcs = new TaskCompletionSource<RecoveryResult>();
            packageUpdateDataManager.PackageDownloadHelper.DownloadPackageFileAsync
                        (packageInfo.Files[IxneVia.Client.API.ePackageFileType.opk]
                        , false
                        , fileReadyCallback: (pkgFileInfo, file) =>
                            {
                                _logger.LogInfo($"downloaded opk '{extensionData.DisplayName}', trying to extract");
                                // Extraction reads from opkPath, the cache location computed
                                // earlier, not from the file argument passed to the callback.
                                tcs.TrySetResult(ValidateDownloadedAppAndExtract(opkPath) 
                                        ? RecoveryResult.Success
                                        : RecoveryResult.ExtractError);
                            },
                        // on faliure
                        (pkgFileInfo, file) =>
                            {
                                _logger.LogWarning($"fail to download opk '{extensionData.DisplayName}', ");
                                tcs.TrySetResult(RecoveryResult.DownloadError);
                            });
            return tcs.Task;
        }

        private bool ValidateDownloadedAppAndExtract(string opkPath)
        {
            try
            {
                if(!TryToExtractOPKFromPath(opkPath))
                {
                    _logger.LogError($"fail to extract new opk '{opkPath}'");
                    return false;
                }                
                return true;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"validate  new downloaded opk '{opkPath}' error", e);
                return false;
            }
        }

        private string GetCacheOPKPath()
        {
            return GetOPKPathFromCacheFolder();
        }

        /// <summary>
        /// Builds PackagesCacheFolder\UID\Version\app.opk. Any exception, for example from a null
        /// UID or Version, yields an empty string, so the caller skips the cache step.
        /// </summary>
        private string GetOPKPathFromCacheFolder()
        {
            try
            {
                return Path.Combine(HelperCommonConfiguration.PackagesCacheFolder, extensionData.UID, extensionData.Version.ToString(), "app.opk");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Sends an ExtensionRecovery counter with the success flag, the error text (empty on
        /// success), the UID and the version. The send is not awaited and all exceptions are
        /// swallowed, so reporting never affects the recovery result.
        /// </summary>
        private void ReportAnalyics(bool success, string error = "")
        {
            try
            {
                var data = new Dictionary<string, string>
                {
                    { "success", success.ToString() },
                    { "error", error },
                    { "app_id", extensionData.UID},
                    { "app_version", extensionData.Version.ToString()},
                };

                IxneVia.Client.BL.LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(
                    eIxneviaAnalytics.ExtensionRecovery, (double?)null, data);
            }
            catch
            {
            }
        }
    }
}
