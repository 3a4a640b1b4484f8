namespace IxneVia.Client.Core.Web.CEF
{
    using System.Text.RegularExpressions;
    using Ixnevia.Cef.Browser.Views;
    using IxneVia.Client.BL;
    using IxneVia.Client.BL.ODKAdapters;
    using IxneVia.Client.CommonUtils.Logging;
    using Xilium.CefGlue;

    /// <summary>
    /// Base class for custom-scheme factories. Create asks CanCreate first and calls the subclass
    /// only when it passes. Browser, frame and request are disposed on every path.
    /// </summary>
    internal abstract class IxneviaCustomSchemeBaseHandlerFactory : CefSchemeHandlerFactory
    {
        #region Private Fields
        private static ILogger _logger = LogHelper.GetLogger();
        #endregion

        #region Protected Fields
        /// <summary>
        /// _webBrwoser is set by CanCreate for InternalCreate to read. _isRestricted becomes true
        /// when a URL matched an externally_connectable pattern.
        /// </summary>
        protected bool _isRestricted;
        protected IWebBrowser _webBrwoser;
        #endregion

        #region Protected Methods
        protected abstract CefResourceHandler InternalCreate(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);

        /// <summary>
        /// Checks run in this order. With no frame URL, the browser decides. Ixnevia schemes pass
        /// outright. After that, an externally connectable iframe, a devtools view, or about:blank
        /// opening an extension URL passes. Any exception is logged and the request is denied.
        /// </summary>
        protected bool CanCreate(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            try
            {
                _webBrwoser = null;
                _isRestricted = false;
                string path = frame?.Url;

                if (path == null)
                {
                    return BrowserCanNavigateToIxneviaScheme(browser, frame, request);
                }

                if (!System.Uri.TryCreate(path, System.UriKind.RelativeOrAbsolute, out var uri))
                {
                    return false;
                }

                if (uri == null)
                {
                    return BrowserCanNavigateToIxneviaScheme(browser, frame, request);
                }

                if (IsIxneviaScheme(uri))
                {
                    return true;
                }

                // Set only on this path, after the frame URL was found not to be a ixnevia scheme.
                _webBrwoser = IxneviaCefClient.GetWebBrowser(browser, out _);

                if (IsIframeExternallyConnectable(path, _webBrwoser, request))
                {
                    return true;
                }

                if (_webBrwoser?.IsDevToolsView == true)
                {
                    return true;
                }

                if (IsNavigateToAboutBlankFromExtension(path, request))
                {
                    return true;
                }
            }
            catch (System.Exception e)
            {
                _logger.LogErrorEx($"error verify '{frame?.Url}' custom scheme validation for: {request.Url}.", e);
            }

            return false;
        }

        /// <summary>
        /// A browser that hosts an extension always passes. Otherwise the main frame URL, or the
        /// view's start URL when there is none, must use a ixnevia scheme. As a last option, if the
        /// subclass allows it, that URL must match the externally_connectable list of the extension
        /// whose UID is the host of the frame or request URL.
        /// </summary>
        protected bool BrowserCanNavigateToIxneviaScheme(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            IWebBrowser webBrowser = IxneviaCefClient.GetWebBrowser(browser, out _);

            if (webBrowser?.Extension != null)
            {
                return true;
            }

            string extraInfoMainFrameUrl = null;

            // The main frame object is disposed as soon as its URL has been read.
            using (var cefMainFrame = browser.GetMainFrame())
            {
                extraInfoMainFrameUrl = cefMainFrame?.Url ?? webBrowser?.StartUrl;
            }

            if (string.IsNullOrEmpty(extraInfoMainFrameUrl))
            {
                return false;
            }

            if (!System.Uri.TryCreate(extraInfoMainFrameUrl, System.UriKind.RelativeOrAbsolute, out var extraMainFrameUri))
            {
                return false;
            }

            if (IsIxneviaScheme(extraMainFrameUri))
            {
                return true;
            }

            if (!AllowAccessFromNoneExtensionWebBrowser)
            {
                return false;
            }

            if (!System.Uri.TryCreate(frame?.Url ?? request.Url ?? string.Empty, System.UriKind.RelativeOrAbsolute, out var uri))
            {
                return false;
            }

            var i_Extension = LoginSession.Instance.ExtensionDataManager.GetExtension(uri.Host);
            return IsUrlMatchExternallyConnectable(extraInfoMainFrameUrl, i_Extension);
        }

        private static bool IsIxneviaScheme(System.Uri url)
        {
            if (url == null)
            {
                return false;
            }

            var scheme = url.Scheme?.ToLower() ?? string.Empty;

            // Only these three schemes count. The scheme is lower-cased first, so "Ixnevia-Store"
            // also matches.
            if (scheme.Equals("ixnevia-extension") ||
                scheme.Equals("ixnevia") ||
                scheme.Equals("ixnevia-store"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An empty URL counts as connectable. In a non-ixnevia browser, the frame URL is matched.
        /// In a ixnevia browser, the request host must equal the extension UID, and the view's
        /// start URL is matched instead.
        /// </summary>
        protected virtual bool IsIframeExternallyConnectable(string url, IWebBrowser webBrwoser, CefRequest request)
        {
            if (string.IsNullOrEmpty(url))
            {
                return true;
            }

            if (webBrwoser == null)
            {
                return false;
            }

            var ext = webBrwoser.Extension as IxneVia.Client.Core.ODKv2.ExtensionWebApp;

            if (ext == null)
            {
                return false;
            }

            if (!webBrwoser.IsIxneviaWebBrowser)
            {
                return IsUrlMatchExternallyConnectable(url, ext?.ExtensionData);
            }
            else if (new System.Uri(request?.Url ?? "").Host != ext.UID)
            {
                return false;
            }

            return IsUrlMatchExternallyConnectable(webBrwoser.StartUrl, ext?.ExtensionData);
        }

        private bool IsUrlMatchExternallyConnectable(string url, Ixnevia.Extensions.IExtensionData extensionData)
        {
            if (extensionData == null || string.IsNullOrEmpty(url))
            {
                return false;
            }

            if (!(extensionData.Data is WebAppSettings settings))
            {
                return false;
            }

            var externallyConnectable = settings.ExternallyConnectable?.Matches;

            if (externallyConnectable == null)
            {
                return false;
            }


            foreach (var regex in externallyConnectable)
            {
                if (Regex.IsMatch(url, ExternallyConnectableToRegex(regex)))
                {
                    // The flag is passed to the file-system handler created next.
                    _isRestricted = true;
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Passes only an about:blank frame inside an extension browser that requests a
        /// ixnevia-extension URL.
        /// </summary>
        private bool IsNavigateToAboutBlankFromExtension(string url, CefRequest request)
        {
            if (_webBrwoser?.Extension == null)
            {
                return false;
            }

            if (url != "about:blank")
            {
                return false;
            }

            if (!System.Uri.TryCreate(request.Url, System.UriKind.RelativeOrAbsolute, out var uri))
            {
                return false;
            }

            if (!uri.Scheme.Equals("ixnevia-extension", System.StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returning null leaves the request without a handler. InternalCreate must not keep
        /// browser, frame or request, because they are disposed in the finally.
        /// </summary>
        protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            try
            {
                if (!CanCreate(browser, frame, request))
                {
                    _logger.LogWarning($"block custom scheme navigation '{request.Url}' from: '{frame?.Url}'");
                    return null;
                }

                return InternalCreate(browser, frame, schemeName, request);
            }
            finally
            {
                browser?.Dispose();
                frame?.Dispose();
                request?.Dispose();
            }
        }
        #endregion

        #region Protected Static Methods
        /// <summary>
        /// A pattern without a path, as manifests list them ("https://*.example.com"), matches every
        /// page of its origin, on any port; an empty host matches any host.
        /// </summary>
        protected static string ExternallyConnectableToRegex(string value)
        {
            int schemeEnd = value.IndexOf("://", System.StringComparison.Ordinal);
            int pathStart = schemeEnd < 0 ? -1 : value.IndexOf('/', schemeEnd + 3);
            string origin = pathStart < 0 ? value : value.Substring(0, pathStart);
            string path = pathStart < 0 ? "(:[0-9]+)?([/?#]|$)" : Regex.Escape(value.Substring(pathStart)).Replace("\\*", ".*") + "$";
            return "^" + Regex.Escape(origin.EndsWith("://") ? origin + "*" : origin).Replace("\\*", "[^/?#]*") + path;
        }
        #endregion

        /// <summary>
        /// Turns on the externally_connectable fallback in BrowserCanNavigateToIxneviaScheme for
        /// browsers that host no extension.
        /// </summary>
        protected abstract bool AllowAccessFromNoneExtensionWebBrowser { get; }
    }
}
