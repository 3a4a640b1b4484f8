/*
 * Filters and rewrites resource requests before they load in a browser or extension window.
 * OnBeforeResourceLoad runs its steps in order: cancel disallowed local file loads, apply the
 * global resource rules, report local video loads, rewrite the protocol domain for a known app,
 * cancel blocked top-frame navigations, replace the referrer and Origin when a referrer was given,
 * and finally swap the User-Agent for web apps. Any exception in that pipeline lets the request
 * continue.
 */
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Handlers;
using IxneVia.Client.Core.Web.CEF.GlobalResourceRules;
using System;
using System.Linq;
using Xilium.CefGlue;
using ODKA = IxneVia.Client.BL.ODKAdapters;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.BL.Managers.Media;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.BL.ODKAdapters;
using System.Text.RegularExpressions;

namespace IxneVia.Client.Core.Web
{
    class IxneviaResourceRequestHandler : IxneviaBasicResourceRequestHandler
    {
        #region const
        /// <summary>
        /// A top navigation within this many milliseconds of the last mouse button release counts
        /// as user-started.
        /// </summary>
        public const int kPopupBlockerMouseClicktimeout = 250;
        private const string kHttpHeaderOriginKey = "Origin";
        #endregion
        #region data
        private static readonly ILogger _logger = LogHelper.GetLogger(false);
        private readonly bool _isOwBrowser;
        private readonly string _webAppId;
        private readonly string _referrer;
        private readonly string _appVersion;
        private readonly IGlobalResourceRuleService _ruleService;
        #endregion
        #region ctor
        public IxneviaResourceRequestHandler(IxneviaCefClient client, bool isBrowser, string webAppId, string referrer, IGlobalResourceRuleService ruleService = null) : base(client)
        {
            _isOwBrowser = isBrowser;
            _referrer = referrer;
            // With no explicit id the extension UID is used, and it may stay null. A null id skips
            // the protocol rewrite and makes WindowId empty.
            _webAppId = webAppId ?? client?.ExtensionWindowDelegate?.Extension?.UID;
            _appVersion = client?.ExtensionWindowDelegate?.Extension?.Version?.ToString() ?? string.Empty;
            // Without an injected service, the factory's shared service is used.
            _ruleService = ruleService ?? GlobalResourceRuleServiceFactory.Instance.Service;
        }
        #endregion
        private IxneviaCefClient OWCefClient => (IxneviaCefClient)_client;

        private IxneviaCefClient CefExttensionClient => _client as IxneviaCefClient;

        protected static ODKv2.ODKv2ExtensionManager ExtensionManager => Managers.AppCenter.Instance.ExtensionManager;

        /// <summary>
        /// Returns true when a request must be cancelled. Network schemes pass; file URLs pass only
        /// for file or ixnevia pages, whitelisted URLs, or media in an accessible folder.
        /// </summary>
        protected bool BlockFileResource(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            try
            {
                var view = OWCefClient.MainBrowserView;

                // Local file access on the view overrides every other check.
                if (view?.AllowLocalFileAccess ?? false) return false;
                if (view == null)  return true; //block all for partial user interface
                // A relative or malformed URL makes the Uri constructor throw, and the catch then
                // blocks only requests that start with "file:".
                var requestUrl = new Uri(request.Url);
                if (requestUrl.Scheme != "file") return false; //allow all network resources  (http s ws...)

                // A main-frame load whose page is itself a file or ixnevia page is allowed.
                if (frame.IsMain || request.ResourceType == CefResourceType.MainFrame)
                {
                    if (Uri.TryCreate(frame.Url, UriKind.Absolute, out var frameUrl) &&
                        (frameUrl.Scheme == "file" || frameUrl.Scheme == "ixnevia")) return false;
                }


                // For a view without an extension, a top-level navigation whose own URL is file or
                // ixnevia is allowed.
                if (view.Extension == null)
                {
                    var requestingOrigin = new Uri(request.Url);
                    if (frame.IsMain && request.ResourceType == CefResourceType.MainFrame)
                    {
                        if (requestingOrigin.Scheme == "file" || requestingOrigin.Scheme == "ixnevia") return false;
                    }
                }
                // The first request seen after the browse event is allowed and whitelisted, so
                // later loads of the same URL pass the check that follows.
                if (OWCefClient.AllowFileRequest(request.Identifier)) //Check if we got onBeforeBrowser event
                {
                    OWCefClient.AddFileRequestToWhiteList(request.Url);
                    return false; //don't block the first network resource request
                }
                if (OWCefClient.AllowFileUrl(request.Url)) return false;
                // The parse result is ignored. A null uri makes IsLocalVideoRequest throw
                // internally and return false.
                CefRuntime.ParseUrl(request.Url ?? string.Empty, out var uri);
                var webAppName = ExtensionManager.GetExtensionData(_webAppId)?.DisplayName;
                // A local .mp4 is allowed only when the media folder is accessible to this app id
                // and display name.
                if (IsLocalVideoRequest(uri) &&
                    DiskMediaExtensionAccessor.IsMediaFolderExtensionAccessible(request.Url, _webAppId, webAppName))
                    return false;
                

                return true;
            }
            catch
            {
                // When parsing fails, only file URLs are blocked.
                return IsFileUrl(request);
            }
        }

