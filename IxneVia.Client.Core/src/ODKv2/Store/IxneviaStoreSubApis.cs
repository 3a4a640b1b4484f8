using Ixnevia.Cef.Browser.Views;
using IxneVia.BL.Interfaces.Service;
using Ixnevia.Extensions;

namespace IxneVia.Client.Core.ODKv2.Store
{
    /// <summary>
    /// "IxneviaStore.window": the store's own window.
    /// </summary>
    public class ZenvinoStoreWindowApi : ODKv2APILocalHelper, ODKv2API.IStoreWindowApi
    {
        private readonly ODKv2API.IIxneviaWindows m_Windows;

        public ZenvinoStoreWindowApi(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent, ODKv2API.IIxneviaWindows i_Windows)
            : base(i_BrowserView, i_Extension, parent)
        {
            m_Windows = i_Windows;
        }

        protected override string Name => "window";

        /// <summary>
        /// Closes the store window.
        /// </summary>
        public void close()
        {
            Windows.IODKWindow window = (m_Windows as IxneviaWindows)?.GetCurrentWindow();
            window?.Dispatcher.BeginInvoke(new System.Action(window.CloseWindow));
        }
    }

    /// <summary>
    /// "IxneviaStore.apps": the installed apps and the install of one, as the dock's store API
    /// (IDockAppsAPI) offers them, through the store's handlers; the callback comes last, as in
    /// the store's games APIs.
    /// </summary>
    public class IxneviaStoreAppsApi : ODKv2APILocalHelper, ODKv2API.IStoreAppsApi
    {
        public IxneviaStoreAppsApi(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
        }

        protected override string Name => "apps";

        public void getLocalApps(AppType appType, ODKv2API.JSFunctionDescriptor callback)
        {
            Handlers.StoreApiLocalAppsHandler.getLocalAppsAsync(new Handlers.StoreApiLocalAppsHandler.CallData { appType = appType, callback = callback });
        }

        public void getLocalApp(string uid, ODKv2API.JSFunctionDescriptor callback)
        {
            Handlers.StoreApiLocalAppsHandler.getLocalAppAsync(new Handlers.StoreApiLocalAppsHandler.CallData { uid = uid, callback = callback });
        }

        public void installApp(string uid, AppType appType, ODKv2API.JSFunctionDescriptor callback)
        {
            new Handlers.StoreApiInstallAppHandler(callback).Run(uid, appType);
        }
    }

    /// <summary>
    /// "IxneviaStore.skins": skins are apps, handled through the apps API.
    /// </summary>
    public class IxneviaStoreSkinsApi : ODKv2APILocalHelper, ODKv2API.IStoreSkinsApi
    {
        public IxneviaStoreSkinsApi(IWebBrowser i_BrowserView, IExtension i_Extension, IxneviaStoreAppsApi i_Apps, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
        }

        protected override string Name => "skins";
    }

    /// <summary>
    /// "IxneviaStore.login".
    /// </summary>
    public class IxneviaStoreLoginApi : ODKv2APILocalHelper, ODKv2API.IStoreLoginApi
    {
        public IxneviaStoreLoginApi(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
        }

        protected override string Name => "login";
    }

    /// <summary>
    /// "IxneviaStore.subscriptions".
    /// </summary>
    public class IxneviaStoreSubscriptionsApi : ODKv2APILocalHelper, ODKv2API.IStoreSubscriptionsApi
    {
        public IxneviaStoreSubscriptionsApi(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
        }

        protected override string Name => "subscriptions";
    }
}
