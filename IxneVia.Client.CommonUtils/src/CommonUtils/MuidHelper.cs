using System;
using IxneVia.Client.CommonUtils.Logging;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// The machine's ids the web services are sent: MUID and MUIDV2 as the installer keeps them
    /// under the product's machine-wide key (32-bit view of HKLM\Software\Ixnevia), and the
    /// machine id of Windows.
    /// </summary>
    public static class MuidHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>Empty when the installer left none.</summary>
        public static string MUID => readInstallValue("MUID");

        /// <summary>The installer's MUIDV2; where it left none, the machine id.</summary>
        public static string MUIDV2
        {
            get
            {
                string muid = readInstallValue("MUIDV2");
                return string.IsNullOrEmpty(muid) ? MachineGuid : muid;
            }
        }

        /// <summary>
        /// Windows' id of the machine (Cryptography\MachineGuid); where there is none, an id made
        /// once and kept under the product's key of the current user.
        /// </summary>
        public static string MachineGuid
        {
            get
            {
                try
                {
                    using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (var key = machine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    {
                        string id = key?.GetValue("MachineGuid") as string;
                        if (!string.IsNullOrEmpty(id))
                        {
                            return id;
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogWarningEx("machine id not readable", ex);
                }

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(IxneviaInfoBase.kRegistryKey))
                {
                    string id = key.GetValue("MachineGuid") as string;
                    if (string.IsNullOrEmpty(id))
                    {
                        id = Guid.NewGuid().ToString();
                        key.SetValue("MachineGuid", id);
                    }
                    return id;
                }
            }
        }

        private static string readInstallValue(string i_Name)
        {
            try
            {
                using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = machine.OpenSubKey(IxneviaInfoBase.kLocalMachineRegistryKey))
                {
                    return key?.GetValue(i_Name)?.ToString() ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx(i_Name + " not readable", ex);
                return string.Empty;
            }
        }
    }
}
