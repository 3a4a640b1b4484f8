/*
 * Keeps a record of application shortcut files in a per-user registry key, with one string value
 * per application id that holds the shortcut path. Every method opens the key through
 * GetOrCreateShortcutsRegistry, which creates it on first use, and closes it in a finally block.
 * The delete methods remove the shortcut file first and then the registry value. A locked or
 * denied file is ignored, so the record is dropped even when the file stays on disk.
 */
using Microsoft.Win32;
using System;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Utils
{
    public class ApplicationShortcutAddRemoveHelper
    {
        /// <summary>
        /// The path is relative to HKEY_CURRENT_USER, so each Windows user has a separate record.
        /// </summary>
        private const string K_SHORTCUTSIXNEVIAREGISTRY = @"Software\Ixnevia\Ixnevia\ApplicationShortCuts";
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        public static void AddOrUpdateApplicationShortcutLocation(string i_ApplicationId, string i_ShortcutPath)
        {
            RegistryKey regKey = GetOrCreateShortcutsRegistry();
            try
            {
                // The value name is the application id, so a second call with the same id
                // overwrites the earlier path.
                regKey.SetValue(i_ApplicationId, i_ShortcutPath, RegistryValueKind.String);
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }

        public static string GetApplicationShortCutPath(string i_ApplicationId)
        {
            RegistryKey regKey = GetOrCreateShortcutsRegistry();

            try
            {
                // Returns null when no value exists for the id.
                string value = (string)regKey.GetValue(i_ApplicationId, null);

                return value;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }
        /// <summary>The ids of the apps with a recorded shortcut.</summary>
        public static string[] GetApplicationIds()
        {
            RegistryKey regKey = GetOrCreateShortcutsRegistry();
            try
            {
                // The value names are the application ids; an empty key gives an empty array.
                return regKey.GetValueNames();
            }
            finally
            {
                regKey?.Close();
            }
        }

        public static void DeleteApplicationShortCut(string i_AppliactionId)
        {
            s_Logger.LogInfo("Attempting to delete application shortcut for app id {0}", i_AppliactionId);
            RegistryKey regKey = GetOrCreateShortcutsRegistry();
            try
            {
                string value = (string)regKey.GetValue(i_AppliactionId, null);

                // File.Exists returns false for a null path, so an unknown id skips the file step.
                if(File.Exists(value))
                {
                    try
                    {
                        s_Logger.LogInfo("Deleting shortcut file {0}.", value);
                        File.Delete(value);
                    }
                    catch (Exception)
                    {
                       // File is locked, does nothing, the user should manually delete it.
                    }
                }

                // Passing false makes a missing value a no-op instead of an exception.
                regKey.DeleteValue(i_AppliactionId, false);
            }
            finally
            {
                if (regKey != null)
                { 
                    regKey.Close();
                }
            }
        }

        public static void DeleteAllApplicationShortCuts()
        {
            RegistryKey regKey = GetOrCreateShortcutsRegistry();
            try
            {
                // The names are copied into an array first, so deleting values inside the loop
                // does not disturb the iteration.
                string[] valueOfShortcuts = regKey.GetValueNames();
                if(valueOfShortcuts != null)
                {
                    foreach (string appId in valueOfShortcuts)
                    {
                        string shortcutValue = (string)regKey.GetValue(appId);
                        if (File.Exists(shortcutValue))
                        {
                            try
                            {
                                File.Delete(shortcutValue);
                            }
                            catch (Exception)
                            {
                                // File is locked, does nothing, the user should manually delete it.
                            }
                        }
                        try
                        {
                            // This overload throws if the value is already gone, hence the catch;
                            // a failure on one id does not stop the others.
                            regKey.DeleteValue(appId);
                        }
                        catch (Exception)
                        {
                            // Do nothing.
                        }
                    }
                }
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }

        private static RegistryKey GetOrCreateShortcutsRegistry()
        {
            // The key is opened writable because callers set and delete values.
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(K_SHORTCUTSIXNEVIAREGISTRY, true);
            if (regKey == null)
            {
                try
                {
                    regKey = Registry.CurrentUser.CreateSubKey(K_SHORTCUTSIXNEVIAREGISTRY);
                }
                catch
                {
                    // If creating the key fails, the caller gets null.
                    regKey = null;
                }
            }
            return regKey;
        }
    }
}
