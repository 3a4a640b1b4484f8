/*
 * Sets up the download of the overlay disabled-games list. It sets a gzip URL and a plain URL, and
 * the plain URL can be replaced from the process command line. The local cache points at a fixed
 * file in the packages cache folder. The last-modified value is kept in memory: it is loaded from
 * the settings page cache at construction, and SetLastModified writes it back to both places.
 */
using System;
using System.IO;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.BL.Interfaces.OWCommandLine;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;

namespace IxneVia.Client.BL.Managers.Games.Overlay
{
    public class OverlayDisabledGamesDataFile : DataFileDownloader
    {
        private const string kDisableInjectionLocalFilename = "overlay_disabled_games.json";
        public const string kDisableOverlayUnzippedURL = "https://apps.vendor.example/prod/overlay_disabled_games.json";
        public const string kDisableOverlayGzipUrlURL = "https://apps.vendor.example/prod/overlay_disabled_games.json.gz";
        private ISettingsPageCache _settingsPageCache;
        private string _lastUpdate;

        public OverlayDisabledGamesDataFile(ISettingsPageCache settingsPageCache)
        {
            _lastUpdate = "";
            _settingsPageCache = settingsPageCache;
            GzipUrl = kDisableOverlayGzipUrlURL;

            // Starts from the stored value. A null settings cache, or a missing setting or value,
            // falls back to an empty string, which GetCacheLastModified then returns.
            _lastUpdate = _settingsPageCache?.DisabledInjectionDataFileLastModified?.Value ?? "";
            // A URL given on the command line takes priority over the built-in plain URL.
            PlainUrl = IxneviaCommandLine.ForCurrentProcess.DisableOverlayConfigUrl ?? kDisableOverlayUnzippedURL;
        }

        public override string FileDescription => "RemoteDisabledGames";
        protected override string GetCacheLastModified()
        {
            return _lastUpdate;
        }
        
        protected override bool Disable404Logs => true;

        protected override FileInfo GetLocalCachedFile()
        {
            var filePath = Path.Combine(HelperCommonConfiguration.PackagesCacheFolder, kDisableInjectionLocalFilename);
            try
            {
                return new FileInfo(filePath);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx($"Failed to instantiate FileInfo", ex);
            }

            // Reached only when building the FileInfo threw (for example, an invalid path), so
            // callers get null.
            return null;
        }

        protected override void SetLastModified(string date = "")
        {
            // The settings page cache is updated before the in-memory copy, so both end up holding
            // the same date.
            _settingsPageCache.DisabledInjectionDataFileLastModified.Value = date;
            _lastUpdate = date;
        }
    }
}
