/*
 * Decides whether a popup or link opens in the system's default browser instead of inside CEF.
 * ForceOpenPopupInExternalBrowser first gates on where the browser's control is shown and whether
 * the overlay is in the foreground. After that it accepts custom schemes registered in the Windows
 * registry. Otherwise it matches the target or frame URL against the remote-config list when that
 * list has entries, or against the DoubleClick ad host when it does not. Exceptions are logged and
 * yield false.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.RemoteConfiguration;
using Ixnevia.Cef.Browser.Views;
using System;
using System.Linq;
using Microsoft.Win32;
using Ixnevia.Cef.Common;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Helper;

namespace IxneVia.Client.Core.Web.CEF
{
    public sealed class ExternalBrowserPopupPolicy
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();


        private const string kDoubleClickDomain = "adclick.g.doubleclick.net";

        /// <summary>
        /// This is true only when General and ExternalLinkPopups both exist and the list has at
        /// least one entry. A null anywhere makes the lifted comparison false.
        /// </summary>
        private static bool UseRemoteConfigPolicy =>
            (RemoteConfiguration.RemoteConfiguration.General?.ExternalLinkPopups?.Length > 0);

        public static bool ForceOpenPopupInExternalBrowser(IWebBrowser webBrowser, string frameUrl, string targetUrl)
        {
            try
            {
                if (!AllowForceOpenLinkInExtrnalBrowser(webBrowser))
                {
                    return false;
                }
                Uri url;
                Uri hostUri;
                // When parsing fails, url or hostUri stays null, and every helper below returns
                // false for null.
                Uri.TryCreate(targetUrl, UriKind.RelativeOrAbsolute, out url);
                Uri.TryCreate(frameUrl, UriKind.RelativeOrAbsolute, out hostUri);

                
                if (IsProtocolRegistered(url))
                {
                    return true;
                }

                if (UseRemoteConfigPolicy)
                {
                    return IsMatchToRemoteConfig(url) || IsMatchToRemoteConfig(hostUri);
                }
                else
                {
                    if (OpenGoogleAdsInExternalBrowser(url) || OpenGoogleAdsInExternalBrowser(hostUri))
                        return true;
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Error while checking if browser should open in external", e);
            }
            return false;
        }


        private static bool AllowForceOpenLinkInExtrnalBrowser(IWebBrowser webBrowser)
        {
            // Desktop-only controls may always open links externally.
            if (webBrowser.Control?.IsDesktopOnly == true)
            {
                return true;
            }

            // A missing control, or an InGameOnly of true or null, blocks this path. Only an
            // explicit false continues.
            if (webBrowser.Control?.InGameOnly != false)
            {
                return false;
            }

            // Past those checks, links open externally unless the overlay is in the foreground. A
            // missing session, service or model counts as not in the foreground.
            return LoginSession.Instance?.OverlayService?.Model?.InForeground != true;

        }

        private static bool OpenGoogleAdsInExternalBrowser(Uri url)
        {
            if (url?.Host == kDoubleClickDomain)
            {
                _logger.LogInfo($"Open Link request for \"{kDoubleClickDomain}\", Opening using default browser");
                return true;
            }

            return false;
        }

        private static bool IsMatchToRemoteConfig(Uri url)
        {
            try
            {
                if (url == null)
                    return false;

                var externalLinkPopups = RemoteConfiguration.RemoteConfiguration.General.ExternalLinkPopups;
                if (externalLinkPopups == null)
                    return false;

                foreach (var elp in externalLinkPopups)
                {
                    bool ok = false;
                    if (!string.IsNullOrEmpty(elp.url) && url.AbsoluteUri.Contains(elp.url))
                        ok = true;

                    if (ok == false && elp.domain == url.Host)
                        ok = true;

                    if (ok)
                    {
                        // A matched entry with a param also needs that text in the URL-decoded
                        // query. If it is absent, the loop moves on to the next entry.
                        if (string.IsNullOrEmpty(elp.param))
                        {
                            return true;
                        }

                        if (HttpUtility.UrlDecode(url.Query).Contains(elp.param))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Error checking if browser should open in external", e);
            }

            return false;
        }

        public static bool IsProtocolRegistered(Uri url)
        {
            try
            {
                if (url == null)
                {
                    return false;
                }

                // Common web and file schemes are excluded, so ordinary links never count as
                // registered protocols.
                if (new[] { "http", "https", "ftp", "file", "mailto" }.Contains(url.Scheme))
                {
                    return false;
                }

                // A key under HKEY_CLASSES_ROOT named after the scheme signals a registered
                // protocol handler. The using block disposes the key.
                using (var protocol = Registry.ClassesRoot.OpenSubKey(url.Scheme))
                {
                    return protocol != null;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
