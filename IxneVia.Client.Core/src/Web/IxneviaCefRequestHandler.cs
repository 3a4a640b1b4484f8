namespace IxneVia.Client.Core.Web
{
    using System;
    using System.Linq;
    using Ixnevia.Cef.Browser.Handlers;
    using IxneVia.Client.BL.ODKAdapters;
    using IxneVia.Client.Core.Managers;
    using Xilium.CefGlue;

    /// <summary>
    /// Request handler of IxneviaCefClient: every resource request of its browsers goes through
    /// one IxneviaResourceRequestHandler for the client's app, whose pages send the ad origin as
    /// referrer.
    /// </summary>
    public class IxneviaCefRequestHandler : IxneviaBasicCefRequestHandler
    {
        private const string kExtensionScheme = "ixnevia-extension";
        private readonly IxneviaResourceRequestHandler _resourceRequestHandler;

        public IxneviaCefRequestHandler(IxneviaCefClient client) : base(client)
        {
            var extension = client?.ExtensionWindowDelegate?.Extension;
            var view = client?.MainBrowserView;
            _resourceRequestHandler = new IxneviaResourceRequestHandler(client, view?.IsIxneviaWebBrowser ?? false, extension?.UID,
                extension == null ? null : IxneviaGlobalCORSPolicy.kIxneviaAdOrigin);
        }

        protected override CefResourceRequestHandler GetResourceRequestHandler(CefBrowser browser, CefFrame frame, CefRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return _resourceRequestHandler;
        }

        /// <summary>
        /// A request an app page makes to another host on its own scheme (a protocol-relative
        /// URL such as "//ads.example.com/x.js") is sent with the protocol that the app's
        /// protocol_override_domains gives for that host.
        /// </summary>
        internal static void OverrideProtcolDomain(CefFrame frame, CefRequest request, CefUrlParts originUrlParts, string webAppId)
        {
            if (!(AppCenter.Instance.ExtensionManager.GetExtensionData(webAppId)?.Data is WebAppSettings settings) ||
                settings.ProtocolOverrideDomains == null || settings.ProtocolOverrideDomains.Count == 0)
            {
                return;
            }

            if (!Uri.TryCreate(request.Url, UriKind.Absolute, out var uri) ||
                !uri.Scheme.Equals(kExtensionScheme, StringComparison.OrdinalIgnoreCase) ||
                uri.Host.Equals(webAppId, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var rule = settings.ProtocolOverrideDomains.FirstOrDefault(x => uri.Host.EndsWith(x.Key, StringComparison.OrdinalIgnoreCase));
            if (rule.Key == null || string.IsNullOrEmpty(rule.Value))
                return;

            request.Url = $"{rule.Value}://{uri.Host}{uri.PathAndQuery}{uri.Fragment}";
        }
    }
}
