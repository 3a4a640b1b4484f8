/*
 * Holds the script-facing API objects for one browser control and the extension it hosts. The
 * constructor fills two static service references from the login session only while they are still
 * null, so every container shares the services the first one found. InitODK binds an extension.
 * With null, it subscribes to address changes so the handler can choose a host from the first
 * ixnevia address. With an extension, it builds the base API, adds the internal and store APIs
 * when permissions allow, and discards any custom extensions object. Dispose releases all of
 * these, and GetWebBrowserExtraInfo describes the bound extension for the browser.
 */
using IxneVia.Client.Core.ODKv2.Permissions;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls;
using Ixnevia.Extensions;
using Ixnevia.Video;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.ODK.Common.ODKv2API;
using System;
using System.Collections.Generic;

namespace IxneVia.Client.Core.ODKv2
{
    public class IxneviaApiContainer : IIxneviaApiContainer, IDisposable
    {
        private Extension _extension;
        private readonly IWebBrowserControl _owner;
        private IxneviaAPI _ixneviaAPI;
        private IxneviaExtensions _ixneviaExtensions;
        /// <summary>
        /// Static, so shared by all containers; assigned once by the first constructor to run.
        /// </summary>
        private static IExtensionDataService _extensionDataService;
        private static IExtensionsService _extensionsService;
        
        public IxneviaApiContainer(IWebBrowserControl owner, Extension extension)
        {
            _owner = owner;
            _extension = extension;
            // Because of ??, a later LoginSession value is ignored once these fields are set.
            _extensionDataService = _extensionDataService ?? LoginSession.Instance.ExtensionDataManager;
            _extensionsService = _extensionsService ?? LoginSession.Instance.ExtensionsService;
        }

        internal IxneviaAPI IxneviaApi => _ixneviaAPI;
        public bool HasInternalApi => IxneviaInternal != null;
        public IxneviaInternalApi IxneviaInternal { get; internal set; }

        internal IExtensionDataService ExtensionDataService => _extensionDataService;
        internal IExtensionsService ExtensionsService => _extensionsService;
        public bool HasStoreApi => IxneviaStoreAPI != null;
        public Store.IxneviaStoreApi IxneviaStoreAPI { get; internal set; }

        public void InitODK(Extension extension, string url, CreateWindowData windowData)
        {
            // Rebinding is allowed only to the same extension or from an unbound state; passing
            // null after an extension is bound also throws here.
            if (_extension != extension && _extension != null)
                throw new Exception("Control already initialized with different extension");

            _extension = extension;
            // The start URL is recorded on both branches, so an unbound container still loads the
            // given page.
            _owner.StartUrl = url;
            // With no extension, the container watches navigation and picks what to create from
            // the first ixnevia address.
            if (extension == null)
            {
                WebBrowser.AddressChanging += WebBrowser_AddressChangin;
                return;
            }

            // Removes a subscription left by an earlier null call; removing a handler that was
            // never added has no effect.
            WebBrowser.AddressChanging -= WebBrowser_AddressChangin;

            // Order matters: the store API receives the base API instance, so the base API must
            // exist before the store API is built.
            if (ApiPermissionsHelper.AllowIxneviaInternalApi(extension.ExtensionData))
                IxneviaInternal = new IxneviaInternalApi(WebBrowser, extension, _extensionDataService, _extensionsService);

            var ixneviaAPI = new IxneviaAPI(WebBrowser, extension);
            _ixneviaAPI = ixneviaAPI;
            if (ApiPermissionsHelper.AllowIxneviaStoreApi(extension.ExtensionData))
                IxneviaStoreAPI = new Store.IxneviaStoreApi(WebBrowser, extension, ixneviaAPI);

            // Any custom extensions object created by the address handler while unbound is
            // released now that a real extension owns the browser.
            DisposeCustomAPI();
            WebBrowser.ExcludedApis = _ixneviaAPI.ExcludedApis;
        }

