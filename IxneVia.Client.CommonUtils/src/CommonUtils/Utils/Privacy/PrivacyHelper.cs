using System;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils.Utils.Privacy
{
    /// <summary>
    /// The privacy choices features name by purpose.
    /// </summary>
    public static class eModesConsts
    {
        public const PrivacyMode Advertising = PrivacyMode.AmazonPublisher;
    }

    /// <summary>
    /// The user's privacy choices, kept as a DWORD in the client's registry key and cached in
    /// memory. Until the user chooses, only Essential is allowed.
    /// </summary>
    public static class PrivacyHelper
    {
        private const string k_RegistryKey = @"Software\Ixnevia\Ixnevia";
        private const string k_ValueName = "PrivacyMode";

        private static readonly object s_Sync = new object();
        private static PrivacyMode? s_UserMode;

        public static PrivacyMode GetUserPrivacyMode(bool i_RefreshCache = false)
        {
            lock (s_Sync)
            {
                if (s_UserMode == null || i_RefreshCache)
                {
                    s_UserMode = ReadUserPrivacyMode();
                }
                return s_UserMode.Value;
            }
        }

        /// <summary>
        /// Essential is always kept.
        /// </summary>
        public static void SetUserPrivacyMode(PrivacyMode i_Mode)
        {
            i_Mode |= PrivacyMode.Essential;
            lock (s_Sync)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(k_RegistryKey))
                {
                    key.SetValue(k_ValueName, (int)i_Mode, RegistryValueKind.DWord);
                }
                s_UserMode = i_Mode;
            }
        }

        /// <summary>
        /// True when the user allows every choice in i_Mode. i_RefreshCache reads the stored
        /// choices again; a refusal is only reported to the caller (i_ShowMessageBox is left to
        /// the client's windows).
        /// </summary>
        public static bool ModeAllowed(PrivacyMode i_Mode, bool refreshCache = false, bool showMessageBox = false)
        {
            return (GetUserPrivacyMode(refreshCache) & i_Mode) == i_Mode;
        }

        private static PrivacyMode ReadUserPrivacyMode()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(k_RegistryKey, false))
                {
                    object value = key?.GetValue(k_ValueName);
                    if (value != null)
                    {
                        return (PrivacyMode)Convert.ToInt32(value) | PrivacyMode.Essential;
                    }
                }
            }
            catch (Exception)
            {
            }
            return PrivacyMode.Essential;
        }
    }

    /// <summary>
    /// Whether an analytics event may be sent: the event's RequiredPrivacy choice, or the general
    /// counters choice for events without one.
    /// </summary>
    public static class AnalyticsPrivacyHelper
    {
        private static PrivacyMode GetRequiredPrivacy(eIxneviaAnalytics i_Analytic)
        {
            var field = typeof(eIxneviaAnalytics).GetField(i_Analytic.ToString());
            var attribute = field == null ? null : (RequiredPrivacyAttribute)Attribute.GetCustomAttribute(field, typeof(RequiredPrivacyAttribute));
            return attribute?.Mode ?? PrivacyMode.CountersPrivacy;
        }

        public static bool AnalyticPermittedInPrivacyMode(eIxneviaAnalytics i_Analytic, bool i_RefreshCache = false)
        {
            return PrivacyHelper.ModeAllowed(GetRequiredPrivacy(i_Analytic), i_RefreshCache);
        }
    }
}
