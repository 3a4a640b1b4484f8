namespace IxneVia.Client.Core.Web
{
    using System;
    using Ixnevia.Cef.Browser.Handlers;
    using IxneVia.BL.Interfaces.Enums;
    using IxneVia.Client.BL.ODKAdapters;
    using IxneVia.Client.CommonUtils.Logging;
    using IxneVia.Client.CommonUtils.Web;
    using IxneVia.Client.Core.Managers;
    using IxneVia.Client.Core.Web.CEF;
    using Xilium.CefGlue;

    /// <summary>
    /// Life-span handler of IxneviaCefClient: a popup that the external-browser policy sends out
    /// opens in the system's browser and no client window opens for it; other popups go as the
    /// basic handler lets them.
    /// </summary>
    public class IxneviaCefLifeSpanHandler : IxneviaBasicCefLifeSpanHandler
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private readonly IxneviaCefClient _client;

        public IxneviaCefLifeSpanHandler(IxneviaCefClient client) : base(client)
        {
            _client = client;
        }

        /// <summary>
        /// Opens the link in the system's browser when the app's settings force the user's own
        /// browser (force_browser "User"); true when it did.
        /// </summary>
        public static bool OpenUrlInExternalBrowser(string appId, string url)
        {
            if (string.IsNullOrEmpty(appId))
                return false;

            var settings = AppCenter.Instance.ExtensionManager.GetExtensionData(appId)?.Data as WebAppSettings;
            if (settings?.ForceBrowser != eOpenLinksInBrowser.User)
                return false;

            s_Logger.LogInfo($"'{appId}' opens '{url}' in the system's browser");
            return WebUtils.OpenUrlInDefaultBrowser(url);
        }

        protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, int popupId, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess)
        {
            try
            {
                var view = _client.GetBrowserView(browser) ?? _client.MainBrowserView;
                if (view != null && ExternalBrowserPopupPolicy.ForceOpenPopupInExternalBrowser(view, frame?.Url, targetUrl))
                {
                    WebUtils.OpenUrlInDefaultBrowser(targetUrl);
                    return true;
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("external popup check failed: " + targetUrl, ex);
            }

            return base.OnBeforePopup(browser, frame, popupId, targetUrl, targetFrameName, targetDisposition, userGesture, popupFeatures, windowInfo, ref client, settings, ref extraInfo, ref noJavascriptAccess);
        }
    }
}
