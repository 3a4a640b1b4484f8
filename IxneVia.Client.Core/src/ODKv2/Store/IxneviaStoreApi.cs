/*
 * Exposes the native side of the store page's JavaScript API. Window, apps, skins, games, game
 * settings, login and subscriptions calls are delegated to sub-API objects built in the
 * constructor. This class itself handles dock control, clipboard, settings and registry lookups,
 * analytics, URL routing and navigation. On construction it reads whether the store's first-run
 * experience has been seen, and it subscribes to the store adapter's show and close requests and
 * to the dock window's visibility change; Dispose removes those subscriptions. Navigation
 * requests, whether pending when the page reports ready or arriving later from the adapter, reach
 * the page as the onNavigateToSectionRequired event. Utils reads single values from the XML
 * settings pages in the app data Settings folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Xml;
using Microsoft.Win32;
using Ixnevia.Extensions;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Managers.FirstRun;
using IxneVia.Client.Core.ODKv2.Store.Handlers;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers;
using IxneVia.Client.Core.Windows.Dock;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils.Privacy;
using IxneVia.Client.CommonUtils.SharedFramework;
using Ixnevia.Cef.Browser.Views;


namespace IxneVia.Client.Core.ODKv2.Store
{
    public class IxneviaStoreApi : ODKv2APILocalHelper, ODKv2API.IStoreApi
    {
        /// <summary>
        /// Generic-settings key that holds "True" once the page has asked whether this is the first
        /// store run.
        /// </summary>
        private static readonly string          kStoreFtueSeen = "store.ftueseen";
        private readonly        ZenvinoStoreWindowApi          m_WindowAPI;
        private readonly        IxneviaStoreAppsApi            m_AppsApi;
        private readonly        IxneviaStoreSkinsApi           m_SkinsApi;
        private readonly        IxneviaStoreGamesApi           m_GamesAPI;
        private readonly        IxneviaStoreGamesSettingsApi   m_GamesSettingsAPI;
        private readonly        IxneviaStoreLoginApi           m_LoginAPI;
        private readonly        IxneviaStoreSubscriptionsApi   m_SubscriptionsAPI;

        /// <summary>
        /// Taken from the IxneviaAPI given to the constructor. Most calls through these use ?. so a
        /// missing member makes the call do nothing.
        /// </summary>
        private readonly        ODKv2API.IIxneviaExtensions    _extensions;
        private readonly        ODKv2API.IIxneviaWindows       _windows;
        private readonly        ODKv2API.IIxneviaUtils         _utils;

        /// <summary>
        /// Fixed at construction; later writes to the stored setting do not change it for this
        /// instance.
        /// </summary>
        private                 bool                            _isFirstRun;

        protected override string Name => "IxneviaStore";

        public string AppId { get; set; }


        /// <summary>
        /// The sub-APIs share this browser view and extension. The skins API also gets the apps
        /// API, and the window API gets the windows API. The first-run flag is read before events
        /// are registered.
        /// </summary>
        public IxneviaStoreApi(Ixnevia.Cef.Browser.Views.IWebBrowser i_BrowserView, Extension i_Extension, IxneviaAPI ixneviaApi) : base(i_BrowserView, i_Extension)
        {
            _extensions = ixneviaApi.extensions;
            _windows = ixneviaApi.windows;
            _utils = ixneviaApi.utils;

            m_WindowAPI         = new ZenvinoStoreWindowApi(i_BrowserView, i_Extension, this, _windows);
            m_AppsApi           = new IxneviaStoreAppsApi(i_BrowserView, i_Extension, this);
            m_SkinsApi          = new IxneviaStoreSkinsApi(i_BrowserView, i_Extension, m_AppsApi, this);
            m_GamesAPI          = new IxneviaStoreGamesApi(i_BrowserView, i_Extension, this);
            m_GamesSettingsAPI  = new IxneviaStoreGamesSettingsApi(i_BrowserView, i_Extension, this);
            m_LoginAPI          = new IxneviaStoreLoginApi(i_BrowserView, i_Extension, this);
            m_SubscriptionsAPI  = new IxneviaStoreSubscriptionsApi(i_BrowserView, i_Extension, this);

            InitIsFirstRun();
            registerEvents();
        }

        private void InitIsFirstRun()
        {
            // A missing or unparseable setting counts as a first run. A stored "False" does as
            // well, and "True" does not.
            if(!bool.TryParse(LoginSession.Instance.SettingsManager.GenericSettings.Get(kStoreFtueSeen), out var ftueSeen))
            {
                _isFirstRun = true;
            }
            else
            {
                _isFirstRun = !ftueSeen;
            }
        }

        private void registerEvents()
        {
            try
            {
                // Adapter events are subscribed on the calling thread, while the dock's
                // IsVisibleChanged subscription is posted to the GUI thread because the dock is a
                // WPF window.
                LoginSession.Instance.IxneviaStoreAdapter.ShowStoreRequested += showStoreRequestedEventHandler;
                LoginSession.Instance.IxneviaStoreAdapter.ShouldCloseStoreUponGameExecution += ShouldCloseStoreUponGameExecutionEventHandler;
                RunOnGUI.RunGUIAsyncWithError(() =>
                {
                    var dock = WindowsManager.Instance.GetWindowInstance<WindowDock>();
                    if (dock != null)
                        dock.IsVisibleChanged += DockVisibilityChangedEventHandler;
                });
            }
            catch (Exception e)
            {
                Logger.LogErrorEx("Can't register to dock events", e);
            }
        }

        private void unregisterEvents()
        {
            try
            {
                // Mirrors registerEvents. The dock handler is removed on the GUI thread, possibly
                // after this method has returned.
                LoginSession.Instance.IxneviaStoreAdapter.ShowStoreRequested -= showStoreRequestedEventHandler;
                LoginSession.Instance.IxneviaStoreAdapter.ShouldCloseStoreUponGameExecution -= ShouldCloseStoreUponGameExecutionEventHandler;
                RunOnGUI.RunGUIAsyncWithError(() =>
                {
                    var dock = WindowsManager.Instance.GetWindowInstance<WindowDock>();
                    if (dock != null)
                        dock.IsVisibleChanged -= DockVisibilityChangedEventHandler;
                });
            }
            catch (Exception e)
            {
                Logger.LogErrorEx("store api unregister events error", e);
            }
        }

        public event EventHandler onIxneviaLanguageChanged;
        public event EventHandler onShowErrorMessage;
        public event EventHandler onDockConnectionStateChanged;
        public event EventHandler onNavigateToSectionRequired;
        public event EventHandler onDockVisibilityChanged;
        public event EventHandler onStoreShown;

        public ODKv2API.IStoreWindowApi     window          => m_WindowAPI;
        public ODKv2API.IStoreAppsApi       apps            => m_AppsApi;
        public ODKv2API.IStoreSkinsApi      skins           => m_SkinsApi;
        public ODKv2API.IStoreGamesApi      games           => m_GamesAPI;
        public ODKv2API.IStoreGamesSettingsApi gamesSettings => m_GamesSettingsAPI;
        public ODKv2API.IStoreLoginApi      login           => m_LoginAPI;
        public ODKv2API.IStoreSubscriptionsApi subscriptions => m_SubscriptionsAPI;

        public string version => "0.300.0.11";

        /// <summary>
        /// The value is kept in StoreGlobals and, when set, also pushed to the page as the "opener"
        /// property.
        /// </summary>
        public string opener
        {
            get { return StoreGlobals.LaunchOrigin; }

            set
            {
                StoreGlobals.LaunchOrigin = value;
                SetProperty("opener", value);
            }
        }

        /// <summary>
        /// Setting it also logs the value and mirrors it to the page property of the same name.
        /// </summary>
        public string launchedWithServerTesting
        {
            get { return StoreGlobals.LaunchedWithServerTesting; }
            set 
            { 
                StoreGlobals.LaunchedWithServerTesting = value;
                Logger.LogInfo("setting IxneviaStore.launchedWithServerTesting = "+value);
                SetProperty("launchedWithServerTesting", value);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the caller until the UI thread runs the delegate at ContextIdle
        /// priority, so the callback fires only after StartShowDock has been called.
        /// </summary>
        public void showDock(ODKv2API.JSFunctionDescriptor callback = null)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                AppCenter.Instance.StartShowDock();
                callback?.Invoke(new { message = "success" });
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Does nothing when no dock window instance exists.
        /// </summary>
        public void hideDock()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                WindowDock dock =
                    WindowsManager.Instance.GetWindowInstance<WindowDock>();

                if (dock != null)
                {
                    dock.HideDock();
                }
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Navigation that was requested before the page was ready is replayed here once and then
        /// deleted, so a later ready call does not navigate again.
        /// </summary>
        public void notifyStoreIsReady()
        {
            ShowStoreEventArgs navigationParams =
                LoginSession.Instance.IxneviaStoreAdapter.GetNavigationParams();

            if (navigationParams != null)
            {
                NavigateToSection(navigationParams);
                LoginSession.Instance.IxneviaStoreAdapter.DeleteNavigationParams();
            }
        }

        /// <summary>
        /// Replies "success" even when the dock is missing or reading it fails, and visibility is
        /// then false. The reply key is spelled "visibile".
        /// </summary>
        public void getDockVisibilityStatus(ODKv2API.JSFunctionDescriptor callback)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                bool visibility = false;

                try
                {
                    WindowDock dock = WindowsManager.Instance.GetWindowInstance<WindowDock>();
                    if (dock != null)
                    {
                        visibility = dock.IsVisible;
                    }
                }
                catch(Exception exc)
                {
                    Logger.LogErrorEx("getDockVisibilityStatus error", exc);
                }

                callback?.Invoke(new { message = "success", visibile = visibility });
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Always reports "Connected", whatever the dock's actual state.
        /// </summary>
        public void getDockConnectionState(ODKv2API.JSFunctionDescriptor callback)
        {
            callback.Invoke(new { message = "success", connectionState = "Connected" });
        }

        public void openUrlInDefaultBrowser(string i_Url)
        {
            _utils?.openUrlInDefaultBrowser(i_Url);
        }

        internal void HandleURL(string url)
        {
            if (!Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
                return;

            Uri uri = new Uri(url);
            if (uri.Scheme.Equals("ixnevia", StringComparison.OrdinalIgnoreCase))
            {
                if (uri.Host.Equals("settings", StringComparison.OrdinalIgnoreCase))
                {
                    IxneviaSettingResourceHandler.HandleSettingsUrl(uri, LaunchAppParameters.OriginCaller.Store);
                }
                else if (uri.Host.Equals("packages", StringComparison.OrdinalIgnoreCase))
                {
                    new ActionBrowseToUri() { URL = url }.InvokeManual();
                }
            }
            else
            {
                new ActionBrowseToUri() { URL = url }.InvokeManual();
            }
        }
        /// <summary>
        /// Marks the store as crashed on the adapter and posts a StoreCrashedNotification.
        /// </summary>
        internal void HandleRenderProcessCrash()
        {
            Logger.LogWarning("Store renderer crashed.");
            LoginSession.Instance.IxneviaStoreAdapter.HasStoreCrashed = true;
            AppCenter.Instance.NotificationsManager.PostNotification(new Notifications.StoreCrashedNotification());
        }

        public void placeOnClipboard(string i_Data)
        {
            System.Windows.Clipboard.SetText(i_Data);
        }

        /// <summary>
        /// Replies with null when the clipboard holds no text.
        /// </summary>
        public void getFromClipboard(ODKv2API.JSFunctionDescriptor callback)
        {
            string data = null;
            if (System.Windows.Clipboard.ContainsText())
            {
                data = System.Windows.Clipboard.GetText();
            }

            callback?.Invoke(data);
        }

        public void showErrorMessage(string errorMessage, ODKv2API.JSFunctionDescriptor callback)
        {
        }

        public void restart()
        {
            _extensions?.relaunch();
        }

        public void getManifestData(ODKv2API.JSFunctionDescriptor callback)
        {
            _extensions?.current?.getManifest(callback);
        }

        /// <summary>
        /// Reports the value captured at construction and then records the first-run experience as
        /// seen. The next store instance therefore reports false, while this one keeps reporting
        /// its original value.
        /// </summary>
        public void getIsFirstStoreExecution(ODKv2API.JSFunctionDescriptor callback)
        {
            callback.Invoke(_isFirstRun);
            LoginSession.Instance.SettingsManager.GenericSettings.Put(kStoreFtueSeen, true.ToString());
        }

        /// <summary>
        /// Sends section, category and origin to the page. Both notifyStoreIsReady and the
        /// adapter's ShowStoreRequested lead here.
        /// </summary>
        internal void NavigateToSection(ShowStoreEventArgs args)
        {
            InvokeEvent("onNavigateToSectionRequired", new { SectionName = args.SectionName, CategoryName = args.CategoryName, Origin = args.Origin });
        }

        public void requestFocus() {
            _windows?.bringToFront();
        }

        public void openSupportWidget()
        {
            _extensions?.launch("piodpklmkmghphlgebfnglkcgfmgddmbdgomgfao");
        }

        /// <summary>
        /// Does nothing unless configuration privacy mode is allowed. Otherwise it passes the URL
        /// and id to CrashExceptionsHandler.SaveDummyException.
        /// </summary>
        public void sendLogs(string i_Url, string i_Id)
        {
            if (!PrivacyHelper.ModeAllowed(IxneVia.Client.CommonUtils.IxneviaAPI.Privacy.PrivacyMode.PrivacyModeConfigurationPrivacy))
            {
                return;
            }

            CrashExceptionsHandler.SaveDummyException(i_Url, i_Id);
        }

        public void wasOpenedByDock(ODKv2API.JSFunctionDescriptor callback)
        {
            callback.Invoke(new { message = "success", wasOpenedByDock = true });
        }

        /// <summary>
        /// Falls back to "en" when reading settings throws. An error reply is sent only when the
        /// lookup returns null or empty, for example when the Settings folder or
        /// SettingsPageGeneral.xml is missing, since GetFromSettings then returns null.
        /// </summary>
        public void getIxneviaLanguage(ODKv2API.JSFunctionDescriptor callback)
        {
            string sLanguage = "en";
            
            try
            {
                sLanguage = Utils.GetFromSettings(Utils.SettingsPage.General, "ClientUICulture", "en");
            }
            catch (Exception exc)
            {
                Logger.LogErrorEx("Failed to get language settings", exc);
            }

            if (string.IsNullOrEmpty(sLanguage))
            {
                callback.Invoke(new { message = "error", reason = "Failed to read from settings file" });
            }
            else
            {
                callback.Invoke(new { message = "success", language = sLanguage });
            }
        }

        /// <summary>
        /// Task.Run moves the synchronous counter send off the calling thread, so the page call
        /// returns at once. Failures inside the task are logged.
        /// </summary>
        public void trackRSEvent(string eventName, Dictionary<string, string> param)
        {
            try
            {
                System.Threading.Tasks.Task.Run((Action)(() =>
                {
                    try
                    {
                        StoreApiAnalyticsSenderHandler.Instance.SendAnalytics(eventName, param, isV2: false);
                    }
                    catch (Exception exc)
                    {
                        Logger.LogErrorEx("trackRSEvent error ", exc);
                    }
                }));
            }
            catch (Exception exc)
            {
                Logger.LogErrorEx("trackRSEvent error ", exc);
            }
        }

        /// <summary>
        /// Same as trackRSEvent, but sends with isV2 set.
        /// </summary>
        public void trackRSEventV2(string eventName, Dictionary<string, string> param)
        {
            try
            {
                System.Threading.Tasks.Task.Run((Action)(() =>
                {
                    try
                    {
                        StoreApiAnalyticsSenderHandler.Instance.SendAnalytics(eventName, param, isV2: true);
                    }
                    catch (System.Exception exc)
                    {
                        Logger.LogErrorEx("trackRSEvent error ", exc);
                    }
                }));
            }
            catch (System.Exception exc)
            {
                Logger.LogErrorEx("trackRSEvent error ", exc);
            }
        }

        public void simulateException(bool onGuiThread)
        {
            throw new SimulatedUnhandledException("Simulated Unhandled Exception");
        }

        /// <summary>
        /// Blocks the calling thread for 30 seconds.
        /// </summary>
        public void simulateHang()
        {
            Thread.Sleep(TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Collects the MUID from the machine registry, the partner id from the user registry and
        /// the first-run flag. The username comes from the OW_Name entry of
        /// SettingsPageGeneral.xml; it is empty when the file is absent and null when the entry is
        /// not found. When system info can't be read, the reply omits system_info rather than
        /// sending null.
        /// </summary>
        public void getGlobalInformation(ODKv2API.JSFunctionDescriptor callback)
        {
            string muid = getMUID();
            string username = string.Empty;
            int partnerId = fetchPartnerIdFromRegistry();
            string filePath = Path.Combine(Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Settings"), "SettingsPageGeneral.xml");
            if(File.Exists(filePath))
            {
                XmlDocument document = new XmlDocument();
                document.Load(filePath);
                username = GetXmlNodeValue(document, "OW_Name");
            }

            SystemInfo systemInfo = null;

            try
            {
                systemInfo = LoggerHelper.GetSystemInfo();
            }
            catch (Exception _)
            {
                // Ignore failed sys info retrieval 
            }

            bool firstRun = FirstRunManager.IsFirstRun;

            if (systemInfo != null)
            {
                callback.Invoke(new { muid = muid, username = username, partner_id = partnerId, system_info = systemInfo, is_first_run = firstRun });
            }
            else  // In case we can't get the systemInfo, we'll return everything without that property.
            {
                callback.Invoke(new { muid = muid, username = username, partner_id = partnerId, is_first_run = firstRun });
            }
        }

        /// <summary>
        /// Supports two layouts, tried in this order: the name as an attribute, as in
        /// &lt;PropertyNameValue Name="OW_Name"&gt;&lt;Value&gt;x&lt;/Value&gt;, and the name as a
        /// child element, as in
        /// &lt;PropertyNameValue&gt;&lt;Name&gt;OW_Name&lt;/Name&gt;&lt;Value&gt;x&lt;/Value&gt;.
        /// Returns null when neither layout matches.
        /// </summary>
        internal static string GetXmlNodeValue(XmlDocument doc, string propertyName)
        {
            XmlNode node = doc.SelectSingleNode("/Array/PropertyNameValue[@Name='" + propertyName + "']/Value");
            if (node != null)
            {
                return node.InnerText;
            }
            node = doc.SelectSingleNode("/Array/PropertyNameValue[Name='" + propertyName + "']/Value");
            if (node != null)
            {
                return node.InnerText;
            }
            return null;
        }

        /// <summary>
        /// Reads MUID from HKLM\Software\Ixnevia through the 32-bit registry view. A missing key or
        /// value, or any exception, yields an empty string.
        /// </summary>
        static string getMUID()
        {
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            try
            {
                if (rk == null)
                    return string.Empty;

                using (RegistryKey SubKey = rk.OpenSubKey("Software\\Ixnevia\\"))
                {
                    if (SubKey == null)
                        return string.Empty;

                    object MAC = SubKey.GetValue("MUID");
                    if (MAC != null)
                        return MAC.ToString();
                }
            }
            catch (Exception)
            {

            }

            return string.Empty;
        }

        /// <summary>
        /// Returns 0 when the key or value is missing, when reading fails, or when the value
        /// doesn't parse as an int. For example, a stored "12ab" gives 0 and "42" gives 42.
        /// </summary>
        static int fetchPartnerIdFromRegistry()
        {
            object partnerId = null;
            try
            {
                using (RegistryKey SubKey = Registry.CurrentUser.OpenSubKey(@"Software\Ixnevia\Ixnevia\", false))
                {
                    partnerId = SubKey.GetValue("PartnerID");
                }
            }
            catch (Exception)
            {

            }

            int partnerIdValue = 0;
            if (partnerId != null)
            {
                int.TryParse(partnerId.ToString(), out partnerIdValue);
            }

            return partnerIdValue;
        }

        /// <summary>
        /// Returns the Location value under the HKCU Software\IxneviaQA\Store key. It returns null
        /// when the key or value is absent or when reading fails.
        /// </summary>
        public static string FetchStoreLocationOverrideFromRegistry()
        {
            try
            {
                using (RegistryKey SubKey = Registry.CurrentUser.OpenSubKey(@"Software\IxneviaQA\Store\", false))
                {
                    if(SubKey != null)
                    {
                        object location = SubKey.GetValue("Location");
                        return location?.ToString();
                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        public void getDockConnectionState()
        {

        }

        /// <summary>
        /// Passes alsoCloseStore through with ShutdownReason.Forced.
        /// </summary>
        public void shutDownIxnevia(bool alsoCloseStore)
        {
            LoginSession.Instance.InvokeIxneviaShutdown(alsoCloseStore, ShutdownReason.Forced);
        }

        private void showStoreRequestedEventHandler(object sender, ShowStoreEventArgs args)
        {
            NavigateToSection(args);
        }

        /// <summary>
        /// Closes the store window through the window sub-API when the adapter asks for it on game
        /// launch.
        /// </summary>
        private void ShouldCloseStoreUponGameExecutionEventHandler(object sender, System.EventArgs args)
        {
            m_WindowAPI.close();
        }

        /// <summary>
        /// Forwards the dock's new IsVisible value to the page. The key keeps the "visibile"
        /// spelling used by getDockVisibilityStatus.
        /// </summary>
        private void DockVisibilityChangedEventHandler(object sender, DependencyPropertyChangedEventArgs args)
        {
            InvokeEvent("onDockVisibilityChanged", new { visibile=args.NewValue });
        }

        /// <summary>
        /// Handlers are removed before the base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            unregisterEvents();
            base.Dispose();
        }
    }
    /// <summary>
    /// Reads one value from a settings page file in three steps: the page enum becomes a file name,
    /// the file name becomes a path in the app data Settings folder, and GetXmlNodeValue reads the
    /// node.
    /// </summary>
    internal static class Utils
    {
        public enum SettingsPage
        {
            Accounts,
            Basic,
            BrowserHistory,
            Cache,
            General,
            GuidanceLayer,
            Hotkeys,
            Media,
            Odk,
            Stats
        }

        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Returns the full path. When the folder or file is missing it sends an error reason to
        /// the callback and returns null; with a null callback it only returns null.
        /// </summary>
        public static string getSettingsFilePath(string pageFileName, ODKv2API.JSFunctionDescriptor callback)
        {
            string sSettingsPath = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Settings");
            if (!Directory.Exists(sSettingsPath))
            {
                callback?.Invoke(new { message = "error", reason = "__ERR_NoSettingsFolder__" });
                return null;
            }

            string sSettingsFilePath = Path.Combine(sSettingsPath, pageFileName);
            if (!File.Exists(sSettingsFilePath))
            {
                callback?.Invoke(new { message = "error", reason = "__ERR_NoSettingsFile__" });
                return null;
            }

            return sSettingsFilePath;
        }

        /// <summary>
        /// Maps each page to its XML file; an unlisted value gives null.
        /// </summary>
        private static string SettingsPageToFilename(SettingsPage i_Page)
        {
            switch (i_Page)
            {
                case SettingsPage.Accounts:
                    return "SettingsPageAccounts.xml";
                case SettingsPage.Basic:
                    return "SettingsPageBasic.xml";
                case SettingsPage.BrowserHistory:
                    return "SettingsPageBrowserHistory.xml";
                case SettingsPage.Cache:
                    return "SettingsPageCache.xml";
                case SettingsPage.General:
                    return "SettingsPageGeneral.xml";
                case SettingsPage.GuidanceLayer:
                    return "SettingsPageGuidanceLayer.xml";
                case SettingsPage.Hotkeys:
                    return "SettingsPageHotkeys.xml";
                case SettingsPage.Media:
                    return "SettingsPageMedia.xml";
                case SettingsPage.Odk:
                    return "SettingsPageODK.xml";
                case SettingsPage.Stats:
                    return "SettingsPageStats.xml";
                default:
                    return null;
            }
        }
        /// <summary>
        /// Returns null when the page has no file name or the file is missing, and returns the
        /// default when the key is missing or empty. Exceptions from doc.Load are not caught here
        /// and reach the caller. Example: General with key ClientUICulture and no matching node
        /// returns i_DefaultValue.
        /// </summary>
        public static string GetFromSettings(SettingsPage i_Page, string i_Key, string i_DefaultValue)
        {
            string sPageFilename = SettingsPageToFilename(i_Page);
            if (string.IsNullOrEmpty(sPageFilename))
            {
                return null;
            }
            string sFilePath = getSettingsFilePath(sPageFilename, null);
            if (string.IsNullOrEmpty(sFilePath))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(sFilePath);
            string clientUICulture = IxneviaStoreApi.GetXmlNodeValue(doc, i_Key);
            if (string.IsNullOrEmpty(clientUICulture))
            {
                clientUICulture = i_DefaultValue;
            }
            return clientUICulture;
        }
    }
}
