/*
 * Reads whether Windows Game DVR is on for the current user and, when it is, deletes the first
 * per-game entry whose folder path contains \ixnevia. IsDVREnabled gates RemoveIxneviaFromDVR, and
 * both methods turn registry errors into a no-op result.
 */
using System;
using System.Linq;

namespace IxneVia.Client.Core.Helpers
{
    public class XboxDVRHelper
    {
        private const string kGameConfigStoreRegKeyPath = @"System\GameConfigStore\";
        private const string kGameDVR_EnabledKey = "GameDVR_Enabled";
        private static readonly IxneVia.Client.CommonUtils.Logging.ILogger
            s_Logger = IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger(false);
        public static bool IsDVREnabled()
        {
            // Before Windows 10, DVR always counts as off.
            if (!IxneVia.Client.CommonUtils.OSInfoHelper.IsWindows10OrGreater())
            {
                return false;
            }

            try
            {
                using (var regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(kGameConfigStoreRegKeyPath, false))
                {
                    if (regKey != null)
                    {
                        var val = regKey.GetValue(kGameDVR_EnabledKey);
                        if (val == null)
                        {
                            return false;
                        }

                        var intVal = 0;
                        // The value is parsed from its text, so a DWORD 1 reads as "1"; text that
                        // is not a number leaves 0 and counts as off.
                        int.TryParse(val.ToString(), out intVal);

                        return intVal != 0;
                    }

                }
            }
            catch
            {
            }

            return false;

        }

        /// <summary>
        /// Deletes the first per-game entry under Children whose ExeParentDirectory contains
        /// "\ixnevia" in any letter case, then stops.
        /// </summary>
        public static void RemoveIxneviaFromDVR()
        {
            if (!IsDVREnabled())
            {
                return;
            }

            s_Logger.LogInfo($"XBox DVR is enabled");

            try
            {
                // Opened writable so that entries can be deleted; a missing key means there is
                // nothing to remove.
                var regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(kGameConfigStoreRegKeyPath + @"Children\", true);
                if (regKey == null)
                {
                    return;
                }

                foreach (var subKeyName in regKey.GetSubKeyNames())
                {
                    using (var subKey = regKey.OpenSubKey(subKeyName))
                    {
                        var parentDir = subKey.GetValue("ExeParentDirectory");
                        if ((parentDir != null) && (parentDir.ToString().ToLower().Contains(@"\ixnevia")))
                        {
                            // DeleteSubKey throws if the entry has subkeys of its own; the catch
                            // logs that error.
                            regKey.DeleteSubKey(subKeyName);
                            s_Logger.LogInfo($"Remove Ixnevia from DVR: '{subKey.ToString()}', folder: '{parentDir.ToString()}'");
                            return;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("RemoveIxneviaFromDVR error", ex);
            }
        }
    }
}
