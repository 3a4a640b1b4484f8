using System;
using System.Linq;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils.Utils
{
    public static class RegistryHelper
    {
        private const string k_CompatLayersKey = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
        private const string k_RunAsAdminFlag = "RUNASADMIN";

        public enum RegHive
        {
            HKEY_LOCAL_MACHINE,
            HKEY_CURRENT_USER
        }

        /// <summary>
        /// Reads the 64-bit registry view also from a 32-bit process.
        /// </summary>
        public static class RegistryWOW6432
        {
            /// <summary>
            /// The value as text ("" names the key's default value); null when the key or value is
            /// missing.
            /// </summary>
            public static string GetRegKey64(RegHive i_Hive, string i_SubKey, string i_ValueName)
            {
                var hive = i_Hive == RegHive.HKEY_LOCAL_MACHINE ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
                using (RegistryKey root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                using (RegistryKey key = root.OpenSubKey(i_SubKey, false))
                {
                    return key?.GetValue(i_ValueName)?.ToString();
                }
            }
        }

        /// <summary>
        /// Drops the "run as administrator" compatibility flag a user may have set on the program,
        /// for this user and for all users; the other flags stay. Errors (e.g. no right to write
        /// the machine key) are ignored.
        /// </summary>
        public static void RemoveRunAsAdminProcess(string i_ProcessPath)
        {
            foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                try
                {
                    using (RegistryKey key = root.OpenSubKey(k_CompatLayersKey, true))
                    {
                        string flags = key?.GetValue(i_ProcessPath) as string;
                        if (flags == null)
                        {
                            continue;
                        }
                        string[] kept = flags.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                            .Where(f => !string.Equals(f, k_RunAsAdminFlag, StringComparison.OrdinalIgnoreCase)).ToArray();
                        if (kept.All(f => f == "~"))
                        {
                            key.DeleteValue(i_ProcessPath, false);
                        }
                        else
                        {
                            key.SetValue(i_ProcessPath, string.Join(" ", kept));
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
