/*
 * Decides whether a client update is available by comparing the server's update info with the
 * running build's version held in CurrentVersion. Results are cached in one static CachedResult
 * for kReqeustThresholdsMin minutes per session channel, and force skips the cache. A fresh check
 * can offer the phased version, when PartnersHelper's percent for the server's current version
 * falls within PhasedPercent. Otherwise it offers the server's current version whenever its text
 * differs from the running build. Errors reset the cache time and are rethrown.
 */
using IxneviaUpdater.dto;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using System;

namespace IxneVia.Client.BL.Managers.Settings.Client.InstallInfo
{
    public sealed class ClientInstallInfo
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        private const int kReqeustThresholdsMin = 120;
        private const string CurrentVersion = "0.304.0.11";

        /// <summary>
        /// DateTime starts at DateTime.MinValue, so the first call always finds the cache expired
        /// and fetches.
        /// </summary>
        private class CachedResult
        {
            public string Channel { get; set; }
            public Version Version { get; set; }
            public DateTime DateTime { get; set; } = DateTime.MinValue;
        }

        private static CachedResult _cachedResult = new CachedResult();

        public static bool CheckForUpdate(IxneviaInfoBase ixneviaInfo, bool force, out Version newVersion)
        {
            newVersion = null;
            try
            {
                if (!force && UseCacheResult(ixneviaInfo))
                {
                    return ReturnCacheResult(out newVersion);
                }

                var resultObj = GetUpdatelInfo(ixneviaInfo);

                #region buildCachedResult
                // The cache keeps the server's current version even when the phased branch below
                // offers a different one, unless the running build already is the phased version.
                _cachedResult.DateTime = DateTime.Now;
                _cachedResult.Channel = ClientIxneviaInfo.CurrentSession?.Channel;
                _cachedResult.Version = new Version(resultObj.CurrentVersion);
                #endregion

                string currentVersion = CurrentVersion;

                #region Cherry Picked Updates
                var update = resultObj.UpdatePhasedVersionInfo64;
                if (update != null)
                {
                    if (currentVersion == resultObj.UpdatePhasedVersionInfo64.Version)
                    {
                        _cachedResult.Version = update.VersionObj;
                        return false;
                    }

                    // The percent is computed from the server's current version text, with null
                    // counting as an empty string. For example, a computed 20 against a
                    // PhasedPercent of 30 offers the phased version.
                    if (PartnersHelper.CalculatePhasedPercent(resultObj.CurrentVersion ?? "") <= resultObj.PhasedPercent)
                    {
                        newVersion = new Version(update.Version);
                        return true;
                    }
                }
                #endregion

                #region Regular Updates
                // Plain text inequality, not an ordering: any difference from the running build,
                // including a lower server version, reports an update.
                if (resultObj.CurrentVersion != currentVersion)
                {
                    newVersion = new Version(resultObj.CurrentVersion);
                    return true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Resetting the time makes the next call fetch again instead of reusing a partly
                // written cache.
                _cachedResult.DateTime = DateTime.MinValue;
                _logger.LogErrorEx("check for update (client) error", ex);
                throw;
            }

            return false;
        }

        private static dtoUpdateInfoResult GetUpdatelInfo(IxneviaInfoBase ixneviaInfo)
        {
            IxneVia.Client.API.InstallInfo installInfoAPI =
                                            LoginSession.Instance.IxneviaService.API.InstallInfo;
            // The caller's InstalledVersions list is replaced with only the running build's
            // version before it is sent.
            ixneviaInfo.InstalledVersions.Clear();
            ixneviaInfo.InstalledVersions.Add(new Version(CurrentVersion));
            
            var resultObj = installInfoAPI.GetUpdatesInformation(ixneviaInfo);
            if (resultObj == null)
            {
                // A null response becomes an exception, which CheckForUpdate logs before it clears
                // the cache time and rethrows.
                throw new Exception("Unknown error");
            }
            return resultObj;
        }

        private static bool ReturnCacheResult(out Version newVersion)
        {
            // The session's current version is used only when no version is cached.
            // The result is true whenever that version's text differs from the running build. A
            // null version returns false.
            var version = ClientIxneviaInfo.CurrentSession?.CurrentVersionObj;
            if (_cachedResult.Version == null)
            {
                _cachedResult.Version = version;
            }

            newVersion = _cachedResult.Version;
            return _cachedResult.Version != null && _cachedResult.Version.ToString() != CurrentVersion;
        }

        private static bool UseCacheResult(IxneviaInfoBase ixneviaInfo)
        {
            // The cache is reused only for the same session channel and while fewer than 120
            // minutes have passed. Fetched at 10:00, a call at 11:59 is served from the cache and
            // one at 12:00 fetches again.
            return _cachedResult.Channel == ClientIxneviaInfo.CurrentSession?.Channel &&
                                ((DateTime.Now - _cachedResult.DateTime).TotalMinutes < kReqeustThresholdsMin);
        }
    }
}
