/*
 * Registers and removes per-user URL protocol handlers for apps under
 * HKEY_CURRENT_USER\SOFTWARE\Classes. Registering copies a proxy launcher executable from the
 * assembly's Resources folder into a per-app folder under the packages cache. It then writes
 * registry keys whose open command runs that copy with the app UID, the urlscheme origin and the
 * clicked URL. Unregistering deletes the scheme's key tree and the copied launcher.
 * UpdateExtension chooses between register, unregister or both by comparing the old and new
 * ProtocolInfo.
 */
using Microsoft.Win32;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.IO;
using System.Reflection;

namespace Ixnevia.Extensions
{
    public sealed class URLProtocolRegistration
    {
        /// <summary>
        /// Equality uses Scheme, Name and UID only; Schemes and FriendlyName are ignored, so
        /// changing only those counts as no change in UpdateExtension.
        /// </summary>
        public struct ProtocolInfo
        {
            public string UID { get; set; }
            public string Name { get; set; }
            public string Scheme { get; set; }
            public string FriendlyName { get; set; }
            public string[] Schemes { get; set; }

            public static bool operator ==(ProtocolInfo c1, ProtocolInfo c2)
            {
                return c1.Equals(c2);
            }

            public static bool operator !=(ProtocolInfo c1, ProtocolInfo c2)
            {
                return !c1.Equals(c2);
            }

            public override bool Equals(object obj)
            {
                // The GetType check rejects a boxed value of any other type before the unboxing
                // cast below.
                if ((obj == null) || GetType() != obj.GetType())
                {
                    return false;
                }

                ProtocolInfo c1 = (ProtocolInfo)obj;
                return (c1.Scheme == Scheme && c1.Name == Name && c1.UID == UID);
            }
        }

        private static readonly ILogger _logger = LogHelper.GetLogger();
        /// <summary>
        /// Stays null if the static constructor fails. File.Copy then throws in
        /// CreateUrlProtocolLauncher, which logs the error there, and RegisterExtension turns the
        /// result into its "Fail to create" exception.
        /// </summary>
        private static readonly string kLauncherFileLocation;

        static URLProtocolRegistration()
        {
            try
            {
                kLauncherFileLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "IxneviaLauncherProxy.exe");
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Error allocating launcher process", e);
            }
        }

