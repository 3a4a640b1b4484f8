using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using Ixnevia.Extensions.Validation;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2.AppSettings;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Extensions;
using IxneVia.Client.Core.ODKv2.Crash;
using IxneVia.Client.Core.ODKv2.LaunchEvents;
using IxneVia.Client.Core.ODKv2.Windowing;
using IxneVia.Client.Core.Windows;

using eLaunchEventType = IxneVia.BL.Interfaces.ODKv2.AppSettings.eLaunchEventType;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// An app made of web pages: it opens the manifest's start window on launch and the other
    /// windows on request, keeps them in its window host, relaunches after a renderer crash when
    /// the manifest asks for it, and is launched by the manifest's launch events. It runs while
    /// any of its windows is open.
    /// </summary>
    public class ExtensionWebApp : Extension
    {
        internal static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Raised with the renderer of each app window that opens.
        /// </summary>
        public static event EventHandler<IxneviaTaskInfo> OnExtensionTaskInfo;

        private const string kWindowIdPrefix = "Window_Extension_";

        private readonly object m_Owner;
        private readonly List<IxneviaTaskInfo> m_RendererInfos = new List<IxneviaTaskInfo>();
        private readonly Dictionary<string, DevToolsHelper> m_DevTools = new Dictionary<string, DevToolsHelper>();
        private bool m_Closing;
        private bool m_Crashed;

        /// <summary>
        /// i_Owner is the browser that hosts the app, null for an app of its own. With
        /// i_SkipInitialization the subclass registers the hotkeys and launch events itself.
        /// </summary>
        public ExtensionWebApp(IExtensionsService service, object i_Owner, IExtensionData i_Data, bool i_SkipInitialization = false, IGamesManagerService i_GamesManager = null)
            : base(service, i_Data)
        {
            m_Owner = i_Owner;
            WindowHost = new ExtensionWindowHost();
            if (!i_SkipInitialization)
                InitializeHotkeysAndEvents(i_Data as ExtensionData, isNative: true, isFullWebview: true);
        }

        public new ExtensionData ExtensionData => base.ExtensionData as ExtensionData;

        protected WebAppSettings Settings => ExtensionData?.Data as WebAppSettings;

        private ExtensionWebAppUserAgentUtil m_UserAgentUtil;

        /// <summary>
        /// Whether the app's pages send the client's user agent to the requested site (the sites
        /// its manifest connects to, the ignored domains without a new agent); o_Agent is the
        /// agent to send, or null.
        /// </summary>
        public bool OverrideCustomAgent(string i_Url, Xilium.CefGlue.CefUrlParts i_RequestUrl, out string o_Agent)
        {
            m_UserAgentUtil = m_UserAgentUtil ?? new ExtensionWebAppUserAgentUtil(Settings);
            return m_UserAgentUtil.UseIxneviaClientUA(i_RequestUrl, out o_Agent);
        }

        public ExtensionWindowHost WindowHost { get; }

        public IODKWindow MainWindow => WindowHost.GetMainWindow();

        public List<LaunchEventBase> LaunchEvents { get; protected set; }

        public List<IxneviaHotKey> Hotkeys { get; } = new List<IxneviaHotKey>();

        /// <summary>
        /// The renderer process of the main window, as last seen.
        /// </summary>
        public int LastProcessId { get; protected set; }

        public AppLaunchSource LastLaunchSource { get; private set; } = AppLaunchSource.unknown;

        public override bool IsRunning => MainWindow != null;

        /// <summary>Whether the app's replays keep a capture stream of the engine going.</summary>
        public bool HasActiveStreaming() => ExtensionCaptureService.GetExtensionReplayController(this)?.IsRunning() == true;

        internal override bool IsVisible => WindowHost.Snapshot().Any(x => x.IsVisible);

        protected bool WillRelaunchAfterCrash => !_disposed && Settings?.AutoRelaunchOnCrash == true;

        #region Hotkeys and launch events

        protected void InitializeHotkeysAndEvents(ExtensionData i_Data, bool isNative, bool isFullWebview)
        {
            Hotkeys.Clear();
            var settings = i_Data?.Data as WebAppSettings;
            if (settings?.HotKeysSettings != null)
            {
                foreach (var pair in settings.HotKeysSettings)
                {
                    Hotkeys.Add(new IxneviaExtensionHotKey
                    {
                        Name = pair.Key,
                        HotKeyTitle = pair.Value.Title,
                        ExtensionUID = UID,
                        AssociatedAppId = UID,
                        ActionType = pair.Value.ActionType,
                        ShowOnSettings = true,
                    });
                }
            }

            RegisterLaunchEvents();
        }

        /// <summary>
        /// One launch event object for each game launch event of the manifest.
        /// </summary>
        protected virtual void RegisterLaunchEvents(bool isNewInstallation = false)
        {
            UnregisterLaunchEvents();

            LaunchEvent[] events = Settings?.LaunchEvents;
            if (events == null || events.Length == 0)
                return;

            LaunchEvents = new List<LaunchEventBase>();
            foreach (LaunchEvent evt in events.Where(x => x.Event == eLaunchEventType.GameLaunch || x.Event == eLaunchEventType.AllGamesLaunch))
                LaunchEvents.Add(new LaunchEventGameLaunched(evt, this).Init(isNewInstallation));
        }

        protected void UnregisterLaunchEvents()
        {
            LaunchEvents?.ForEach(x => x.Dispose());
            LaunchEvents = null;
        }

        /// <summary>
        /// Whether a launch event tracks the games it launches for (with i_Unsupported: also the
        /// games it does not launch for).
        /// </summary>
        public bool HasTarckedLaunchEvents(bool i_Unsupported = false)
        {
            return LaunchEvents?.Any(x => x.IncludeTracking && (!i_Unsupported || x.IncludeUnsupportedGames)) == true;
        }

        public bool IsOwnedBrowser(int i_BrowserId)
        {
            if (m_Owner is IWebBrowser owner && owner.Identifier == i_BrowserId)
                return true;
            return WindowHost.Snapshot().Any(x => x.Browser?.WebBrowser?.Identifier == i_BrowserId);
        }

        #endregion

        #region Launch

        protected override void DoLaunch(object i_Parameter, bool silent = true)
        {
            DoLaunch(i_Parameter, null, silent);
        }

        /// <summary>
        /// Shows the running app, or opens its start window. A launch event that starts minimized
        /// leaves the window minimized.
        /// </summary>
        protected internal virtual void DoLaunch(object i_Parameter, LaunchEvent i_LaunchEvent, bool silent = true)
        {
            if (_disposed)
                throw new ObjectDisposedException(UID);

            var parameters = i_Parameter as LaunchAppParameters;
            AppLaunchSource source = i_LaunchEvent != null ? AppLaunchSource.autolaunch : AppLaunchSource.unknown;
            ExtensionWebAppUtils.UpdateLauncherSource(parameters, ref source);
            LastLaunchSource = source;

            IODKWindow main = MainWindow;
            if (main == null)
            {
                WebAppSettings settings = Settings;
                ExtensionWindowData startWindow = null;
                if (settings?.Windows != null && !string.IsNullOrEmpty(settings.StartWindow) &&
                    settings.Windows.TryGetValue(settings.StartWindow, out startWindow) && startWindow.Name == null)
                {
                    startWindow.Name = settings.StartWindow;
                }

                // An app of a background page only (the manifest's "background_page") runs that page.
                if (startWindow == null && !string.IsNullOrEmpty(settings?.BackgroundPage))
                    startWindow = new ExtensionWindowData { Name = "background", File = settings.BackgroundPage, IsBackgroundPage = true };

                if (startWindow == null)
                    throw new InvalidDataException("the app declares no start window: " + UID);

                CreateExtensionWindow(startWindow, parameters?.Origin, kWindowIdPrefix + UID);
                main = MainWindow;
            }
            else if (i_LaunchEvent?.StartMinimized != true)
            {
                main.Restore();
                main.BringToFront();
            }

            if (i_LaunchEvent?.StartMinimized == true)
                main?.MinimizeWindow();

            if (IsContentValidationEnabled())
                ValidateContentAsync(silent);

            base.DoLaunch(i_Parameter, silent);
        }

        /// <summary>
        /// Opens a window of the manifest; the first one opened is the main window.
        /// </summary>
        protected virtual void CreateExtensionWindow(ExtensionWindowData windowData, string callerName, string windowId = null)
        {
            windowId = windowId ?? kWindowIdPrefix + UID + "_" + windowData.Name;
            bool isMain = MainWindow == null;

            IODKWindow window = WindowCreator.Create(windowId, this, windowData, isMain, callerName);
            if (window == null)
                throw new InvalidOperationException("window creation failed: " + windowId);

            WindowHost.AddWindow(window, isMain);
            window.Closed += (sender, args) => OnWindowClosed(window);
            if (window.Browser?.WebBrowser != null)
                window.Browser.WebBrowser.ProcessTerminated += (sender, args) => OnRendererTerminated(window, args);

            if (!windowData.IsBackgroundPage)
                window.ShowWindow();
        }

        private void OnWindowClosed(IODKWindow i_Window)
        {
            lock (m_RendererInfos)
                m_RendererInfos.RemoveAll(x => x.ODKWindow == i_Window);

            bool mainClosed = MainWindow == i_Window;
            bool anyLeft = WindowHost.RemoveWindow(i_Window);

            // The app ends with its main window: the other windows close with it, and the last
            // of them to close reports the app closed.
            if (mainClosed && anyLeft)
            {
                foreach (IODKWindow window in WindowHost.Snapshot())
                    window.CloseWindow();
            }

            if (anyLeft)
                return;

            OnAppClosed(m_Closing || !m_Crashed ? ExtensionTerminationReason.Closed : ExtensionTerminationReason.Crashed);
        }

        private void OnAppClosed(ExtensionTerminationReason i_Reason)
        {
            m_Closing = false;
            m_Crashed = false;
            (_service as ODKv2ExtensionManager)?.OnWebAppClosed(this, i_Reason);
        }

        public override void Close()
        {
            m_Closing = true;
            IODKWindow[] windows = WindowHost.Snapshot();
            if (windows.Length == 0)
            {
                m_Closing = false;
                return;
            }

            foreach (IODKWindow window in windows)
                window.CloseWindow();
        }

        /// <summary>
        /// The app's windows get a new renderer when an updated version replaces a running one.
        /// </summary>
        protected virtual void OnUpdatedExtensionReplacedRunningOldOne()
        {
        }

        internal void ReplaceRunningOldOne()
        {
            if (OldExtension is ExtensionWebApp old && old.IsRunning)
            {
                old.Close();
                OnUpdatedExtensionReplacedRunningOldOne();
            }
        }

        #endregion

        #region Crash

        private void OnRendererTerminated(IODKWindow i_Window, ProcessTerminatedEventArgs i_Args)
        {
            if (i_Args == null || !i_Args.Crashed || i_Window != MainWindow)
                return;

            OnAppCrashed(i_Args.Reason);
        }

        /// <summary>
        /// Reports the crash and, when the manifest asks for it, opens the app again.
        /// </summary>
        protected virtual void OnAppCrashed(ProcessTerminationStatus? status)
        {
            bool relaunch = WillRelaunchAfterCrash;
            ExtensionCrashHandler.Instance.OnExtensionCrash(this, status);

            m_Crashed = true;
            foreach (IODKWindow window in WindowHost.Snapshot())
                window.CloseWindow();
            if (relaunch)
            {
                RunOnGUI.RunGUIAsyncWithError(() =>
                {
                    if (!_disposed && !IsRunning)
                        DoLaunch(new LaunchAppParameters { Origin = LaunchAppParameters.OriginCaller.Relaunch });
                });
            }
        }

        /// <summary>
        /// Tells the app's pages that the game events provider crashed (and whether it comes back).
        /// </summary>
        public void InformGameEventsConsumerOnProviderCrash(bool i_IsRelaunched)
        {
            string script = "window.dispatchEvent(new CustomEvent('ow-gep-crashed', { detail: { relaunched: " + (i_IsRelaunched ? "true" : "false") + " } }));";
            foreach (IODKWindow window in WindowHost.Snapshot())
                ExecuteScriptAsync(script, window.WindowID);
        }

        /// <summary>
        /// The executable name of the app's renderers (without .exe), as crash dumps are named.
        /// </summary>
        public virtual string GetRendererProcessName()
        {
            string path = this.GetBrowserProcessPathOrDefault();
            return string.IsNullOrEmpty(path) ? "ixnevia-browser" : Path.GetFileNameWithoutExtension(path);
        }

        public virtual void AddFilesToCrashLog(Ionic.Zip.ZipFile zip, int processId)
        {
        }

        public virtual void PostUploadCrashLogs()
        {
        }

        #endregion

        #region Content validation

        public virtual bool IsContentValidationEnabled()
        {
            return Features.kExtensionValidation.Enabled && ExtensionData?.IsUnpacked == false;
        }

        protected virtual bool IsContentValid(ContentVerifier.eFailureReason validationResult)
        {
            return validationResult == ContentVerifier.eFailureReason.Success;
        }

        /// <summary>
        /// An app whose files fail the check is closed.
        /// </summary>
        protected virtual void OnInvalidExtension(ContentVerifier.eFailureReason reason, bool silent = true)
        {
            s_Logger.LogError("app '" + UID + "' failed content validation: " + reason);
            Close();
        }

        private ContentVerifier CreateVerifier()
        {
            return new ContentVerifier(new ExtensionInfo
            {
                UID = UID,
                PathOnDisk = ExtensionData.PathOnDisk,
                Version = ExtensionData.Version,
                Unpacked = ExtensionData.IsUnpacked,
            });
        }

        private async void ValidateContentAsync(bool silent)
        {
            try
            {
                ContentVerifier.eFailureReason result;
                using (ContentVerifier verifier = CreateVerifier())
                    result = await verifier.Verify(false);
                if (!IsContentValid(result))
                    RunOnGUI.RunGUIAsyncWithError(() => OnInvalidExtension(result, silent));
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("content validation of '" + UID + "' failed", ex);
            }
        }

        /// <summary>
        /// The app's file, or null when it is missing or (unless i_SkipValidation) fails its hash.
        /// </summary>
        public async Task<Stream> GetResourceWithValidation(string i_RelativePath, bool i_SkipValidation)
        {
            if (GetExtensionResourcePath(i_RelativePath) == null)
                return null;

            if (!i_SkipValidation)
            {
                ContentVerifier.eFailureReason result;
                using (ContentVerifier verifier = CreateVerifier())
                    result = await verifier.VerifyResource(i_RelativePath.Replace('\\', '/'));
                if (!IsContentValid(result))
                {
                    s_Logger.LogWarning("resource '" + i_RelativePath + "' of '" + UID + "' failed validation: " + result);
                    return null;
                }
            }

            return GetResource(i_RelativePath);
        }

        #endregion

        #region Renderers, logs and dev tools

        public bool IsRendererInfoMissing(IODKWindow i_Window)
        {
            lock (m_RendererInfos)
                return !m_RendererInfos.Any(x => x.ODKWindow == i_Window);
        }

        public void AddRendererInfo(IxneviaTaskInfo i_Info)
        {
            i_Info.IsMainWindow = i_Info.ODKWindow != null && i_Info.ODKWindow == MainWindow;
            if (i_Info.IsMainWindow)
                LastProcessId = i_Info.ProcessId;

            lock (m_RendererInfos)
            {
                m_RendererInfos.RemoveAll(x => x.ODKWindow == i_Info.ODKWindow);
                m_RendererInfos.Add(i_Info);
            }

            OnExtensionTaskInfo?.Invoke(this, i_Info);
        }

        public List<IxneviaTaskInfo> GetRenderersInfo()
        {
            lock (m_RendererInfos)
                return m_RendererInfos.ToList();
        }

        public IWebBrowserControl GetControlBrowserInfoByWindowName(string i_WindowName, string i_WindowId)
        {
            IODKWindow[] windows = WindowHost.Snapshot();
            IODKWindow window = windows.FirstOrDefault(x => !string.IsNullOrEmpty(i_WindowId) && x.WindowID == i_WindowId)
                ?? windows.FirstOrDefault(x => string.Equals(x.WindowName, i_WindowName, StringComparison.OrdinalIgnoreCase));
            return window?.Browser;
        }

        /// <summary>
        /// The log file of a page of the app: one file for each window, in the app's folder of
        /// the apps log folder.
        /// </summary>
        public string GetLogPath(IWebBrowser i_View)
        {
            string name = string.IsNullOrEmpty(i_View?.WindowName) ? "background" : i_View.WindowName;
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return Path.Combine(HelperCommonConfiguration.LogsFolder, "Apps", ExtensionData?.DisplayName ?? UID, name + ".html.log");
        }

        internal override void OpenDevToolsWindow(string i_WindowName = "", bool openAsCEFDefaultStyle = false)
        {
            if (Settings?.DisableDevtools == true && !ExtensionData.IsUnpacked)
                return;

            IODKWindow window = string.IsNullOrEmpty(i_WindowName)
                ? MainWindow
                : WindowHost.Snapshot().FirstOrDefault(x => string.Equals(x.WindowName, i_WindowName, StringComparison.OrdinalIgnoreCase));
            if (window?.Browser == null)
                return;

            string key = window.WindowID ?? string.Empty;
            if (!m_DevTools.TryGetValue(key, out DevToolsHelper helper))
            {
                helper = new DevToolsHelper(window.Browser);
                m_DevTools[key] = helper;
            }

            helper.OpenDevTool(ExtensionData?.DisplayName ?? UID, window.WindowName, true, openAsCEFDefaultStyle);
        }

        /// <summary>
        /// The name of the app window whose dev tools page is at the url, or null.
        /// </summary>
        public string GetWindowDisplayNameByDevToolsUrl(string i_Url)
        {
            if (string.IsNullOrEmpty(i_Url))
                return null;

            foreach (KeyValuePair<string, DevToolsHelper> pair in m_DevTools)
            {
                string url = pair.Value.FullDevToolsUrl;
                if (!string.IsNullOrEmpty(url) && i_Url.StartsWith(url, StringComparison.OrdinalIgnoreCase))
                    return (ExtensionData?.DisplayName ?? UID) + " - " + (WindowHost.GetWindow(pair.Key)?.WindowName ?? pair.Key);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Hands a remote command to the running app's pages.
        /// </summary>
        public void NotifyExceuteRemoteCommand(string i_CommandId)
        {
            string script = "window.dispatchEvent(new CustomEvent('ow-remote-command', { detail: { id: " + Newtonsoft.Json.JsonConvert.ToString(i_CommandId) + " } }));";
            foreach (IODKWindow window in WindowHost.Snapshot())
                ExecuteScriptAsync(script, window.WindowID);
        }

        public override bool ExecuteScriptAsync(string script, string windowId, out string error)
        {
            IODKWindow window = string.IsNullOrEmpty(windowId) ? MainWindow : WindowHost.GetWindow(windowId);
            IWebBrowser browser = window?.Browser?.WebBrowser;
            if (browser == null)
            {
                error = "no such window: " + windowId;
                return false;
            }

            browser.ExecuteJavaScript(script, null);
            error = null;
            return true;
        }

        public override void Dispose()
        {
            UnregisterLaunchEvents();
            foreach (DevToolsHelper helper in m_DevTools.Values)
                helper.Dispose();
            m_DevTools.Clear();
            base.Dispose();
        }
    }
}
