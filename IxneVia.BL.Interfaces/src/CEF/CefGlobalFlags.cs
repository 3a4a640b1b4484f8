/*
 * A static constructor opens the key with write access, creating it when absent, before any flag
 * is read. Boolean flags go through GetOrCacheRegistryKey, which reads the DWORD once and caches
 * it, so a value changed later by another writer is not seen for the rest of the process.
 * RunGPUOSRRenderTest, WriteOSRPixelTestToFile, EnableCefLogger and the string flags skip the
 * cache and query the registry on each access. DisableGPUAcceleration alone has a setter, which
 * writes through UpdateRegistryKey and refreshes the cache.
 */
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.OWCommandLine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.BL.Interfaces.CEF
{
    /// <summary>
    /// Browser-engine flags stored as values under HKCU Software\Ixnevia\CEF. Every read falls back
    /// to a default when the key is not open.
    /// </summary>
    public static class CefGlobalFlags
    {
        private static ILogger _logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Null when opening and creating both failed or threw; reads then return defaults, and the
        /// setter logs a warning without writing.
        /// </summary>
        private static Microsoft.Win32.RegistryKey _ixneviaKey = null;
        /// <summary>
        /// Maps a flag name to its cached boolean; filled on first read or on a write, and nothing
        /// in this class removes entries.
        /// </summary>
        private static Dictionary<string, bool> _keys = new Dictionary<string, bool>();

        static CefGlobalFlags()
        {
            try
            {
                _ixneviaKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Ixnevia\CEF\", true);
                if (_ixneviaKey == null)
                    _ixneviaKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Ixnevia\CEF\");

                if (_ixneviaKey == null)
                    _logger.LogError("fail to create global cef reg flags");
                else
                    _logger.LogInfo("Global CEF flags init");
            }
            catch(Exception ex)
            {
                // Registry errors are logged and swallowed so the type still initializes and every
                // read falls back to its default.
                _logger.LogErrorEx("Open Global Reg error", ex);
                _ixneviaKey = null;
            }
        }

        public static bool ForceAngelD3D11 => GetOrCacheRegistryKey("force-angle-d3d11");
        public static bool ShowCEFFpsCounter => GetOrCacheRegistryKey("show-fps-counter");        
        public static bool ForceOSRAcceleration => GetOrCacheRegistryKey("force-osr-acceleration");
        public static bool OptimizeAccelerateRendering => GetOrCacheRegistryKey("force-osr-optimize-rendering");
        public static bool EnableGPUForOSR => GetOrCacheRegistryKey("enable-gpu-for-osr");

        /// <summary>
        /// Uncached, so each access reads the registry; a missing value reads as 0, which gives
        /// false.
        /// </summary>
        public static bool RunGPUOSRRenderTest => GetRegitryKeyValue<int>("run-gpu-osr-render-test") != 0;

        public static bool WriteOSRPixelTestToFile => GetRegitryKeyValue<int>("write-osr-pixel-test-to-file") != 0;

        public static string AdditionalFlags => GetRegitryKeyValue<string>("cef-additional-flags");        

        public static bool DisableAutoLaunchAppsOnStartApps => GetOrCacheRegistryKey("disable-app-auto-launch-startup");

        public static bool DisableGPUAcceleration
        {
            get => GetOrCacheRegistryKey("DisableGPUAcceleration");
            set => UpdateRegistryKey("DisableGPUAcceleration", value);
        }

        public static string EnableIxneviaFeatures => GetRegitryKeyValue<string>("enable-features");

        public static bool EnableGPUCrashLimit => GetOrCacheRegistryKey("EnableGPUCrashLimit");


        /// <summary>
        /// Gives 99 when the value is absent or is not stored as a DWORD, because the int cast then
        /// throws and the catch returns the default.
        /// </summary>
        public static int EnableCefLogger => GetRegitryKeyValue<int>("EnableCefLogger", 99);

        public static string DisableIxneviaFeatures => GetRegitryKeyValue<string>("disable-features");

        /// <summary>
        /// Example: on the first read of show-fps-counter stored as DWORD 2, true is cached and
        /// returned. With the value missing, false is cached, so a value added later stays unseen.
        /// </summary>
        private static bool GetOrCacheRegistryKey(string registryKey)
        {
            var keyValue = false;

            if (_keys?.TryGetValue(registryKey, out keyValue) == true)
                return keyValue;

            keyValue = GetRegitryKeyValue<int>(registryKey) != 0;

            if (_keys != null)
                _keys[registryKey] = keyValue;            

            return keyValue;
        }

        /// <summary>
        /// Unless overrideCache is set, the write is skipped when the cache already holds the same
        /// value. A flag never read has no entry, so its first set always writes. The cache changes
        /// only after SetValue succeeds.
        /// </summary>
        private static void UpdateRegistryKey(string key, bool value, bool overrideCache = false)
        {
            try
            {
                var keyValue = false;
                if(overrideCache == false)
                {
                    if (_keys != null &&
                        _keys.TryGetValue(key, out keyValue) &&
                        keyValue == value)
                        return;
                }

                // Stored as DWORD 1 or 0 so the int read in GetRegitryKeyValue maps it back to a
                // boolean.
                _ixneviaKey.SetValue(key, value ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);

                if (_keys != null)
                    _keys[key] = value;
            }
            catch (Exception ex)
            {
                _logger.LogWarningEx($"update regkey '{key}' with '{value}' error", ex);
            }
        }

        /// <summary>
        /// Returns defaultValue when the key is closed, the name is missing, or the stored object
        /// does not unbox to T. The name test compares strings case-sensitively against
        /// GetValueNames, so a name that differs only in case counts as missing.
        /// </summary>
        private static T GetRegitryKeyValue<T>(string key, T defaultValue = default(T))
        {
            try
            {
                return _ixneviaKey != null && 
                    _ixneviaKey.GetValueNames().Contains(key) ?
                                 (T)_ixneviaKey.GetValue(key) :
                                 defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
