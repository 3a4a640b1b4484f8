/*
 * Decides CEF process isolation for sites loaded from extension pages. The static constructor
 * parses the remote config's comma-separated isolated_origins into a URI list once, logging and
 * skipping entries that fail to parse. DoesSiteRequireDedicatedProcess returns true only when the
 * origin is an ixnevia-extension page, the effective site is not, and the extension's
 * WebAppSettings isolation is enabled. The site must then match all origins, the ixnevia.com host
 * text, the extension's domains or the global list. The two per-site and per-iframe methods rely
 * on the same scheme test, combined with a feature flag and a URL substring check.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Features;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.RemoteConfiguration;
using Ixnevia.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.Core.Web.CEF
{
    public class IxneviaProcessIsolationPolicy
    {
        private const string kIxneviaAdsOrigin = @"ixnevia.com";
        protected static readonly ILogger _logger = LogHelper.GetLogger();
        /// <summary>
        /// This list stays null when the config or its isolated_origins is empty, and
        /// IsIsolatedOrigin treats a null list as no match.
        /// </summary>
        private static List<Uri> _isolatedOrigins;

        static IxneviaProcessIsolationPolicy()
        {
            try
            {
                var config = RemoteConfiguration.RemoteConfiguration.GetGeneralConfig();

                if (config == null || string.IsNullOrEmpty(config?.isolated_origins))
                    return;

                _isolatedOrigins = new List<Uri>();

                foreach (var s in config.isolated_origins.Split(','))
                {
                    try
                    {
                        // The absolute Uri constructor throws for an entry without a scheme, such
                        // as "example.com". That entry is logged and skipped, and the rest are
                        // still added.
                        _isolatedOrigins.Add(new Uri(s));
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            LogHelper.GetLogger()?.LogErrorEx($"error add isolate origin: '{s}' ", e);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        public static bool DoesSiteRequireDedicatedProcess(string effectiveSiteUrl, string originSiteUrl)
        {
            try
            {
                if (originSiteUrl == null || originSiteUrl == null)
                    return false;

                if (!Uri.TryCreate(effectiveSiteUrl, UriKind.RelativeOrAbsolute, out var effectiveSiteUri) || effectiveSiteUri == null)
                    return false;

                bool effectiveSiteIsIxnevia = effectiveSiteUri.Scheme.Equals("ixnevia-extension", StringComparison.OrdinalIgnoreCase);

                // Empty origin should never happen, but add it to the ignore bucket just in case.
                if (effectiveSiteIsIxnevia && string.IsNullOrEmpty(originSiteUrl))
                    return false;

                if (!Uri.TryCreate(originSiteUrl, UriKind.RelativeOrAbsolute, out var originSiteUri) || originSiteUri == null)
                    return false;

                // Only pages loaded from an extension origin are subject to this policy.
                if (!originSiteUri.Scheme.Equals("ixnevia-extension", StringComparison.OrdinalIgnoreCase))
                    return false;

                // Extension pages are never isolated from other extension pages by this rule.
                if (effectiveSiteIsIxnevia)
                    return false;

                // The origin URL's host is the key looked up in ExtensionDataManager. Exceptions
                // from the lookup fall into the general catch below and yield false.
                var extData = GetExtensionFromUri(originSiteUri);
                
                if (extData == null || extData.Data == null)
                    return false;

                // If Data is not a WebAppSettings, the cast throws InvalidCastException. The
                // general catch logs that as a warning and returns false.
                var webAppSettings = (WebAppSettings)extData.Data;

                if (!webAppSettings.IsolationPolicy.Enabled)
                    return false;

                if (webAppSettings.IsolationPolicy.IsolateAllOrigins)
                    return true;

                // This is a substring test on the lowercased host, so "ads.ixnevia.com" matches,
                // and so does any host containing that text.
                if (effectiveSiteUri.Host?.ToLower()?.Contains(kIxneviaAdsOrigin) == true)
                    return true;

                if (IsIsolatedOrigin(effectiveSiteUri, webAppSettings.IsolationPolicy.ISolateDomains))
                    return true;

                if (IsIsolatedOrigin(effectiveSiteUri, _isolatedOrigins))
                    return true;

                return false;
            }
            catch (UriFormatException)
            {
                return false;
            }
            catch (Exception e)
            {
                _logger.LogWarningEx($"process isolation policy error [site: {effectiveSiteUrl}, origin: {originSiteUrl}]", e);
                return false;
            }
        }

        private static bool IsIsolatedOrigin(Uri targetUri, IEnumerable<Uri> list)
        {
            if (list == null || targetUri == null)
                return false;

            foreach (var uri in list)
            {
                // Compares the scheme and checks whether the target host is the listed host or a
                // subdomain of it, or the site (registrable domain) a listed host is under, as the
                // effective site URL is "https://example.com" for a listed "https://www.example.com".
                if (uri.Scheme.Equals(targetUri.Scheme, StringComparison.OrdinalIgnoreCase) &&
                    (targetUri.Host.Equals(uri.Host, StringComparison.OrdinalIgnoreCase) ||
                     targetUri.Host.EndsWith("." + uri.Host, StringComparison.OrdinalIgnoreCase) ||
                     uri.Host.EndsWith("." + targetUri.Host, StringComparison.OrdinalIgnoreCase)))
                    return true;
            }

            return false;
        }

        private static ExtensionData GetExtensionFromUri(Uri originSiteUri)
        {
            return LoginSession.Instance.ExtensionDataManager.GetExtension(originSiteUri.Host);
        }

        /// <summary>
        /// Only ixnevia-extension URLs, compared without case, get a process per site. Empty or
        /// unparseable input gives false.
        /// </summary>
        public static bool ShouldUseProcessPerSite(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            Uri uri = null;
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri) || uri == null)
                return false;

            if (uri.Scheme.Equals("ixnevia-extension", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        public static bool DoesSiteRequireDedicatedProcessPerIframe(
            string destinationUrl, string currentSiteUrl)
        {
            // When the feature flag is off, no iframe gets its own process.
            if (!CommonFeatures.kProcessPerAdConatiner.Enabled)
                return false;

            if (string.IsNullOrEmpty(destinationUrl) || string.IsNullOrEmpty(currentSiteUrl))
                return false;

            if (!ShouldUseProcessPerSite(currentSiteUrl))
                return false;

            // The destination only has to contain "ixnevia.com" anywhere, including the path or
            // query. The current site must be an extension page.
            if (destinationUrl?.Contains(kIxneviaAdsOrigin) == true)
                return true;

            return false;
        }
    }
}
