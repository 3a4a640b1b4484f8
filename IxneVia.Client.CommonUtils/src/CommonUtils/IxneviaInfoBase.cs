using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// The install's shared record, kept by the installer, the updater and the client as values
    /// of the product's registry key of the current user (Software\Ixnevia\Ixnevia); ChannelLM is
    /// the channel of the machine-wide key (Software\Ixnevia). A value read before it was ever
    /// written is null (false, DateTime.MinValue).
    /// </summary>
    public class IxneviaInfoBase
    {
        public const string kRegistryKey = @"Software\Ixnevia\Ixnevia";
        public const string kLocalMachineRegistryKey = @"Software\Ixnevia";

        /// <summary>The versions the update request reports as installed.</summary>
        public List<Version> InstalledVersions { get; } = new List<Version>();

        public string Channel
        {
            get { return Get("Channel"); }
            set { Set("Channel", value); }
        }

        public string ChannelLM => Get("Channel", Registry.LocalMachine);

        public string CurrentVersion
        {
            get { return Get("CurrentVersion"); }
            set { Set("CurrentVersion", value); }
        }

        /// <summary>CurrentVersion as a Version; null when missing or not a version.</summary>
        public Version CurrentVersionObj => Version.TryParse(CurrentVersion ?? string.Empty, out Version version) ? version : null;

        /// <summary>The version the updater has ready to install; empty when none.</summary>
        public string UpgradeVersion
        {
            get { return Get("UpgradeVersion"); }
            set { Set("UpgradeVersion", value); }
        }

        public string UID
        {
            get { return Get("UID"); }
            set { Set("UID", value); }
        }

        protected static string Get(string i_Name, RegistryKey i_Hive = null)
        {
            using (RegistryKey key = i_Hive == null ? Registry.CurrentUser.OpenSubKey(kRegistryKey) : i_Hive.OpenSubKey(kLocalMachineRegistryKey))
            {
                return key?.GetValue(i_Name)?.ToString();
            }
        }

        protected static void Set(string i_Name, string i_Value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(kRegistryKey))
            {
                key.SetValue(i_Name, i_Value ?? string.Empty);
            }
        }
    }

    /// <summary>
    /// The client's part of the install record: what the running client reports to the updater
    /// and keeps across runs.
    /// </summary>
    public class ClientIxneviaInfo : IxneviaInfoBase
    {
        public static ClientIxneviaInfo CurrentSession { get; } = new ClientIxneviaInfo();

        public string LastRunVersion
        {
            get { return Get("LastRunVersion"); }
            set { Set("LastRunVersion", value); }
        }

        /// <summary>The client's executable, written at each start; the URL-scheme launcher starts it.</summary>
        public string ClientPath
        {
            get { return Get("ClientPath"); }
            set { Set("ClientPath", value); }
        }

        public string LastKnownUsername
        {
            get { return Get("LastKnownUsername"); }
            set { Set("LastKnownUsername", value); }
        }

        /// <summary>Set by the installer or an administrator: the client checks for no updates.</summary>
        public bool DisableUpdates
        {
            get { return bool.TryParse(Get("DisableUpdates"), out bool disabled) && disabled; }
            set { Set("DisableUpdates", value.ToString()); }
        }

        /// <summary>Comma-separated ids of the apps that uninstall themselves.</summary>
        public string SelfUninstall
        {
            get { return Get("SelfUninstall"); }
            set { Set("SelfUninstall", value); }
        }

        public DateTime LastUserActiveTime
        {
            get { return DateTime.TryParse(Get("LastUserActiveTime"), null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime time) ? time : DateTime.MinValue; }
            set { Set("LastUserActiveTime", value.ToString("o")); }
        }
    }
}
