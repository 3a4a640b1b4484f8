/*
 * Builds the browser-hosted windows that extensions ask for. CreateWindow picks one of four paths:
 * a background page, a native desktop-only window, a DPI-unaware in-game-only overlay window, or a
 * generic WPF window. Every path ends in InitODKWindow, which copies the request's flags onto the
 * browser. InitODKWindow also sends renderer messages: the new-window notice, content scripts, and
 * Arx/Led initialization. The static constructor shows a hidden off-screen window whose message
 * hook turns a session-end query into an application shutdown. Helpers turn window ids into names
 * and load or create the stored window property settings.
 */
using IxneVia.BL.Interfaces.Settings;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using Ixnevia.Cef.Common.Protocol;
using Ixnevia.ODK.Common;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.API;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Features;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Extensions;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.UserControls;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using IxneVia.Client.BL.Framework;
using Ixnevia.Extensions;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// All members are static. The static constructor runs once, before any member is first used,
    /// and creates the hidden window.
    /// </summary>
    class ODKWindowFactory
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// The hidden window held for the process lifetime. CloseDummyWindow sets it back to null,
        /// so later close attempts do nothing.
        /// </summary>
        private static Window _dummy = null;


        /// <summary>
        /// True only when both flags are set. CreateWindow then sends the request through
        /// CreateDeskTopNativeWindow instead of the overlay or WPF paths.
        /// </summary>
        private static bool CreateAsNativeWindow(CreateWindowData data)
        {
            return data.DesktopOnly && data.DesktopAsNativeWindow;
        }

        /// <summary>
        /// A WPF Window can only be built on an STA thread, so this class must first be used from
        /// such a thread. Otherwise the catch below logs the failure and no hidden window exists.
        /// </summary>
        static ODKWindowFactory() => CreateHiddenDummyWindow();
        private static void CreateHiddenDummyWindow()
        {
            try
            {
                // The window sits at 20000,20000, is 1x1, transparent and borderless, so it can be
                // shown and own a real HWND and message hook without appearing on normal displays.
                _dummy = new Window();
                _dummy.Top = 20000;
                _dummy.Left = 20000;
                _dummy.Width = 1;
                _dummy.Height = 1;
                _dummy.ShowInTaskbar = false;
                _dummy.ShowActivated = false;
                _dummy.AllowsTransparency = true;
                _dummy.Title = "Ixnevia";
                _dummy.Background = Brushes.Transparent;
                _dummy.WindowStyle = System.Windows.WindowStyle.None;
                // Show must come first: WindowInteropHelper.Handle is zero until the window's HWND
                // has been created.
                _dummy.Show();
                var _dummyHwnd = new WindowInteropHelper(_dummy).Handle;
                // The handle is removed from the taskbar and Alt+Tab, and in-game widget rendering
                // is turned off for it.
                CommonWindowsManager.RemoveWindowFromTaskBarAndAltTab(_dummyHwnd);
                LoginSession.Instance.OverlayService.DisableInGameWidgetRendering(_dummyHwnd);

                // On a normal shutdown the window is closed through the same idempotent
                // CloseDummyWindow that the session-end path uses.
                LoginSession.Instance.IxneviaShutsDown += (a, b) => CloseDummyWindow();

                (PresentationSource.FromVisual(_dummy) as HwndSource)?.AddHook(WndDummyProc);
            }
            catch (Exception e)
            {
                s_Logger?.LogErrorEx("create ow dummy window error", e);
            }
        }

        private static IntPtr WndDummyProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the session-end query is acted on. Every other message passes through untouched
            // because handled stays false.
            switch (msg)
            {
                case 0x0011: // WM_QUERYENDSESSION
                    s_Logger?.LogWarning("Queryendsession: this is a logoff, shutdown, or reboot");
                    try
                    {
                        // The close is queued on the GUI thread instead of being run here, so the
                        // hook returns before its window is torn down. The shutdown call that
                        // follows is tagged with the Queryendsession reason.
                        RunOnGUI.RunGUIAsyncWithError(() => CloseDummyWindow());
                        LoginSession.Instance.InvokeIxneviaShutdown(true, ShutdownReason.Queryendsession);

                        // handled stays false, so the default window procedure still processes the
                        // query; this return value does not answer it.
                        return IntPtr.Zero;
                    }
                    catch (Exception exc)
                    {
                        s_Logger?.LogErrorEx("Queryendsession shutdown error", exc);
                    }
                    break;
            }

            return IntPtr.Zero;
        }


        /// <summary>
        /// Idempotent. It returns at once when _dummy is null and always clears it in finally, so
        /// repeated calls from the shutdown event and the session-end hook are harmless.
        /// </summary>
        private static void CloseDummyWindow()
        {
            try
            {
                if (_dummy == null)
                {
                    return;
                }
                s_Logger.LogInfo("closing ow dummy window");
                // A failure while removing the hook is swallowed so that Close still runs.
                try
                {
                    (PresentationSource.FromVisual(_dummy) as HwndSource)?.RemoveHook(WndDummyProc);
                }
                catch
                {
                }
                _dummy?.Close();
            }
            catch (Exception e)
            {
                s_Logger?.LogErrorEx("closing ow dummy window error", e);
            }
            finally
            {
                _dummy = null;
            }
        }
        public static IODKWindow CreateWindow(Extension extension, CreateWindowData data, bool isMainWindow)
        {
            // A url containing "://" is used unchanged. Any other url is treated as a path under
            // the extension's own scheme and UID. Example: "index.html" for UID abc becomes the
            // scheme URL with host abc and path index.html.
            string startUrl = data.url.Contains("://") ? data.url : $"ixnevia-extension://{extension.ExtensionData.UID}/{data.url}";

            IODKWindow window = null;

            // Background pages are not registered with the visibility state manager; every other
            // created window is.
            if (data.IsBackgroundPage)
            {
                window = CreateBackgroundPage(extension, data, startUrl);
            }
            else
            {
                if (CreateAsNativeWindow(data))
                {
                    window = CreateDeskTopNativeWindow(extension, data, startUrl);
                }
                else
                {
                    window = CreateOSRWindow(extension, data, startUrl);
                }

                ViewModels.WindowsManager.Instance.WindowVisibilityStateManager.AddWindow(window);
            }

            // A creation path can return null, for example the generic WPF path when the instance
            // lookup throws. In that case none of the settings below are applied.
            if (window == null)
                return null;

            var webAppSettings = extension.ExtensionData.Data as WebAppSettings;
            if (webAppSettings != null)
            {
                window.Browser.WebBrowser.DisableDevTools = webAppSettings.DisableDevtools;
            }

            // Only web-app extensions get a subprocess path from ExtensionBrowserProcessCache,
            // chosen using isMainWindow; other extension types get null. This overwrites the value
            // the native path set earlier.
            window.Browser.WebBrowser.BrowserSubProcessPath = extension is ExtensionWebApp exWebApp
                ? ExtensionBrowserProcessCache.GetBrowserProcessPath(exWebApp, isMainWindow)
                : null;
            // These run after the creation path has already called InitODKWindow, so they
            // overwrite whatever that step left on the browser.
            window.Browser.WebBrowser.Extension = extension;
            window.Browser.WebBrowser.WindowName = window.WindowName;
            window.Browser.WebBrowser.IsExtensionMainView = isMainWindow;

            return window;
        }
        private static IODKWindow CreateBackgroundPage(Extension extension, CreateWindowData data, string startUrl)
        {
            // Background pages take none of the size, style or topmost handling. Only their
            // shared-texture flag follows the web app's EnableAcceleration.
            var windowBackgroundPage = new WindowBackgroundPage(data.windowId, startUrl, extension);

            var webAppSettings = extension.ExtensionData.Data as WebAppSettings;
            if (webAppSettings != null)
                windowBackgroundPage.Browser.EnableSharedTexture = webAppSettings.EnableAcceleration;

            InitODKWindow(windowBackgroundPage, extension, data, startUrl);

            return windowBackgroundPage;
        }

        /// <summary>
        /// Used when the request leaves DisableGPUComposition null. In-game and mobile windows
        /// default to false; desktop and any other window type default to true.
        /// </summary>
        private static bool GetDefaultGPUOptimization(IODKWindow window)
        {
            switch (window.WindowType)
            {
                case global::Ixnevia.ODK.Common.ODKv2API.WindowType.InGame:
                case global::Ixnevia.ODK.Common.ODKv2API.WindowType.Mobile:
                    return false;
                case global::Ixnevia.ODK.Common.ODKv2API.WindowType.Desktop:
                default:
                    return true;
            }
        }

        /// <summary>
        /// Shared last step of every creation path. It resolves the window name, copies request
        /// flags onto the browser, and runs InitODK on API containers. It then notifies the
        /// renderer, sends manifest and dynamic content scripts, and applies topmost.
        /// </summary>
        private static void InitODKWindow(IODKWindow window, Extension extension, CreateWindowData data, string startUrl)
        {
            var browser = window.Browser;

            var windowName = GetWindowNameFromId(data.windowId, extension);

            // A web app whose id yields no name falls back to the raw id. For other extension
            // types the name can stay empty; that empty name then goes into DisplayName, and no
            // window-targeted content script matches.
            if(string.IsNullOrEmpty(windowName) && extension is ExtensionWebApp)
            {
                windowName = data.windowId;
            }
            
            var wprop = window.WindowProperties;
            if (wprop != null)
            {
                wprop.TakeOverReleaseHotkey = data.TakeOverReleaseHotkey;
            }
            // A null isResizable counts as not resizable.
            window.IsResizeable = data.isResizable ?? false;

            var webAppSettings = extension?.ExtensionData.Data as WebAppSettings;
            browser.WebBrowser.EnableTopSiteIsolationConsoleMessages = webAppSettings?.EnableIsolatedSitesConsoleMessages ?? false;
            // An explicit request value wins; null falls back to the per-window-type default from
            // GetDefaultGPUOptimization.
            browser.WebBrowser.DisableGPUComposition = data.DisableGPUComposition ?? GetDefaultGPUOptimization(window);
            browser.WebBrowser.IsBackgroundPage = data.IsBackgroundPage;
            browser.WebBrowser.AllowLocalFileAccess = data.AllowLocalFileAccess;
            browser.DisableBlur = data.DisableBlur;
            browser.WebBrowser.MuteExcludedHosts = data.MuteExcludedHosts;
            browser.WebBrowser.SetMute(data.IsMuted);
            browser.WebBrowser.BackgroundOptimization = data.BackgroundOptimization;
            // Only desktop-only windows are flagged for 60 fps.
            browser.WebBrowser.ShouldUse60Fps = data.DesktopOnly;
            // Blocking is turned off, even when requested, for unpacked extensions that carry a
            // debug URL override.
            browser.WebBrowser.BlockTopWindowNavigation = data.blockTopWindowNavigation && !DisableBlockTopBlockNavigate(extension, data);
            browser.WebBrowser.BlockPopups = data.blockPopups;
            // Dev tools open if either the request or the extension's own data asks for them; a
            // null extension or null data counts as not asking.
            browser.WebBrowser.OpenDevTools = data.OpenDevTools || extension?.Data?.OpenDevTools == true;
            browser.DevToolsAsWindow = data.DevToolsAsWindow;

            // An empty title falls back to the window id.
            window.Title = string.IsNullOrEmpty(data.title) ? data.windowId : data.title;
            window.WindowName = windowName;

            if (extension != null)
            {
                browser.DisplayName = extension.ExtensionData.DisplayName + " - " + windowName;
            }
            // The browser gets the resolved name before InitODK and before the renderer messages
            // below read it.
            window.Browser.WebBrowser.WindowName = window.WindowName;

            // Only browsers that implement IIxneviaApiContainer are initialized with the
            // extension. Their HasInternalApi value is passed to NotifyNewWindow; a browser
            // without the interface reports false.
            var ixneviaApiContainer = browser as IIxneviaApiContainer;
            if (ixneviaApiContainer != null && extension != null)
            {
                ixneviaApiContainer.InitODK(extension, startUrl, data);
            }

            NotifyNewWindow(window, extension, data, ixneviaApiContainer?.HasInternalApi == true);

            if (webAppSettings != null)
            {
                var contentScripts = webAppSettings.ContentScripts;

                if (contentScripts != null)
                {
                    // Window-targeted scripts are those whose Windows list contains this window's
                    // name. Scripts with URL Matches are sent separately, grouped by pattern.
                    SendWindowContentScriptMessage(extension, contentScripts.Where(x => x.Windows != null && x.Windows.Contains(windowName)), browser);
                    SendMatchesContentScriptMessage(extension, contentScripts.Where(x => x.Matches != null), browser);
                }

                // Only reached for web apps; the method itself returns early unless the Arx or Led
                // permission bit is set.
                SendLogitechInitializationMessageIfRelevant(extension, browser);
            }

            // Runs for every extension type, after the manifest content scripts have been sent.
            ExtensionConentScriptInjector.ApplyDynamicContentScripts(extension, window.Browser.WebBrowser);

            // For topmost requests, Topmost is set directly only on types that are not WPF
            // Windows. Every window is brought to the front and flagged ShouldBeTopmost.
            if(data.isTopmost)
            {
                if (!(window is Window))
                {
                    window.Topmost = true;
                }
                window.BringToFront();
                window.ShouldBeTopmost = true;
            }
        }

        public static string GetWindowNameFromId(IODKWindow window, Extension extension)
        {
            // When the id parse gives nothing, the raw WindowID is used instead. For a web app
            // this matches the fallback in InitODKWindow.
            var ret = GetWindowNameFromId(window?.WindowID, extension);
            if (string.IsNullOrEmpty(ret))
                ret = window?.WindowID;
            return ret;
        }

        /// <summary>
        /// Splits the id on underscores and drops empty pieces. Fewer than three pieces, or a third
        /// piece not equal to the extension UID, gives empty. Exactly three pieces gives the web
        /// app's StartWindow, or empty. More than three rejoins the rest with underscores.
        /// </summary>
        public static string GetWindowNameFromId(string i_WindowId, Extension i_Extension)
        {
            try
            {
                string[] cur = i_WindowId?.Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries);

                // An empty id, or one made only of underscores, splits into zero pieces.
                if (cur != null && cur.Count() == 0)
                {
                    return string.Empty;
                }


                if (cur.Count() < 3)
                {
                    return string.Empty;
                }

                if (cur.Count() >= 3)
                {
                    // The comparison is ordinal and case-sensitive, so a UID differing only in
                    // letter case yields no name.
                    if (!cur[2].Equals(i_Extension.UID))
                    {
                        return string.Empty;
                    }
                }

                if (cur.Count() <= 3)
                {
                    var webAppSettings = i_Extension?.ExtensionData?.Data as WebAppSettings;
                    return webAppSettings?.StartWindow ?? string.Empty;
                }

                // Example: "Window_Extension_abc_main_view" with UID abc splits into Window,
                // Extension, abc, main, view and yields "main_view". A doubled underscore
                // collapses, because empty pieces were dropped.
                var final = cur[3];
                for (int i = 4; i < cur.Length; i++)
                {
                    final += "_" + cur[i];
                }

                return final;
            }
            catch (Exception e)
            {
                // Any exception is logged and the method falls through to return an empty string.
                s_Logger.LogError("Error while trying to get window name from id: ", e);
            }

            return "";
        }

        /// <summary>
        /// Looks up stored properties by UID and window name. The UID comes from the extension, or
        /// from the window id when the extension is null. When nothing is stored, a new entry
        /// flagged IsNewSettting is built, passed to updateSetting, and saved only for ids with the
        /// extension prefix.
        /// </summary>
        public static WindowsPropertiesSettings GetOrCreateWidowsPropertiesSettings(Extension extension, string windowId, Action<WindowsPropertiesSettings> updateSetting = null)
        {
            string uid = extension?.UID ?? WindowUtils.GetUIDFromWindowID(windowId);
            var wName = WindowUtils.ConvertWindowIdToWindowName(windowId);
            var sm = LoginSession.Instance.NewSettingManager.Extensions;
            var ret = sm?.GetExtensionWindowProperties(uid, wName);
            if (ret != null)
            {
                // migration of an old bug. managed the real uid of the window to the window settings
                ret.UID = uid;
                return ret;
            }

            ret = new WindowsPropertiesSettings
            {
                WindowId = windowId,
                UID = uid,
                IsNewSettting = true
            };

            updateSetting?.Invoke(ret);

            // Ids without the prefix still get a settings object, but it is not stored, so the
            // next call builds a fresh one that is again flagged new.
            if (IsSaveableWindow(windowId))
            {
                sm.SetExtensionWindowProperties(uid, wName, ret);
            }

            return ret;
        }
        private static bool IsSaveableWindow(string i_windowID) => (!string.IsNullOrEmpty(i_windowID)) && (i_windowID.StartsWith("Window_Extension_"));

        private static IODKWindow CreateOSRWindow(Extension extension, CreateWindowData data, string startUrl)
        {
            // The lighter InGameWindow is used only for in-game-only windows that are DPI-unaware,
            // either by request or because of the feature flag. Every other window, including
            // DPI-aware in-game-only ones, gets the generic WPF window.
            if (data.inGameOnly && (data.IsDpiUnaware || CommonFeatures.kForceOSRIngameDpiUnaware))
            {
                return CreateOSRWindowInGameOnly(extension, data, startUrl);
            }
            else
            {
                return CreateODKGenericWPF(extension, data, startUrl);
            }
        }
        private static IODKWindow CreateODKGenericWPF(Extension extension, CreateWindowData data, string startUrl)
        {

            WindowODKGeneric window = null;
            try
            {
                // The instance comes from WindowsManager by type and window id. If the lookup
                // throws, null is returned, and the error is logged only when the application is
                // not shutting down.
                window = WindowsManager.Instance.GetWindowInstance(typeof(WindowODKGeneric), true, data.windowId) as WindowODKGeneric;
            }
            catch (Exception exception)
            {
                if (!global::IxneVia.Client.API.IxneviaAPI.IsIxneviaShuttingDown)
                {
                    s_Logger.LogErrorEx("Error when creating OSR Generic window", exception);
                }

                return null;
            }

            var wprops = window.WindowProperties;

            var settingProperties = wprops?.SettingProperties;

            if (settingProperties != null)
            {
                // The window's settings are tagged with the extension's UID, overriding whatever
                // UID they carried.
                settingProperties.UID = extension.UID;
            }

            var webAppSettings = extension?.ExtensionData?.Data as WebAppSettings;

            window.Extension = extension;

            if (data.disableRightClick)
            {
                window.DisableRightClick();
            }

            // The taskbar entry and desktop focus grabbing are both suppressed for in-game-only
            // windows, whatever the request says.
            window.ShowInTaskbar = data.showInTaskBar && !data.inGameOnly;
            window.WindowProperties.UseDefaultSizeAndLocation = data.UseDefaultSizeAndLocation;
            window.WindowProperties.KeepWindowLocationOnResultionChanged = data.KeepWindowLocation;
            window.GrabsFocusOnDesktop = data.grabsFocusOnDesktop && !data.inGameOnly;
            window.IsAltF4Blocked = data.IsAltF4Blocked;
            window.WindowProperties.IsAlwaysDesktopOnly = data.DesktopOnly;
            window.WindowProperties.TakeOverReleaseHotkey = data.TakeOverReleaseHotkey;

            var userControlBrowserWithPreloader = new UserControlBrowserWithPreloader();
            userControlBrowserWithPreloader.IsTransparent = data.isTransparent;
            userControlBrowserWithPreloader.Browser.WebBrowser.Extension = extension;
            userControlBrowserWithPreloader.Browser.StartUrl = startUrl;
            userControlBrowserWithPreloader.Browser.InGameOnly = data.inGameOnly;
            // The browser is treated as desktop-only only when the window is not also
            // in-game-only.
            userControlBrowserWithPreloader.Browser.IsDesktopOnly = !data.inGameOnly && data.DesktopOnly;

            if (wprops != null)
            {
                wprops.InGameOnly = data.inGameOnly;
            }

            // Transparent windows use the transparent style. Direct rendering requires three
            // things: the main DPI scale is 1 or the window is in-game-only, the window is not
            // desktop-only, and direct rendering is not disabled. Example: DPI scale 1.5 on a
            // non-in-game window gives no direct rendering.
            if (data.isTransparent)
            {
                ((WindowODKGenericViewModel)window.BaseWindowVM).WindowStyle = "StyleWindowTransparent";
                userControlBrowserWithPreloader.Browser.UseTransparency = true;
                bool dpiScaleFlag = ViewPainter.MainDpiScale == 1 || data.inGameOnly;
                bool desktopOnly = !data.DesktopOnly && !data.DisableDirectRendering;
                userControlBrowserWithPreloader.EnableDirectRendering = desktopOnly && dpiScaleFlag;
                if (CommonFeatures.kEnableWPFSofwareRendering)
                {
                    window.ForceSoftwareRendering = true;
                }
            }
            else
            {
                // Only opaque windows get minimize and maximize buttons, each shown or collapsed
                // as requested.
                window.ButtonMinimizeVisibility = data.showMinimize ? Visibility.Visible : Visibility.Collapsed;
                window.ButtonMaximizeVisibility = data.showMaximize ? Visibility.Visible : Visibility.Collapsed;
            }

            if (webAppSettings != null)
            {
                userControlBrowserWithPreloader.Browser.EnableSharedTexture = webAppSettings.EnableAcceleration;
                // Optimized acceleration needs both the request's flag and the web app's
                // EnableAcceleration.
                userControlBrowserWithPreloader.EnableOptimizedAccelection =
                    data.OptimizeAcceleration
                    && webAppSettings.EnableAcceleration;
            }

            userControlBrowserWithPreloader.ShowStatusMessage = false;
            window.RootContent = userControlBrowserWithPreloader;

            IxneVia.Client.BL.OverlayAdapters.WidgetProperties widgetProperties = CreateWindowProp(data);

            window.WindowProperties.SetDefaultWindowRect(data.defaultRect);
            // The constraints use CreateWindowProp's sizes, which are the request's min and max
            // sizes truncated to int. The maximize flag is passed along with them.
            window.WindowProperties.SetSizeConstraintsProperties(widgetProperties.sizeMin.Width, widgetProperties.sizeMax.Width,
                                                                widgetProperties.sizeMin.Height, widgetProperties.sizeMax.Height,
                                                                data.isResizable ?? false, data.showMaximize);

            window.ViewModel.OdkWindowProperties.WidgetProperties = widgetProperties;

            if (data.isClickThrough)
            {
                // Click-through windows get a shadow border as large as the bigger maximum
                // dimension, rounded up. Example: a maximum of 800.4x600 gives 801.
                widgetProperties.shadowBorder = (int)(Math.Ceiling(Math.Max(window.WindowProperties.MaxWidth, window.WindowProperties.MaxHeight)));
            }

            if (data.streamingMode != null)
            {
                OverlayService.SetWidgetPropertiesStreamingMode(data.streamingMode.Value, ref widgetProperties);
            }

            // The icon is applied here only when the metadata has an Icon; SetWindowIcon then
            // prefers WindownIcon if one is present.
            var edata = (extension?.ExtensionData as ExtensionData).Metadata;
            if (edata?.Icon != null)
            {
                SetWindowIcon(extension, window);
            }

            // Topmost windows that already have a handle are owned by the application's main
            // window. Any failure here, such as no main window, is ignored.
            if (data.isTopmost && window.Handle != IntPtr.Zero)
            {
                try
                {
                    window.Owner = Application.Current.MainWindow;
                }
                catch
                {
                    // ignore
                }
            }

            // Shared initialization runs last, after the browser control and properties above are
            // in place.
            InitODKWindow(window, extension, data, startUrl);

            return window;
        }

        private static IODKWindow CreateOSRWindowInGameOnly(Extension extension, CreateWindowData data, string startUrl)
        {
            var windowName = GetWindowNameFromId(data.windowId, extension);
            // Takes its style and size limits from CreateWindowProp, and its name from the same id
            // parse that InitODKWindow repeats.
            InGameWindow window = new InGameWindow(data.windowId, extension, CreateWindowProp(data), windowName);
            window.CurrentUrl = window.StartUrl = startUrl;
            bool isNewSetting = window.WindowProperties.SettingProperties.IsNewSettting;
            bool useDefaultSettings = data.UseDefaultSizeAndLocation || isNewSetting;
            // A default-layout request, or settings that are brand-new, takes both position and
            // size from defaultRect. Otherwise each one is taken only when its own override flag
            // is true.
            if (useDefaultSettings || data.OverrideWindowPosition == true)
            {
                window.WindowPosition = data.defaultRect.Location;
            }
            if (useDefaultSettings || data.OverrideWindowSize == true)
            {
                window.WindowSize = data.defaultRect.Size;
            }

            InitODKWindow(window, extension, data, startUrl);

            return window;
        }

        /// <summary>
        /// Turns request flags into an eWidgetStyle bit set plus min and max sizes. It starts from
        /// animate-on-show and a shadow border of 10, or 0 when transparent. Each flag ORs in a
        /// bit, and DisableAnimations clears the animate bit. Example: inGameOnly with
        /// DisableAnimations leaves only WS_ONLY_GAME_EVNTS.
        /// </summary>
        private static IxneVia.Client.BL.OverlayAdapters.WidgetProperties CreateWindowProp(CreateWindowData data)
        {
            // The casts truncate, so a max width of 300.7 becomes 300.
            oSize createData_MaxSize = new oSize { Width = (int)data.maxSize.Width, Height = (int)data.maxSize.Height }; ;
            oSize createData_MinSize = new oSize { Width = (int)data.minSize.Width, Height = (int)data.minSize.Height }; ;

            IxneVia.Client.BL.OverlayAdapters.WidgetProperties widgetProperties = new IxneVia.Client.BL.OverlayAdapters.WidgetProperties()
            {
                sizeMax = createData_MaxSize,
                sizeMin = createData_MinSize,
                dragHotZone = null,
                shadowBorder = data.isTransparent ? 0 : 10,
                style = eWidgetStyle.WS_ANIMATE_ON_SHOW
            };

            if (data.inGameOnly)
            {
                widgetProperties.style |= eWidgetStyle.WS_ONLY_GAME_EVNTS;
            }

            if (data.DesktopOnly)
            {
                widgetProperties.style |= eWidgetStyle.WS_DESKTOP_ONLY;
            }

            if (data.DisableAnimations)
            {
                widgetProperties.style &= ~eWidgetStyle.WS_ANIMATE_ON_SHOW;
            }

            if (data.grabKeyboardFocus)
            {
                widgetProperties.style |= eWidgetStyle.WS_GRAB_KEYBOARD_ON_SHOW;
            }

            if (data.ignoreKeyboardEvents)
            {
                widgetProperties.style |= eWidgetStyle.WS_DO_NOT_TAKE_KEYBOARD_EVENTS;
            }

            if (data.forceCapture)
            {
                widgetProperties.style |= eWidgetStyle.WS_FORCE_APPEAR;
            }

            // showOnlyOnStream also sets WS_ONLY_GAME_EVNTS, the same bit that inGameOnly sets, so
            // the two requests overlap.
            if (data.showOnlyOnStream)
            {
                widgetProperties.style |= eWidgetStyle.WS_ONLY_GAME_EVNTS |
                                        (eWidgetStyle)0x2000 |
                                        (eWidgetStyle)0x20000;
            }

            if (data.RestrictToGameBounds)
            {
                widgetProperties.style |= eWidgetStyle.WS_RESTRICT_MOVE_IN_CAMERA_VIEW_PORT;
            }

            // isBottomMost and the BOTTOM_MOST style flag set the same bit. TOP_MOST and
            // BOTTOM_MOST can both end up set, since nothing here resolves the conflict.
            if (data.isBottomMost)
            {
                widgetProperties.style |= eWidgetStyle.WS_BOTTOM_MOST;
            }

            if ((data.Style & IxneVia.BL.Interfaces.Enums.WindowStyle.TOP_MOST) == IxneVia.BL.Interfaces.Enums.WindowStyle.TOP_MOST)
            {
                widgetProperties.style |= eWidgetStyle.WS_TOP_MOST;
            }

            if ((data.Style & IxneVia.BL.Interfaces.Enums.WindowStyle.BOTTOM_MOST) == IxneVia.BL.Interfaces.Enums.WindowStyle.BOTTOM_MOST)
            {
                widgetProperties.style |= eWidgetStyle.WS_BOTTOM_MOST;
            }

            // Only Foreground and FullDeviceTakeover add a bit; every other takeover value leaves
            // the style unchanged.
            switch (data.TakeOverAction)
            {
                case eFocusGameTakeOverType.Foreground:
                    widgetProperties.style |= eWidgetStyle.WS_FORCE_FOREGROUNED;
                    break;
                case eFocusGameTakeOverType.FullDeviceTakeover:
                    widgetProperties.style |= eWidgetStyle.WS_FORCE_FULL_DEVICE;
                    break;
                default:
                    break;
            }

            // ShowBackgroundLayer is expressed through the WS_IS_TOUCHED bit.
            if (data.ShowBackgroundLayer) widgetProperties.style |= eWidgetStyle.WS_IS_TOUCHED;

            return widgetProperties;
        }

        /// <summary>
        /// Builds a native CEF window for desktop-only requests. It is sized from defaultRect,
        /// raised to minSize when needed, and scaled by DPI. It is initialized while hidden and
        /// then shown but kept invisible.
        /// </summary>
        private static IODKWindow CreateDeskTopNativeWindow(Extension extension, CreateWindowData data, string startUrl)
        {
            var nativeWindow = new WindowCefNativeDesktopOnly(data.windowId);
            nativeWindow.ShowInTaskbar = data.showInTaskBar && !data.inGameOnly;
            nativeWindow.IsResizeable = data.isResizable == true;

            var size = data.defaultRect.Size;

            if (size.Width == 0 || double.IsNaN(size.Width) ||
                size.Height == 0 || double.IsNaN(size.Height))
            {
                size = data.defaultRect.Size;
            }

            // When minSize is non-empty and either default dimension is below it, both dimensions
            // are replaced by minSize. Example: default 300x500 with min 400x200 gives 400x200.
            if (!data.minSize.IsEmpty)
            {
                if (size.Width < data.minSize.Width ||
                    size.Height < data.minSize.Height)
                {
                    size = data.minSize;
                }
            }

            // The size is scaled by the window's DPI scale and then truncated when assigned.
            // Example: 400x300 at scale 1.25 gives 500x375.
            size.Width *= nativeWindow.DpiScale;
            size.Height *= nativeWindow.DpiScale;

            SetWindowIcon(extension, nativeWindow);

            nativeWindow.IsAutoDpiSizingDisabled = data.DisableAutoDPISizing;
            nativeWindow.AutoDPIZooming = data.AutoDPIZooming;
            // The position is truncated to int but, unlike the size, not multiplied by the DPI
            // scale.
            nativeWindow.Left = (int)data.defaultRect.Left;
            nativeWindow.Top = (int)data.defaultRect.Top;
            nativeWindow.Width = (int)size.Width;
            nativeWindow.Height = (int)size.Height;
            nativeWindow.Visible = false;
            nativeWindow.IsAltF4Blocked = data.IsAltF4Blocked;
            nativeWindow.GrabsFocusOnDesktop = data.grabsFocusOnDesktop && !data.inGameOnly;
            nativeWindow.UseDefaultSizeAndLocation = data.UseDefaultSizeAndLocation;
            // Browser is only read after Init, which receives the start url and extension.
            nativeWindow.Init(startUrl, extension);
            var browserView = nativeWindow.Browser;
            browserView.StartUrl = startUrl;
            browserView.WebBrowser.Extension = extension;
            // The path is always chosen as for a main window here. CreateWindow later recomputes
            // it with the real isMainWindow.
            browserView.WebBrowser.BrowserSubProcessPath = extension is ExtensionWebApp exWebApp
                ? ExtensionBrowserProcessCache.GetBrowserProcessPath(exWebApp, mainWindow: true)
                : null;

            InitODKWindow(nativeWindow, extension, data, startUrl);
            // Show creates the native window, and Visible is then set false again, so it stays
            // hidden after this method.
            nativeWindow.Show();
            nativeWindow.Visible = false;

            // The minimum and maximum sizes are applied after Show, truncated to int and not
            // multiplied by the DPI scale, unlike the initial size.
            if (!data.minSize.IsEmpty)
                nativeWindow.MinimumSize = new System.Drawing.Size((int)data.minSize.Width, (int)data.minSize.Height);
            if (!data.maxSize.IsEmpty)
                nativeWindow.MaximumSize = new System.Drawing.Size((int)data.maxSize.Width, (int)data.maxSize.Height);

            return nativeWindow;
        }
        /// <summary>
        /// Sends a CreateWindow message describing the extension and window, but skips it when no
        /// name can be resolved. The using blocks dispose the message and its argument list once it
        /// has been sent.
        /// </summary>
        private static void NotifyNewWindow(IODKWindow window, Extension extension, CreateWindowData data, bool hasInternalApi)
        {
            var windowName = GetWindowNameFromId(window, extension);
            if (string.IsNullOrEmpty(windowName))
                return;

            using (var createArgs = MessagesFactory.CreateBrowserMessage(BrowserMessage.CreateWindow))
            using (var arguments = createArgs.Arguments)
            {
                // This flag comes from the Internal permission bit, independent of the
                // hasInternalApi parameter from the API container; both are sent.
                var hasInternal = (extension.ExtensionData.Permissions & (int)IxneVia.BL.Interfaces.ODKv2.Permissions.Internal) != 0;
                arguments.SetString((int)ApiProcessArgument.Name, extension.ExtensionData.Name);
                arguments.SetString((int)ApiProcessArgument.WindowName, windowName);
                arguments.SetBool((int)ApiProcessArgument.WindowHasInternalAPI, hasInternalApi);
                arguments.SetInt((int)ApiProcessArgument.Permissions, extension.ExtensionData.Permissions);
                arguments.SetBool((int)ApiProcessArgument.HasInternal, hasInternal);
                // The page URL is the request url up to its first '?', placed under the extension
                // scheme. Example: "page.html?x=1" gives a path of page.html.
                arguments.SetString((int)ApiProcessArgument.PageUrl, $"ixnevia-extension://{extension.ExtensionData.UID}/{data.url.Split(new[] { "?" }, StringSplitOptions.RemoveEmptyEntries)[0]}");
                // The ExtensionUid slot is filled with the window id, not with the extension's
                // UID.
                arguments.SetString((int)ApiProcessArgument.ExtensionUid, data.windowId);
                SetShouldWhitelistLocalhost(extension, data, arguments);

                window.Browser.WebBrowser.SendProcessMessage(createArgs);
            }
        }

        /// <summary>
        /// Sends false unless the extension is unpacked and the request has a debug URL override,
        /// the same condition DisableBlockTopBlockNavigate checks.
        /// </summary>
        private static void SetShouldWhitelistLocalhost(Extension extension, CreateWindowData data, Xilium.CefGlue.CefListValue arguments)
        {
            int argIndex = (int)ApiProcessArgument.ShouldWhitelistLocalhost;
            arguments.SetBool(argIndex, false);
            if (extension.ExtensionData.IsUnpacked && !String.IsNullOrEmpty(data.OverrideDebugUrl))
            {
                arguments.SetBool(argIndex, true);
            }
        }

        /// <summary>
        /// Prefers WindownIcon over Icon. It returns quietly on a null window, data that is not
        /// ExtensionData, or no icon, and logs any exception along with the window id.
        /// </summary>
        internal static void SetWindowIcon(Extension extension, IODKWindow window)
        {
            try
            {
                if (window == null)
                {
                    return;
                }

                var edata = (extension.ExtensionData as ExtensionData)?.Metadata;
                if (edata == null)
                {
                    return;
                }

                var icon = edata.WindownIcon ?? edata.Icon;
                if (icon == null)
                {
                    return;
                }

                window.SetWindowIcon(icon);
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, $"Error creating or setting window icon: {window.WindowID}");
            }
        }

        /// <summary>
        /// Flattens the Js and Css lists of every given script, keeping duplicates, and resolves
        /// each against PathOnDisk. Everything goes to the renderer in one message, and nothing is
        /// sent when both lists are empty.
        /// </summary>
        static void SendWindowContentScriptMessage(Extension i_Extension, IEnumerable<ContentScript> i_ContentScripts, IWebBrowserControl i_BrowserView)
        {
            List<string> js = new List<string>();
            List<string> css = new List<string>();

            foreach (var contentScript in i_ContentScripts)
            {
                if (contentScript.Js != null)
                {
                    js.AddRange(contentScript.Js);
                }
                if (contentScript.Css != null)
                {
                    css.AddRange(contentScript.Css);
                }
            }

            if (!js.Any() && !css.Any())
            {
                return;
            }

            using (var args = MessagesFactory.CreateBrowserMessage(BrowserMessage.UpdateContentScriptData))
            using (var jsScripts = Xilium.CefGlue.CefListValue.Create())
            using (var cssScripts = Xilium.CefGlue.CefListValue.Create())
            {
                foreach (var script in js)
                {
                    // Each path is appended at index Count. Path.Combine returns a rooted script
                    // path unchanged instead of joining it.
                    jsScripts.SetString(jsScripts.Count, Path.Combine(i_Extension.ExtensionData.PathOnDisk, script));
                }
                foreach (var style in css)
                {
                    cssScripts.SetString(cssScripts.Count, Path.Combine(i_Extension.ExtensionData.PathOnDisk, style));
                }
                using (var arguments = args.Arguments)
                {
                    arguments.SetList(((int)ApiProcessArgument.CssContentScripts), cssScripts);
                    arguments.SetList(((int)ApiProcessArgument.JSContentScripts), jsScripts);

                    i_BrowserView.WebBrowser.SendProcessMessage(Xilium.CefGlue.CefProcessId.Renderer, args);
                }
            }
        }

        /// <summary>
        /// Sends one renderer message holding a list of [API namespace, JSON init data] pairs, one
        /// for each of the Arx and Led permission bits that is set. Any exception is logged and
        /// nothing further is sent.
        /// </summary>
        static void SendLogitechInitializationMessageIfRelevant(Extension ext, IWebBrowserControl i_BrowserView)
        {
            try
            {
                var extData = (ext.ExtensionData as ExtensionData);
                var arxRelevant = (extData.Permissions & IxneVia.BL.Interfaces.ODKv2.Permissions.LogitechArx) != 0;
                var ledRelevant = (extData.Permissions & IxneVia.BL.Interfaces.ODKv2.Permissions.LogitechLed) != 0;

                if (!arxRelevant && !ledRelevant)
                {
                    return;
                }

                using (var args = MessagesFactory.CreateBrowserMessage(BrowserMessage.LogitechInit))
                using (var arguments = args.Arguments)
                using (var apiInits = Xilium.CefGlue.CefListValue.Create())
                using (var arxInitPair = Xilium.CefGlue.CefListValue.Create())
                using (var ledInitPair = Xilium.CefGlue.CefListValue.Create())
                {
                    var webAppSettings = ext.ExtensionData.Data as WebAppSettings;

                    if (arxRelevant)
                    {
                        var hardCodedArxAppFolder = webAppSettings?.LogitechData?.ArxData?.AppFolder;
                        // A null AppFolder stays null; otherwise the folder is resolved under the
                        // extension's PathOnDisk.
                        var arxAppFolder = hardCodedArxAppFolder == null ? null : Path.Combine(ext.ExtensionData.PathOnDisk, hardCodedArxAppFolder);

                        arxInitPair.SetString(0, Ixnevia.ODK.Common.Attributes.DynamicApi.GetApiNamespaceFromDynamicApi(typeof(Arx)));

                        // The Arx icon path is built from the metadata's IconPath.B under
                        // PathOnDisk.
                        var data = new Arx.ArxInitData()
                        {
                            AppFolder = arxAppFolder,
                            AppIcon = Path.Combine(ext.ExtensionData.PathOnDisk, extData.Metadata.IconPath.B)
                        };

                        arxInitPair.SetString(1, Newtonsoft.Json.JsonConvert.SerializeObject(data));

                        apiInits.SetList(apiInits.Count, arxInitPair);
                    }

                    if (ledRelevant)
                    {
                        var requiredLightingTypes = webAppSettings?.LogitechData?.LedData?.RequiredLightingTypes;

                        ledInitPair.SetString(0, Ixnevia.ODK.Common.Attributes.DynamicApi.GetApiNamespaceFromDynamicApi(typeof(Led)));
                        var data = new Led.LedInitData()
                        {
                            LightingTypes = requiredLightingTypes
                        };
                        ledInitPair.SetString(1, Newtonsoft.Json.JsonConvert.SerializeObject(data));

                        apiInits.SetList(apiInits.Count, ledInitPair);
                    }

                    // At least one flag got past the early return, so a pair was always added; the
                    // check still guards the send.
                    if (apiInits.Count > 0)
                    {
                        arguments.SetList((int)ApiProcessArgument.LogitechArgument, apiInits);
                        i_BrowserView.WebBrowser.SendProcessMessage(Xilium.CefGlue.CefProcessId.Renderer, args);
                    }
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to initialize Logitech APIs:", ex);
            }
        }

        /// <summary>
        /// True only for unpacked extensions whose request carries a non-empty OverrideDebugUrl.
        /// </summary>
        private static bool DisableBlockTopBlockNavigate(Extension extension, CreateWindowData data)
        {
            if (!extension.ExtensionData.IsUnpacked)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(data.OverrideDebugUrl))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps each distinct match pattern to a list holding the css and js script paths of every
        /// content script that lists it. The list slots are indexed by the ApiProcessArgument
        /// values. Patterns with no Js or Css are left out, but the message is sent even when the
        /// dictionary ends up empty.
        /// </summary>
        static void SendMatchesContentScriptMessage(Extension i_Extension, IEnumerable<ContentScript> i_ContentScripts, IWebBrowserControl i_BrowserView)
        {
            using (var args = MessagesFactory.CreateBrowserMessage(BrowserMessage.UpdateMatchesContentScriptData))
            using (var dict = Xilium.CefGlue.CefDictionaryValue.Create())
            {
                HashSet<string> uniqueMatches = new HashSet<string>();
                foreach (var contentScript in i_ContentScripts)
                {
                    // The HashSet keeps each pattern once, even when several scripts list it; the
                    // order in which patterns are then visited is not defined.
                    foreach (var match in contentScript.Matches.Where(match => !uniqueMatches.Contains(match)))
                    {
                        uniqueMatches.Add(match);
                    }
                }

                foreach (var match in uniqueMatches)
                {
                    List<string> js = new List<string>();
                    List<string> css = new List<string>();
                    // i_ContentScripts is a lazy Where over the manifest list, so its filter runs
                    // again on each pass of this loop.
                    foreach (var contentScript in i_ContentScripts.Where(x => x.Matches.Contains(match)))
                    {
                        if (contentScript.Js != null)
                        {
                            js.AddRange(contentScript.Js);
                        }

                        if (contentScript.Css != null)
                        {
                            css.AddRange(contentScript.Css);
                        }
                    }

                    if (!js.Any() && !css.Any())
                    {
                        continue;
                    }

                    var jsScripts = Xilium.CefGlue.CefListValue.Create();
                    foreach (var script in js)
                    {
                        jsScripts.SetString(jsScripts.Count, Path.Combine(i_Extension.ExtensionData.PathOnDisk, script));
                    }

                    var cssScripts = Xilium.CefGlue.CefListValue.Create();
                    foreach (var style in css)
                    {
                        cssScripts.SetString(cssScripts.Count, Path.Combine(i_Extension.ExtensionData.PathOnDisk, style));
                    }

                    using (var jsCssForMatches = Xilium.CefGlue.CefListValue.Create())
                    {
                        // Inside each per-pattern list, the CssContentScripts and JSContentScripts
                        // indices pick the slots, mirroring the layout of the window
                        // content-script message.
                        jsCssForMatches.SetList(((int)ApiProcessArgument.CssContentScripts), cssScripts);
                        jsCssForMatches.SetList(((int)ApiProcessArgument.JSContentScripts), jsScripts);

                        // The dictionary key is the raw match pattern string as written in the
                        // manifest.
                        dict.SetList(match, jsCssForMatches);
                    }
                }

                using (var arguments = args.Arguments)
                {
                    arguments.SetDictionary((int)(ApiProcessArgument.Matches), dict);
                    i_BrowserView.WebBrowser.SendProcessMessage(Xilium.CefGlue.CefProcessId.Renderer, args);
                }
            }
        }
    }
}
