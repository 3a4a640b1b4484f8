using System;
using System.Windows;
using IxneVia.Client.Core.Locales;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// Tells the user, once per run and on the first interaction with the client, that this
    /// Windows version is no longer supported.
    /// </summary>
    internal static class UnsupportedMachineHelper
    {
        private static readonly Version kMinimumSupportedVersion = new Version(6, 2);
        private static bool s_Notified;

        public static bool IsUnsupportedMachine =>
            Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version < kMinimumSupportedVersion;

        public static void OnIxneviaInteraction()
        {
            if (s_Notified || !IsUnsupportedMachine)
                return;

            s_Notified = true;
            MessageBox.Show(ResourcesCommon.WindowUpdate_OlderThanWin81Unsupported_Body,
                ResourcesCommon.WindowUpdate_OlderThanWin81Unsupported_Title);
        }
    }
}
