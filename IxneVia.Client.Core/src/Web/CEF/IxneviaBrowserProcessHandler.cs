/*
 * Registers the program's scheme handler factories and cross-origin allow-list once the CEF
 * context is up, and answers CEF's three process-model queries by static calls into
 * IxneviaProcessIsolationPolicy, keeping no state of its own.
 */
using System.Security;
using Ixnevia.Cef.Browser;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web.CEF
{
    /// <summary>
    /// Hands the browser process's process-model questions over to IxneviaProcessIsolationPolicy.
    /// </summary>
    public class IxneviaBrowserProcessHandler : IxneviaCefBrowserProcessHandler
    {
        /// <summary>
        /// Once CEF runs, the program's schemes get their handler factories and the
        /// program's origins their cross-origin allow-list.
        /// </summary>
        protected override void OnContextInitialized()
        {
            base.OnContextInitialized();
            // A null domain name applies each factory to its whole scheme rather than to one host.
            CefRuntime.RegisterSchemeHandlerFactory("ixnevia", null, new IxneviaSchemeHandlerFactory());
            CefRuntime.RegisterSchemeHandlerFactory("ixnevia-extension", null, new IxneviaExtensionSchemeHandlerFactory());
            CefRuntime.RegisterSchemeHandlerFactory("ixnevia-fs", null, new IxneviaFileSystemSchemeHandlerFactory());
            CefRuntime.RegisterSchemeHandlerFactory("folder", null, new IxneviaFolderSchemeHandlerFactory());
            CefRuntime.RegisterSchemeHandlerFactory("ts3server", null, new IxneviaTeamSpeak3SchemeHandlerFactory());
            IxneviaSpecialSchemeHandlerFactory.RegisterSpecialSchemes();
            IxneviaGlobalCORSPolicy.RegisterIxneviaGlobalExternallyConnectable();
        }

        [SecuritySafeCritical]
        protected override bool ShouldUseProcessPerSite(string url)
        {
            // True only for ixnevia-extension URLs; null, empty or unparsable URLs give false.
            return IxneviaProcessIsolationPolicy.ShouldUseProcessPerSite(url);
        }

        [SecuritySafeCritical]
        protected override bool DoesSiteRequireDedicatedProcess(
            string effectiveSiteUrl, string originSiteUrl)
        {
            // True only for a non-app site embedded by an app origin whose isolation policy is
            // enabled and matches the site; any error gives false.
            return IxneviaProcessIsolationPolicy.DoesSiteRequireDedicatedProcess(effectiveSiteUrl, originSiteUrl);
        }

        protected override bool DoesSiteRequireDedicatedProcessPerIframe(
            string destinationUrl, string currentSiteUrl)
        {
            // True only when the ad-container feature flag is on, the current site is an app page,
            // and the destination contains the ads origin.
            return IxneviaProcessIsolationPolicy.DoesSiteRequireDedicatedProcessPerIframe(destinationUrl, currentSiteUrl);
        }
    }
}
