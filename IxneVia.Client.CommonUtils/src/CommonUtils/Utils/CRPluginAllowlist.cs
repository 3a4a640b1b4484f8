/*
 * Decides whether an executable is allowed by reading the original filename from its version
 * information and matching it against a fixed list, ignoring case and surrounding whitespace.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace IxneVia.Client.CommonUtils.Utils
{
    public static class CRPluginAllowlist
    {
        static readonly string[] k_AllowedOriginalFilenames = { "gep-utils-plugin.exe" };

        public static bool IsAllowedOriginalFilename(string originalFilename)
        {
            // Null, empty or whitespace-only names are rejected before trimming.
            if (string.IsNullOrWhiteSpace(originalFilename))
            {
                return false;
            }

            string name = originalFilename.Trim();
            return k_AllowedOriginalFilenames.Any(allowed =>
                string.Equals(allowed, name, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsAllowed(string path, out string originalFilename)
        {
            originalFilename = null;
            // Any exception while reading version information makes the method return false with
            // originalFilename still null.
            try
            {
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(path);
                originalFilename = fileVersionInfo.OriginalFilename;
            }
            catch (Exception)
            {
                return false;
            }

            // An empty original filename is rejected here.
            return IsAllowedOriginalFilename(originalFilename);
        }
    }
}