        private static bool IsFileUrl(CefRequest request)
        {
            try
            {
                return request?.Url?.TrimStart().StartsWith("file:", StringComparison.OrdinalIgnoreCase) ?? false;
            }
            catch
            {
                // An unexpected exception is treated as a file URL, which makes the caller block
                // the request.
                return true;
            }
        }

        static bool IsLocalVideoRequest(CefUrlParts requestUrl)
        {
           
            try
            {
                if (!requestUrl.Path.EndsWith(".mp4")) return false;//Check if extension
                if (requestUrl.Scheme == "http" || requestUrl.Scheme == "https") return false;
                return true;
            }
            catch
            {

            }
            return false;
        }
        protected override CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefCallback callback)
        {
            try
            {
                if (BlockFileResource(browser, frame, request))
                {
                    return CefReturnValue.Cancel;
                }

                CefUrlParts originUrlParts = null;
                // An empty frame URL leaves originUrlParts null for the rules and the protocol
                // rewrite.
                if (!string.IsNullOrEmpty(frame.Url))
                    CefRuntime.ParseUrl(frame.Url, out originUrlParts);
                CefRuntime.ParseUrl(request.Url ?? string.Empty, out var requestUrl);

                var rulsResult = ApplyGlobalRules(browser, frame, request, originUrlParts, requestUrl);
                // Only MoveNext lets the rest of the pipeline run; the other two results end it at
                // once.
                switch (rulsResult)
                {
                    case ResourceRuleResult.Cancal: return CefReturnValue.Cancel;
                    case ResourceRuleResult.Continue: return CefReturnValue.Continue;
                    case ResourceRuleResult.MoveNext:
                        break;
                }


                // This only sends a notification and does not change whether the request loads.
                if ((OWCefClient?.ShouldNotifyVideoLoaded ?? false) && IsLocalVideoRequest(requestUrl))
                {
                    OWCefClient.NotifyLocalVideoLoaded();
                }

                if (_webAppId != null)
                {
                    IxneviaCefRequestHandler.OverrideProtcolDomain(frame, request, originUrlParts, _webAppId);
                }

                if (BlockRequest(browser, frame, request))
                {
                    return CefReturnValue.Cancel;
                }

                // Referrer and Origin rewriting happens only when the handler was created with a
                // referrer.
                if (!string.IsNullOrEmpty(_referrer))
                {
                    var requestingOrigin = request.ReferrerURL;
                    // A referrer from an ixnevia-extension page is always replaced, while other
                    // referrers are replaced only for domains configured to force it.
                    if (!string.IsNullOrEmpty(requestingOrigin) && requestingOrigin.StartsWith("ixnevia-extension"))
                    {
                        request.SetReferrer(_referrer, request.ReferrerPolicy);
                    }
                    else
                    {
                        HandleForceReferrer(request, requestUrl);
                    }

                    var origin = request.GetHeaderByName(kHttpHeaderOriginKey);
                    if (origin != null)
                    {
                        // An opaque "null" Origin or an ixnevia-extension Origin is overwritten
                        // with the referrer, and any other Origin is kept.
                        if (origin.StartsWith("ixnevia-extension") || origin == "null")
                        {
                            request.SetHeaderByName(kHttpHeaderOriginKey, _referrer, true);
                        }

                    }
                }
                // The User-Agent is swapped only for web app extensions and only when a non-empty
                // agent comes back.
                var webAppContainer = OWCefClient.MainBrowserView?.Extension as IxneVia.Client.Core.ODKv2.ExtensionWebApp;
                if (webAppContainer !=  null)
                {
                    if (webAppContainer.OverrideCustomAgent(request.Url, requestUrl, out var newAgent))
                    {
                        if (!string.IsNullOrEmpty(newAgent))
                        {
                            request.SetHeaderByName("User-Agent", newAgent, true);
                            return CefReturnValue.Continue;

                        }
                    }
                }
                return CefReturnValue.Continue;

            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"OnBeforeResourceLoad error [{request.Url}]", ex);
            }
            // Reached only after an exception, so failures never cancel the request.
            return CefReturnValue.Continue;
        }

        private void HandleForceReferrer(CefRequest request, CefUrlParts requestUrl)
        {
            try
            {
                if (ExtensionManager.GetExtensionData(_webAppId)?.Data is ODKA.WebAppSettings settings)
                {
                    // A rule matches on an exact host or on its regex against the full URL. A
                    // missing list gives null, and null compared with true is false.
                    bool isForceReferrer = settings.RequestReferrerForce?.Any((config) => config.Domain == requestUrl.Host || (config.Regex?.IsMatch(requestUrl.Spec) ?? false)) == true;
                    if (isForceReferrer)
                    {
                        request.SetReferrer(_referrer, request.ReferrerPolicy);
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.LogErrorEx("Failed to force referrer", ex);
            }
        }

        private ResourceRuleResult ApplyGlobalRules(CefBrowser browser, CefFrame frame, CefRequest request, CefUrlParts frameUrl, CefUrlParts requestUrl)
        {
            var reqInfo = new RequestInfo()
            {
                Browser = browser,
                Frame = frame,
                FrameUrl = frameUrl,
                RequestUrl = requestUrl,
                Request = request,
                UID = this._webAppId,
                Window = WindowId(browser),
                IsOWBrowser = _isOwBrowser,
                AppVersion = _appVersion,
            };

            // Without a rule service, the request passes to the rest of the pipeline.
            return this._ruleService?.OnBeforeResourceLoad(reqInfo) ?? ResourceRuleResult.MoveNext;
        }

        /// <summary>
        /// True cancels a top-frame navigation. Other extensions' ixnevia-extension hosts go to
        /// HandleBlockUrl with the external-browser step skipped; other URLs open externally unless
        /// allowed.
        /// </summary>
        private bool BlockRequest(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            try
            {
                var webBrowserView = _client.MainBrowserView;
                // If the client has no main view, every request reaching this point is cancelled.
                if (webBrowserView == null) return true;//block all for partial user interface
                if (!webBrowserView.BlockTopWindowNavigation) return false;

                // Only main-frame requests in the top frame are considered; subframes and the
                // browser window pass.
                if (request.ResourceType != CefResourceType.MainFrame  ) return false; // block top window and frame navigations
                if (!frame.IsMain || _isOwBrowser) return false;//ex: IF - extension that redirect to original url in game -> original,real url ixnevia schema should load

                var uri = new Uri(request.Url);
                if (uri.Scheme.Equals("ixnevia-extension", StringComparison.OrdinalIgnoreCase))
                {
                    // Another extension's host is blocked and handed on without trying the
                    // external browser, while this app's own host passes.
                    if (uri.Host != _webAppId)
                    {
                        HandleBlockUrl(request, frame, true);
                        return true;
                    }
                    return false;

                }else if (uri.Scheme.Equals("ixnevia", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                // The start URL is compared as an exact string.
                if (webBrowserView.StartUrl == request.Url) return false;
                var browserControl = webBrowserView.Control;
                if (webBrowserView.BlockPopups && browserControl != null)
                {
                    // Example: a mouse release 300 ms ago exceeds 250, so the navigation is
                    // cancelled without opening it elsewhere. A release 100 ms ago continues to
                    // the checks below, which may still block the navigation and open it
                    // externally.
                    if ((DateTime.Now - browserControl.LastMouseButtonUp).TotalMilliseconds > kPopupBlockerMouseClicktimeout)
                    {
                        _logger.LogInfo($"Block top window '{_webAppId}' navigation to '{request.Url}', frameUrl: {frame.Url}'");
                        return true;
                    }
                    if (LogHelper.LogVerboseEnabled)
                    {
                        _logger.LogVerbose($"Skip Block top window '{_webAppId}' navigation to '{request.Url}', frameUrl: {frame.Url}' (Mouse interval)");
                    }
                }

                if (_client is IxneviaExtensionWindowCefClient extClient)
                {
                    var webAppContainer = extClient.ExtensionWindowDelegate;
                    if (webAppContainer != null) //if app container
                    {
                        // A navigation to the extension's debug URL is let through.
                        if (webAppContainer.UnBlockRequest(request.Url))
                        {
                            if (LogHelper.LogVerboseEnabled)
                            {
                                _logger.LogVerbose($"Skip Block top window '{_webAppId}' navigation to '{request.Url}', frameUrl: {frame.Url}' (Unblock request)");
                            }
                            return false;
                        }
                    }
                }
                HandleBlockUrl(request, frame);
                return true;
            }
            catch
            {
                // An exception lets the navigation proceed.
                return false;
            }
        }

        private void HandleBlockUrl(CefRequest request, CefFrame frame, bool ixneviaschem = false)
        {
            try
            {
                _logger.LogInfo($"Block top window '{_webAppId}' navigation to '{request.Url}', frameUrl: {frame.Url} - open in browser'");
                // A ixnevia-extension URL skips the external browser and is handed straight to
                // ActionBrowseToUri.
                if (!ixneviaschem &&  IxneviaCefLifeSpanHandler.OpenUrlInExternalBrowser(_webAppId,request.Url)) return;
                // Also reached when OpenUrlInExternalBrowser returns false.
                new ActionBrowseToUri() { URL = request.Url }.InvokeManual();
            }
            catch
            {

            }
        }

        private string WindowId(CefBrowser browser)
        {
            // Without an app id the window id is empty, even when a main view exists.
            if (string.IsNullOrEmpty(_webAppId)) return string.Empty;
            return OWCefClient?.MainBrowserView?.WindowName ?? string.Empty;
        }

    }
}
