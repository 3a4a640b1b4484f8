using System.Security;
using Ixnevia.Cef.Browser;

namespace IxneVia.Client.Core.Web.CEF
{
    /// <summary>
    /// Hands the browser process's process-model questions over to IxneviaProcessIsolationPolicy.
    /// </summary>
    public class IxneviaBrowserProcessHandler : IxneviaCefBrowserProcessHandler
    {
        [SecuritySafeCritical]
        protected override bool ShouldUseProcessPerSite(string url)
        {
            return IxneviaProcessIsolationPolicy.ShouldUseProcessPerSite(url);
        }

        [SecuritySafeCritical]
        protected override bool DoesSiteRequireDedicatedProcess(
            string effectiveSiteUrl, string originSiteUrl)
        {
            return IxneviaProcessIsolationPolicy.DoesSiteRequireDedicatedProcess(effectiveSiteUrl, originSiteUrl);
        }

        protected override bool DoesSiteRequireDedicatedProcessPerIframe(
            string destinationUrl, string currentSiteUrl)
        {
            return IxneviaProcessIsolationPolicy.DoesSiteRequireDedicatedProcessPerIframe(destinationUrl, currentSiteUrl);
        }
    }
}