        public static void UpdateExtension(ProtocolInfo prevExt, ProtocolInfo newExt)
        {
            try
            {
                // Equal Scheme, Name and UID means there is nothing to do.
                if (prevExt == newExt)
                {
                    return;
                }

                if (string.IsNullOrEmpty(prevExt.Scheme) && !string.IsNullOrEmpty(newExt.Scheme))
                {
                    RegisterExtension(newExt);
                    return;
                }

                if (!string.IsNullOrEmpty(prevExt.Scheme) && string.IsNullOrEmpty(newExt.Scheme))
                {
                    UnRegisterExtension(prevExt);
                    return;
                }

                // Both schemes are set and something differs, so the old key and launcher are
                // removed before the new ones are written. If both schemes are empty,
                // unregistering does nothing and RegisterExtension throws for the missing scheme,
                // which the catch below logs.
                UnRegisterExtension(prevExt);
                RegisterExtension(newExt);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"Updating protocol url for '{newExt.UID}' error", e);
            }
        }

        public static void UnRegisterExtension(ProtocolInfo info)
        {
            // An empty scheme means nothing was registered, so there is nothing to remove.
            if (string.IsNullOrEmpty(info.Scheme))
            {
                return;
            }

            try
            {
                // The false argument means a missing key is not an error; any other failure is
                // logged and swallowed, so callers get no exception.
                Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Classes\\" + info.Scheme, false);

                // The launcher path is derived from UID and Name (or Scheme) just as at
                // registration, so info must carry the same values that were used then.
                FilesHelper.SafeDeleteFile(GetLaunhcerPath(info));
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"Error delete protocol url handler: {info.UID}", e);
            }
        }

        /// <summary>
        /// Unlike UnRegisterExtension, this overload throws. It raises ArgumentException for a
        /// missing UID, a missing scheme or a scheme containing a space, and a plain Exception if
        /// the launcher copy fails.
        /// </summary>
        public static void RegisterExtension(ProtocolInfo info)
        {
            if (string.IsNullOrEmpty(info.UID))
            {
                throw new ArgumentException("UID is missing");
            }

            if (string.IsNullOrEmpty(info.Scheme))
            {
                throw new ArgumentException("Protocol Scheme is missing");
            }

            if (info.Scheme.Contains(" "))
            {
                throw new ArgumentException("Protocol scheme should not contain space character");
            }
            
            var launcherLocation = CreateUrlProtocolLauncher(info);
            if (string.IsNullOrEmpty(launcherLocation))
            {
                throw new Exception("Fail to create extension url protocol launcher");
            }

            RegisterUriScheme(info, launcherLocation);
        }

        /// <summary>
        /// Registers Scheme, or each of Schemes when given, under the app; with repair set, each
        /// registration is removed first so it is written anew.
        /// </summary>
        public static void RegisterExtension(ProtocolInfo info, bool repair)
        {
            // A non-empty Schemes array takes precedence; otherwise the single Scheme is used.
            var schemes = info.Schemes != null && info.Schemes.Length > 0 ? info.Schemes : new[] { info.Scheme };
            foreach (var scheme in schemes)
            {
                // ProtocolInfo is a struct, so this copy can change Scheme without touching info.
                // When Name is set, every scheme maps to the same launcher file, which each pass
                // deletes (with repair) and copies again. An exception on one scheme stops the
                // loop, so later schemes are not registered.
                var single = info;
                single.Scheme = scheme;
                if (repair)
                {
                    UnRegisterExtension(single);
                }
                RegisterExtension(single);
            }
        }

        private static string CreateUrlProtocolLauncher(ProtocolInfo info)
        {
            try
            {
                var launcherLocation = GetLaunhcerPath(info);
                var cachedOPKDirectory = Path.GetDirectoryName(launcherLocation);
                if (!Directory.Exists(cachedOPKDirectory))
                {
                    Directory.CreateDirectory(cachedOPKDirectory);
                }

                // Overwrite is true, so a repeated registration replaces an existing launcher
                // copy.
                File.Copy(kLauncherFileLocation, launcherLocation, true);
                return launcherLocation;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"Error creating protocol launcher process: {info.UID}", e);
                // Failure returns null, which RegisterExtension turns into an exception.
                return null;
            }
        }

        private static void RegisterUriScheme(ProtocolInfo info, string launcherLocation)
        {
            using (RegistryKey extKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Classes\\" + info.Scheme))
            {
                extKey.SetValue("", "URL:  " + info.Name + " Protocol");
                // An empty "URL Protocol" value is what marks the key as a URL protocol handler
                // for the Windows shell.
                extKey.SetValue("URL Protocol", "");

                using (RegistryKey defaultIconKey = extKey.CreateSubKey("DefaultIcon"))
                {
                    defaultIconKey.SetValue("", Path.GetDirectoryName(launcherLocation) + "icon.ico,1");
                }

                using (RegistryKey openKey = extKey.CreateSubKey(@"shell\open"))
                {
                    openKey.SetValue("FriendlyAppName", info.Name ?? info.Scheme);
                }

                using (RegistryKey cmdKey = extKey.CreateSubKey(@"shell\open\command"))
                {
                    // The shell replaces %1 with the full URL. For UID u the command reads
                    // "<launcher>" -launchapp u --origin=urlscheme --parameters="<url>", and
                    // urlscheme matches the OriginCaller.UrlProtocolScheme tag.
                    cmdKey.SetValue("", "\"" + launcherLocation + "\"" + " -launchapp " + info.UID + " --origin=urlscheme --parameters=\"%1\"");
                }
            }
        }

        private static string GetLaunhcerPath(ProtocolInfo info)
        {
            // The path is <PackagesCacheFolder>\<UID>\<Name or Scheme>.exe; with Name null and
            // Scheme "abc", the file is abc.exe.
            return Path.Combine(Path.Combine(HelperCommonConfiguration.PackagesCacheFolder, info.UID), $"{info.Name ?? info.Scheme}.exe");
        }
    }
}
