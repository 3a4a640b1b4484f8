/*
 * Keeps the package data file's last-modified stamp in the settings static cache. The base class
 * can then read it back through GetCacheLastModified and compare it with the server.
 */
using System;
using IxneVia.Client.BL.Framework.Settings;

namespace IxneVia.Client.BL.Managers
{
    internal class ODKv2PackageDataFileBL: ODKv2PackageDataFile
    {
        public override void Invalidate()
        {
            // Clears the stored stamp before the base invalidation runs, so the next comparison
            // does not match an old value.
            SettingsBL.StaticCache.PackageDataFileLastModified.Value = "";
            base.Invalidate();
        }

        protected override string GetCacheLastModified()
        {
            return SettingsBL.StaticCache.PackageDataFileLastModified.Value;
        }

        protected override void OnCachedInMemoryUpdated()
        {
            try
            {
                SettingsBL.StaticCache.PackageDataFileLastModified.Value = this._inMemoryFallback._serverLastModified;
                // The save is started but not awaited, and errors raised later are not caught
                // here.
                SettingsBL.StaticCache.SaveAsync();
                s_Logger.LogInfo("Store extensions saved" + this._inMemoryFallback._serverLastModified);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Failed to update last modified value", e);
            }
        }
    }
}