        private void WebBrowser_AddressChangin(object sender, AddressChangedEventArgs e)
        {
            if (_ixneviaExtensions != null)
            {
                ((IWebBrowser)sender).AddressChanging -= WebBrowser_AddressChangin;
                return;
            }
            try
            {

                // new Uri throws on relative or malformed addresses; the empty catch swallows
                // that, so the event is ignored and the subscription stays.
                var uri = new Uri(e.Address);
                // The packages address gets a PackagesPageHostDummy as extension unless one is
                // already set; any other ixnevia scheme gets the custom extensions object.
                if (uri.AbsoluteUri.Contains("ixnevia://packages"))
                {
                    _extension = _extension ?? new PackagesPageHostDummy(WebBrowser, this);
                }
                else if(uri.Scheme.ToLower() == "ixnevia")
                    _ixneviaExtensions =
                        new IxneviaExtensions(WebBrowser, null, null, null);
            }
            catch
            {
                
            }
            finally
            {
                
                // The handler detaches only after a custom extensions object exists, even if the
                // try body threw after creating it.
                if (_ixneviaExtensions != null)
                    ((IWebBrowser)sender).AddressChanging -= WebBrowser_AddressChangin;

            }
        }

        /// <summary>
        /// Resolved through the owner on every access, so it always reflects the owner's current
        /// browser.
        /// </summary>
        private IWebBrowser WebBrowser => _owner.WebBrowser;

        private void DisposeCustomAPI()
        {
            if (_ixneviaExtensions != null)
            {
                _ixneviaExtensions.Dispose();
                _ixneviaExtensions = null;
            }
        }

        /// <summary>
        /// Every member is null-checked and then nulled, so a second Dispose does nothing further.
        /// </summary>
        public void Dispose()
        {
            if(WebBrowser != null)
                WebBrowser.AddressChanging -= WebBrowser_AddressChangin;
            _ixneviaAPI?.Dispose();
            _ixneviaAPI = null;
            IxneviaStoreAPI?.Dispose();
            IxneviaStoreAPI = null;
            IxneviaInternal?.Dispose();
            IxneviaInternal = null;
            DisposeCustomAPI();
            _extension = null;
        }

        IIxneviaAPI IIxneviaApiContainer.IxneviaApi => _ixneviaAPI;

        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Returns null while no extension or extension data is bound; otherwise it returns a fresh
        /// dictionary each call.
        /// </summary>
        public Dictionary<string, object> GetWebBrowserExtraInfo()
        {
            // Reads as: no extension, or no extension data.
            if (_extension == null || _extension.ExtensionData == null)
                return null;

            var extension_value_dict = new Dictionary<string, object>();
            var ovInternalAPISupported = HasInternalApi;
            // The flag is true if the internal API was already built, or if the permissions would
            // allow it even before InitODK ran.
            ovInternalAPISupported |= ApiPermissionsHelper.AllowIxneviaInternalApi(_extension.ExtensionData);
            extension_value_dict["permissions"] = _extension.ExtensionData.Permissions;
            extension_value_dict["uid"] = _extension.ExtensionData.UID;
            extension_value_dict["ow-enable-features"] = ExtensionWebAppUtils.GetFeatureFlags(_extension);
            extension_value_dict["is-main-window"] = _owner.WebBrowser.IsExtensionMainView;
            // Stored as 1 or 0 rather than a bool.
            extension_value_dict["internal-api"] = ovInternalAPISupported ? 1 : 0;
            try
            {
                // Reading the window name can throw; the key is then present with a null value.
                extension_value_dict["window-name"] = _owner.WebBrowser.WindowName;
            }
            catch
            {
                extension_value_dict["window-name"] = null;
            }
            
            // The key is added only for unpacked extensions and is absent otherwise, not false.
            if(_extension.ExtensionData.IsUnpacked)
                extension_value_dict["enable-localhost"] = true;
            extension_value_dict["ow-runtime-dir"] = PathUtils.SafeGetIxneviaRuntimeDirectory();
            extension_value_dict["ow-runtime-dir-with-version"] = PathUtils.SafeGetIxneviaRuntimeDirectoryWithVersion();
            // Null when no video service is registered.
            extension_value_dict["obs-runtime-dir"] = VideoServiceProvider.Instance.Service?.GetObsDirPath();
            extension_value_dict["video-folder"] = ExtensionUtils.GetExtensionVideosFolder(_extension);
            extension_value_dict["screenshot-folder"] = ExtensionUtils.GetExtensionPicturesFolder(_extension);
            extension_value_dict["appdata-folder"] = ExtensionUtils.GetExtensionAppDataFolder(_extension.UID);
            return extension_value_dict;
        }
    }
}
