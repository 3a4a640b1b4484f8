using System;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// checks on an update offer:
    ///     the version must be digits and dots with at least two parts;
    ///     the download link must be https, on the default port, with no user part, to ixnevia.com or a host under it.
    /// </summary>
    public static class UpdateOfferPolicy
    {
        // the domain downloads may come from - itself, or any host under it
        private const string k_AllowedDomain = "ixnevia.com";

        /// <summary>
        /// digits and dots only, at most 32 characters, and a version that parses with at least two parts -
        ///     Version.TryParse alone would also take a sign or whitespace
        /// </summary>
        public static bool IsWellFormedVersion(string version, out string reason)
        {
            reason = null;
            // The 32-character limit is applied before any parsing.
            if (string.IsNullOrEmpty(version) || version.Length > 32) { reason = "missing or oversized version"; return false; }
            foreach (char c in version)
                if ((c < '0' || c > '9') && c != '.') { reason = "version contains characters other than digits and dots"; return false; }
            Version parsed;
            // Version.TryParse accepts a single number as a version, and the part count refuses
            // it; "5" fails, "5.1" passes.
            if (!Version.TryParse(version, out parsed) || version.Split('.').Length < 2)
            { reason = "version does not parse"; return false; }
            return true;
        }

        public static bool IsAllowedDownloadUrl(string url, out string reason)
        {
            reason = null;
            // https only, and no user part - a "host" written in front of the @ is exactly where a spoofed domain would live
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri)) { reason = "not an absolute url"; return false; }
            if (uri.Scheme != Uri.UriSchemeHttps) { reason = "scheme '" + uri.Scheme + "' is not https"; return false; }
            if (uri.UserInfo.Length > 0) { reason = "url carries credentials"; return false; }
            // the default port only
            if (!uri.IsDefaultPort) { reason = "non-default port " + uri.Port; return false; }

            // IdnHost gives the punycode form, so look-alike Unicode hosts are compared as ASCII;
            // a trailing dot is dropped so "ixnevia.com." matches.
            string host = uri.IdnHost.TrimEnd('.').ToLowerInvariant();
            // an anchored suffix, not "contains" - the dot in the match string keeps a host such as
            // notixnevia.com from matching
            if (host != k_AllowedDomain && !host.EndsWith("." + k_AllowedDomain, StringComparison.Ordinal))
            { reason = "host '" + host + "' is not an Ixnevia host"; return false; }
            return true;
        }
    }

    /// <summary>
    /// whether a blind repair may run: always for a version that was not blindly repaired before,
    ///     and for the same version only once BlindRepairInterval has passed since the last one.
    /// </summary>
    public static class VerifyRepairPolicy
    {
        /// <summary>
        /// how long after a blind repair of a version another one of the same version is refused
        /// </summary>
        public static readonly TimeSpan BlindRepairInterval = TimeSpan.FromHours(24);

        /// <summary>
        /// whether a blind repair of currentVersion is allowed, given when the last one ran and for which version
        /// </summary>
        public static bool IsBlindRepairAllowed(DateTime lastRepair, string lastRepairVersion,
            string currentVersion, DateTime now)
        {
            // never repaired, or the last repair was of another version
            if (lastRepair == DateTime.MinValue ||
                !string.Equals(lastRepairVersion, currentVersion, StringComparison.Ordinal))
                return true;
            // a last repair dated in the future means the clock moved
            if (lastRepair > now) return true;
            // Exactly 24 hours after the last repair is already allowed.
            return now - lastRepair >= BlindRepairInterval;
        }
    }
}
