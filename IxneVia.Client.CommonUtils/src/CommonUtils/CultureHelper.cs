using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// The user's own Windows display language, which the client's chosen UI language does not
    /// change.
    /// </summary>
    public static class CultureHelper
    {
        private static readonly Lazy<CultureInfo> s_OriginalCulture = new Lazy<CultureInfo>(readOriginalCulture);

        public static CultureInfo OriginalCulture => s_OriginalCulture.Value;

        [DllImport("kernel32.dll")]
        private static extern ushort GetUserDefaultUILanguage();

        private static CultureInfo readOriginalCulture()
        {
            try
            {
                return CultureInfo.GetCultureInfo(GetUserDefaultUILanguage());
            }
            catch (Exception)
            {
                // Not on Windows: the culture the process started with.
                return CultureInfo.InstalledUICulture;
            }
        }
    }
}
