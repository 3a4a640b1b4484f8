/*
 * Persists login values as strings in the session's generic settings store under keys prefixed
 * with "login.". Each setter forwards to SetItem, which returns false when LoginSession or its
 * settings manager is missing. Each getter reads through GetItem, which throws on a missing value,
 * and turns that exception into a false return.
 */
using System;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Managers.Login
{
    public static class LoginSettings
    {
        private const string kLoginSettingNamespace = "login";
        private const string kLoginSettingNamespacePrefix = kLoginSettingNamespace + ".";
        private const string kLoginToken = kLoginSettingNamespacePrefix + "token";
        private const string kLoginTokenLastRenew = kLoginSettingNamespacePrefix + "token.renew";
        private const string kIsDeveloper = kLoginSettingNamespacePrefix + "dev";

        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        public static bool SetToken(string token)
        {
            return SetItem(kLoginToken, token);
        }

        /// <summary>
        /// On any failure the out value is null and the result is false.
        /// </summary>
        public static bool GetToken(out string token)
        {
            try
            {
                token = GetItem(kLoginToken);
            }
            catch
            {
                token = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The time is stored as decimal file-time ticks so that GetTokenRenewTimeStampUTC can
        /// rebuild it with long.Parse and FromFileTimeUtc.
        /// </summary>
        public static bool SetTokenRenewTimeStamp(DateTime time)
        {
            return SetItem(kLoginSettingNamespacePrefix, time.ToFileTimeUtc().ToString());
        }

        /// <summary>
        /// On failure the ref value keeps whatever the caller passed in.
        /// </summary>
        public static bool GetTokenRenewTimeStampUTC(ref DateTime timestamp)
        {
            try
            {
                timestamp = DateTime.FromFileTimeUtc(long.Parse(GetItem(kLoginSettingNamespacePrefix)));
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool SetDeveloper(bool isDeveloper)
        {
            return SetItem(kIsDeveloper, isDeveloper.ToString());
        }

        /// <summary>
        /// Any stored value returns true; unparsable text leaves isDeveloper false, e.g. "True"
        /// gives true, while "yes" gives false with a true result.
        /// </summary>
        public static bool GetIsDeveloper(out bool isDeveloper)
        {
            isDeveloper = false;
            try
            {
                Boolean.TryParse(GetItem(kIsDeveloper), out isDeveloper);
            }
            catch
            {
                return false;
            }

            return true;
        }

        private static bool SetItem(string key, string value)
        {
            if (LoginSession.Instance?.SettingsManager == null)
            {
                return false;
            }

            // The put counts as successful only when Put returns exactly true.
            return LoginSession.Instance?.SettingsManager?.GenericSettings?.Put(key, value) == true;
        }

        private static string GetItem(string key)
        {
            // A null at any link, or no stored value, is treated as a missing item.
            var value = LoginSession.Instance?.SettingsManager?.GenericSettings?.Get(key);
            if (value == null)
            {
                throw new Exception();
            }

            return value;
        }   
    }
}
