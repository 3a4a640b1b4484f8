using System;
using Ixnevia.Extensions;
using Ixnevia.Cef.Browser.Handlers;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.Core.ODKv2;

namespace IxneVia.Client.Core.Web
{

    class CefExtensionWindowDelegate : ICefClientExtensionWindowDelegate
    {
        private readonly IWebBrowserControl _window;
        private readonly Extension _extension;
        private readonly string _overrideDebugUrl;
        #region ctor
        internal CefExtensionWindowDelegate(IWebBrowserControl window, Extension extension, string debugUrl)
        {
            _window = window;
            _extension = extension;
            _overrideDebugUrl = debugUrl;
        }
        #endregion
        public bool HandleResponse(string originUrl, out string redirectUrl)
        {
            // Set first so that every false return, including the catch, leaves the out value
            // null.
            redirectUrl = null;
            try
            {
                if (!_extension.ExtensionData.IsUnpacked) return false;
                if (string.IsNullOrEmpty(_overrideDebugUrl)) return false;
                if (originUrl != _window.WebBrowser.StartUrl) return false;
                string uri = _overrideDebugUrl;
                if (!ValidateOverrideUrl(ref uri)) return false;
                redirectUrl = uri;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool UnBlockRequest(string requestUrl)
        {
            // This path checks for a null extension, while HandleResponse relies on its catch
            // instead.
            if (_extension == null || !_extension.ExtensionData.IsUnpacked)  return false;
            if (string.IsNullOrEmpty(_overrideDebugUrl)) return false;
            return requestUrl.Contains(_overrideDebugUrl);
        }

        private static bool ValidateOverrideUrl(ref string redirectUrl)
        {
            if (string.IsNullOrEmpty(redirectUrl)) return false;
            if (!redirectUrl.StartsWith("http://") && !redirectUrl.StartsWith("https://"))
            {
                redirectUrl = "http://" + redirectUrl;
            }
            // A malformed URL makes the Uri constructor throw, and HandleResponse's catch turns
            // that into false.
            Uri uri = new Uri(redirectUrl);
            string host = uri.Host.ToLower();
            if (host != "localhost" && host != "127.0.0.1") return false;
            return true;
        }

        public IExtensionData ExtensionData { get { return _extension.ExtensionData; } }

        public IExtension Extension { get { return _extension; } }
    }
}
