using System;
using System.Reflection;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// The User-Agent the client sends to its own services and to sites that get the client's
    /// agent instead of the browser's.
    /// </summary>
    public static class UserAgents
    {
        private static readonly Lazy<string> s_ClientUserAgent = new Lazy<string>(() =>
        {
            Assembly entry = Assembly.GetEntryAssembly() ?? typeof(UserAgents).Assembly;
            Version os = Environment.OSVersion.Version;
            return string.Format("Mozilla/5.0 (Windows NT {0}.{1}; {2}) Ixnevia/{3}",
                os.Major, os.Minor, Environment.Is64BitOperatingSystem ? "Win64; x64" : "Win32", entry.GetName().Version);
        });

        public static string IxneviaClientUserAgent => s_ClientUserAgent.Value;
    }
}
