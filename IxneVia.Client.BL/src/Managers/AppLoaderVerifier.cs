/*
 * Decides whether an extension may be loaded and, through the out flag, whether a refusal comes
 * from its package being marked disabled. Developer profiles, or a missing profile, pass every
 * extension. Types other than game extensions and overlays pass unchecked, as do a fixed set of
 * IDs and IDs added at runtime. The remaining extensions depend on PackageUpdateDataManager: with
 * no package list at all the extension loads, a missing package entry refuses it, and a package
 * flagged IsDisabled refuses it with isDisabled set.
 */
using IxneVia.Client.BL.ODKAdapters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.BL.Managers
{
    public sealed class AppLoaderVerifier
    {
        private static readonly CommonUtils.Logging.ILogger s_Logger =
            CommonUtils.Logging.LogHelper.GetLogger();

        /// <summary>
        /// Fixed extension IDs that load without consulting package data; they are compared with
        /// ExtensionData.UID by exact string match.
        /// </summary>
        private static HashSet<string> _extensionsWhitelist = new HashSet<string>()
        {
            "pmecpbelmicelkhhcdlonffhgoclgcdbfgmdfhag",
            "lmkhofgknaclgcdplfkgcahdkdmomimaoklioonf",
            "jnabojaampcpfclojlbildognlnebnhfhibiielh",
            "bebanicmemnmpcomjjlnjkeionhgkkdgfdocgdam",
            "ecbhmmfmjonpojpbedhhhbjanafifbbcjofikdim",
            "cccgaknkmciakiacadiefgpmbcgboopeohekmigg",
            "geajlfbgmkaklkojofefpgnnjcceibhakfjhfefk"
        };

        /// <summary>
        /// Runtime additions to the allowed IDs, with the same effect as the fixed set; nothing
        /// removes an entry, so an ID stays allowed for the life of the process.
        /// </summary>
        private static HashSet<string> _temporarilyAllowedExtensions = new HashSet<string>();

        /// <summary>
        /// Returns a new list, so callers cannot change the allowed set through it.
        /// </summary>
        public static List<string> TemporarilyAllowedExtensions => _temporarilyAllowedExtensions.ToList();

        internal static void AddAllowedExtension(string extensionId)
        {
            if (!_temporarilyAllowedExtensions.Contains(extensionId))
            {
                _temporarilyAllowedExtensions.Add(extensionId);
            }
        }

        internal static bool CanLoadExtension(ExtensionData extentionData)
        {
            bool isDisabled;
            return CanLoadExtension(extentionData, out isDisabled);
        }

        internal static bool CanLoadExtension(ExtensionData extentionData, out bool isDisabled)
        {
            isDisabled = false;

            try
            {
                // A null service or profile counts as developer through ?? true, so the extension
                // is allowed before any other check runs.
                if (LoginSession.Instance.NewLoginService?.UserProfile?.Developer ?? true)
                {
                    return true;
                }

                if (extentionData == null)
                {
                    return false;
                }

                // Only game extensions and overlays are verified
                if (extentionData.Type != Ixnevia.Extensions.ExtensionType.GameExtension
                    && extentionData.Type != Ixnevia.Extensions.ExtensionType.Overlay)
                {
                    return true;
                }

                PackageInfo packageInfo =
                    LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(extentionData.UID, false, true);

                // White-listed extension must be loaded
                if (_extensionsWhitelist.Contains(extentionData.UID)
                    || _temporarilyAllowedExtensions.Contains(extentionData.UID))
                {
                    return true;
                }

                // No packages -> must be loaded
                if (LoginSession.Instance.PackageUpdateDataManager.PackagesInfo == null)
                {
                    return true;
                }

                // Package data exists but has no entry for this UID, so the extension is refused
                // and isDisabled stays false.
                if (packageInfo == null)
                {
                    return false;
                }


                // Disable an app as per PackageInfo instructions
                if (packageInfo.IsDisabled)
                {
                    // Only this path sets isDisabled, which lets callers tell an explicit disable
                    // apart from the other refusals.
                    isDisabled = true;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the package lookup, yields false instead of
                // propagating.
                s_Logger.LogErrorEx("Verify app error: " + extentionData.UID, ex);
                return false;
            }
        }
    }
}
