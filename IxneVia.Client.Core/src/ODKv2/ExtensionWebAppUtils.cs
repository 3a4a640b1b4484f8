/*
 * Gathers small pieces of extension support. Static helpers map launch parameters to a
 * launch-source value, fold window states into lowercase strings, and build a comma-separated list
 * of enabled feature names. PackagesPageHostDummy is a built-in extension that wires the packages
 * API into a browser and tears it down when the browser is disposed. ExtensionOWOBS follows
 * overlay streaming events to point the overlay at the ow-obs binary, report its crashes, and
 * collect or delete its crash dump files. Two plain classes describe JSON update info.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Ixnevia.Extensions;
using Ixnevia.Cef;
using IxneVia.BL.Interfaces.OWCommandLine;
using System.IO;
using IxneVia.Client.Core.Utils;

namespace IxneVia.Client.Core.ODKv2
{

  
    sealed internal class ExtensionWebAppUtils
    {
        /// <summary>
        /// Leaves source unchanged when param is null or its origin has no mapping. Command-line
        /// launches become desktopshortcut for "-from-desktop", startmenu for "-from-startmenu",
        /// and commandline for any other or non-string parameter.
        /// </summary>
        internal static void UpdateLauncherSource(LaunchAppParameters param, ref Extension.AppLaunchSource source)
        {
            if (param == null) return;

            if (param.Origin == LaunchAppParameters.OriginCaller.Dock)
                source = Extension.AppLaunchSource.dock;
            else if (param.Origin == LaunchAppParameters.OriginCaller.LaunchEvent)
                source = Extension.AppLaunchSource.autolaunch;
            else if (param.Origin == LaunchAppParameters.OriginCaller.UrlProtocolScheme)
                source = Extension.AppLaunchSource.urlscheme;
            else if (param.Origin == LaunchAppParameters.OriginCaller.CommandLine)
            {
                source = Extension.AppLaunchSource.commandline;
                var arg = param.Parameter as string;
                if (arg == "-from-desktop")
                    source = Extension.AppLaunchSource.desktopshortcut;
                else if (arg == "-from-startmenu")
                    source = Extension.AppLaunchSource.startmenu;
            }
            else if (param.Origin == LaunchAppParameters.OriginCaller.Hotkey)
                source = Extension.AppLaunchSource.hotkey;
            else if (param.Origin == LaunchAppParameters.OriginCaller.Store)
                source = Extension.AppLaunchSource.store;
            else if (param.Origin == LaunchAppParameters.OriginCaller.Tray)
                source = Extension.AppLaunchSource.tray;
            else if (param.Origin == LaunchAppParameters.OriginCaller.ODK)
                source = Extension.AppLaunchSource.odk;
        }

        /// <summary>
        /// All four minimized variants collapse to "minimized"; for example, RedockMinimized gives
        /// "minimized". Any other state yields its enum name in lowercase.
        /// </summary>
        internal static string ConvertToOldState(IxneVia.Client.Core.Windows.eOWWindowState state)
        {
            if (state == IxneVia.Client.Core.Windows.eOWWindowState.Minimized || state == IxneVia.Client.Core.Windows.eOWWindowState.BackMinimized ||
                state == IxneVia.Client.Core.Windows.eOWWindowState.FullScreenMinimized || state == IxneVia.Client.Core.Windows.eOWWindowState.RedockMinimized)
            {
                return IxneVia.Client.Core.Windows.eOWWindowState.Minimized.ToString().ToLower();
            }

            return state.ToString().ToLower();
        }

        /// <summary>
        /// Appends flags in a fixed order: automation; the self-uninstall flag when the extension
        /// UID qualifies, with a null extension checked as an empty UID; the crash-simulation flag;
        /// then every enabled feature. The trailing comma is removed, so only automation enabled
        /// gives "automation", and nothing enabled gives an empty string.
        /// </summary>
        internal static string GetFeatureFlags(IExtension ext = null)
        {
            string enabledFeatures = string.Empty;
            if (IxneviaCommandLine.ForCurrentProcess.OWAPIAutomationEnabled)
                enabledFeatures += "automation,";

            if ((ext?.UID ?? string.Empty).IsSelfUninstallOnly())
                enabledFeatures += Features.kSelfUninstallOnly.Name + ",";

            if (IxneviaCommandLine.ForCurrentProcess.EnableSimulateAppCrashApi)
                enabledFeatures += Features.kSimulateCrashApi.Name + ",";

            IxneVia.Client.CommonUtils.Features.FeatureList.Instance.AllFeatures.Where(f => f.Enabled == true).ForEach(f => { enabledFeatures += f.Name + ","; });

            if (enabledFeatures.EndsWith(","))
                enabledFeatures = enabledFeatures.Remove(enabledFeatures.Length - 1, 1);

            return enabledFeatures;
        }
    }

    /// <summary>
    /// Built-in extension under UID "packagespage" that hosts the packages API. Either the browser
    /// constructor supplies a browser directly, or the parameterless constructor is followed by
    /// Init with a window whose browser is used.
    /// </summary>
    internal class PackagesPageHostDummy : ExtensionBuiltIn
    {     
        private readonly Ixnevia.Cef.Browser.Views.IWebBrowser           webBrowser;         

        private Windows.IODKWindow                                        window          = null;
        private IxneviaApiContainer                              apiContiner     = null;
        private IxneVia.Client.CommonUtils.Helper.ProcessQueue<Action>   invokeEventsThread;
        private IxneviaExtensions    ixneviaExtensions;
        private bool                  init;

        /// <summary>
        /// Prefers the browser passed to the constructor and otherwise reaches it through the
        /// window. A non-null window must implement IWebBrowserControlContainer, or the cast
        /// throws.
        /// </summary>
        private Ixnevia.Cef.Browser.Views.IWebBrowser WebBrowser
        {
            get => webBrowser ?? ((Ixnevia.Cef.Browser.Views.IWebBrowserControlContainer)window)?.Browser?.WebBrowser;
        }
        
        internal PackagesPageHostDummy() : this(null, null)
        {
        }

        /// <summary>
        /// Has no effect once initialized or when a browser was supplied at construction. InitApi
        /// still returns early if the window yields no browser or apiContiner is null; init then
        /// stays false, so Init can be called again.
        /// </summary>
        internal void Init(Windows.IODKWindow window, IxneviaApiContainer apiContiner)
        {
            if (init || WebBrowser != null) return;
            this.window      = window;
            this.apiContiner = apiContiner;
            InitApi();
        }


        internal PackagesPageHostDummy(Ixnevia.Cef.Browser.Views.IWebBrowser webBrowser, IxneviaApiContainer apiContiner)
            : base(null,
                             new BL.ODKAdapters.ExtensionData()
                             {
                                 UID = "packagespage",
                                 Metadata = new BL.ODKAdapters.ExtensionMetadata()
                                 {
                                     Name = "Packages Page",
                                     Version = new Version("1.0.0"),
                                     Author = "Ixnevia",
                                     DockButtonTitle = "Packages Page"
                                 },
                                 BasicMetadata = new BL.ODKAdapters.ExtensionBasicMetadata()
                                 {
                                     Version = new Version("1.0.0"),
                                     Name = "Packages Page",
                                     Author = "Ixnevia"
                                 }
                             })
        {
            this.webBrowser = webBrowser;
            this.apiContiner = apiContiner;
            // Actions run one by one on a queue named after the UID. An exception from an action
            // is caught and discarded.
            invokeEventsThread = new IxneVia.Client.CommonUtils.Helper.ProcessQueue<Action>(action =>
            {
                try
                {
                    action();
                }
                catch (Exception) { }
            }, $"event invoker {UID}");
            // With the parameterless constructor both arguments are null, so this returns
            // immediately and setup waits for Init.
            InitApi();
        }

        private void InitApi()
        {
            // Setting init before starting the queue makes this run at most once per instance,
            // even after disposal.
            if (init || WebBrowser == null || apiContiner == null) return;
            init = true;
            invokeEventsThread.Start();

            AddPackagesAPI();
            // Teardown is tied to the browser's lifetime rather than to this object.
            WebBrowser.Disposed += OnWebBrowserDisposed;            
        }

        private void AddPackagesAPI()
        {
            ixneviaExtensions = new IxneviaExtensions(WebBrowser, this);
            // The internal API is created only when the window's browser does not already expose
            // one. With no window the check is false, so one is created.
            if (!((((Ixnevia.Cef.Browser.Views.IWebBrowserControlContainer)window)?.Browser as IIxneviaApiContainer)?.HasInternalApi ?? false))
            {
                apiContiner.IxneviaInternal = new IxneviaInternalApi(WebBrowser, this, apiContiner.ExtensionDataService, apiContiner.ExtensionsService);
            }
        }

        /// <summary>
        /// Disposes the queue, the packages API and the container, then clears the fields. The
        /// handler is detached before window is cleared, because WebBrowser may be resolved through
        /// the window.
        /// </summary>
        private void OnWebBrowserDisposed(object sender, EventArgs e)
        {
            invokeEventsThread?.Dispose();
            ixneviaExtensions?.Dispose();
            apiContiner?.Dispose();
            if (WebBrowser != null)
                WebBrowser.Disposed -= OnWebBrowserDisposed;
            apiContiner = null;
            window = null;
            invokeEventsThread = null;
            ixneviaExtensions = null;
        }

        /// <summary>
        /// Before InitApi runs, this returns a queue that has not been started; after the browser
        /// is disposed, it returns null.
        /// </summary>
        public override IxneVia.Client.CommonUtils.Helper.ProcessQueue<Action> InvokeEventsThread => invokeEventsThread;
        public override bool IsRunning => true;

        internal override bool IsVisible => true;

        public static void OpenPackagesPage(bool inWindow = false, string url = null)
        {
            BL.Framework.RunOnGUI.RunGUIAsyncWithError(() =>
            {
                if (inWindow)
                {
                    IxneviaPackagesWindow.Instance.Show(url);
                }
                else
                {
                    ViewModels.WindowsManager.Instance?.BrowserManagerObj?.OpenUrl_OBT(string.IsNullOrEmpty(url) ? "ixnevia://packages" : url, "Packages");
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
    }

    /// <summary>
    /// JSON envelope for update data: a protocol number and the per-app entries.
    /// </summary>
    internal class ExtensionsUpdateInfo
    {
        [Newtonsoft.Json.JsonProperty("protocol")]
        public double Protocol { get; set; }

        [Newtonsoft.Json.JsonProperty("apps")]
        public ExtensionUpdateInfo[] Apps { get; set; }
    }

    /// <summary>
    /// Component extension for the ow-obs streaming binary. It keeps its overlay event
    /// subscriptions from construction until Dispose.
    /// </summary>
    public sealed class ExtensionOWOBS : ComponentExtension
    {
        /// <summary>
        /// Process id of the last reported crash; a repeat from the same process is skipped.
        /// Because it starts at 0, a report for process id 0 is also skipped.
        /// </summary>
        private int _lastErrorReportProcessId = 0;

        public ExtensionOWOBS(Ixnevia.Extensions.IExtensionsService service, BL.ODKAdapters.ExtensionData data)
            : base(service, data)
        {
            IxneVia.Client.BL.LoginSession.Instance.OverlayService.StreamingErrorEvent += OverlayService_StreamingErrorEvent;
            IxneVia.Client.BL.LoginSession.Instance.OverlayService.StreamingStoppedEvent += OverlayService_StreamingStoppedEvent;

            if (!IxneVia.Client.BL.LoginSession.Instance.OverlayService.OverlayStarted)
            {
                // The overlay is not running yet, so the path update waits for OnOverlayReady.
                IxneVia.Client.BL.LoginSession.Instance.OnOverlayReady += Instance_OnOverlayReady;
            }
            else
            {
                UpdateOWOBSPath();
            }
            ExtensionWebApp.s_Logger.LogInfo("ow-obs extension loaded " + $"'{data?.BasicMetadata?.Version}': {data?.PathOnDisk}");
        }

        public override void Dispose()
        {
            IxneVia.Client.BL.LoginSession.Instance.OverlayService.StreamingErrorEvent -= OverlayService_StreamingErrorEvent;
            IxneVia.Client.BL.LoginSession.Instance.OverlayService.StreamingStoppedEvent -= OverlayService_StreamingStoppedEvent;
            // Removing a handler that was never added is a no-op, so this is valid whichever
            // constructor branch ran.
            IxneVia.Client.BL.LoginSession.Instance.OnOverlayReady -= Instance_OnOverlayReady;
            base.Dispose();
        }

        public override string GetRendererProcessName()
        {
            return "ow-obs";
        }

        const string kOWOBSFFmpgeMux = "owobs-ffmpeg-mux.exe";

        /// <summary>
        /// Adds every file in the crash dump folder whose name starts with the ffmpeg-mux
        /// executable name; processId is not used for filtering. Any error stops the scan and is
        /// ignored.
        /// </summary>
        public override void AddFilesToCrashLog(Ionic.Zip.ZipFile zip, int processId)
        {
            try
            {
                Directory.GetFiles(IxneVia.Client.CommonUtils.HelperCommonConfiguration.AppsWindowsCrashDumpFolder).ForEach(x =>
                {
                    if (new FileInfo(x).Name.StartsWith(kOWOBSFFmpgeMux))
                    {
                        zip.AddFile(x);
                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the same set of files that AddFilesToCrashLog collects. Each failed delete is
        /// ignored, and the remaining files are still processed.
        /// </summary>
        public override void PostUploadCrashLogs()
        {
            try
            {
                Directory.GetFiles(IxneVia.Client.CommonUtils.HelperCommonConfiguration.AppsWindowsCrashDumpFolder).ForEach(x =>
                {
                    if (new FileInfo(x).Name.StartsWith(kOWOBSFFmpgeMux))
                    {
                        try
                        {
                            System.IO.File.Delete(x);
                        }
                        catch
                        {

                        }
                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Needs a started overlay and an existing obs\bin\64bit\ow-obs.exe under PathOnDisk. The
        /// run-as-admin registry entry for that path is removed before the path is handed to the
        /// streaming service, and failures are logged.
        /// </summary>
        private void UpdateOWOBSPath()
        {
            try
            {
                var overlay = IxneVia.Client.BL.LoginSession.Instance.OverlayService;

                if (!overlay.OverlayStarted) return;

                var pathToOBSBinaries = Path.Combine(ExtensionData.PathOnDisk, @"obs\bin\64bit\ow-obs.exe");
                if (!System.IO.File.Exists(pathToOBSBinaries))
                {
                    ExtensionWebApp.s_Logger.LogWarning("invalid new ow-obs path (file not found): " + pathToOBSBinaries);
                    return;
                }

                CommonUtils.Utils.RegistryHelper.RemoveRunAsAdminProcess(pathToOBSBinaries);

                if (!overlay.Streaming.UpdateOWOBSPath(pathToOBSBinaries))
                {
                    ExtensionWebApp.s_Logger.LogWarning("fail to update ow-obs location: " + pathToOBSBinaries);
                }
            }
            catch (Exception e)
            {
                ExtensionWebApp.s_Logger.LogErrorEx($"Update obs-path error", e);
            }
        }

        private void OverlayService_StreamingErrorEvent(object sender, BL.OverlayAdapters.StreamingErrorEventArgs args)
        {
            try
            {
                // Empty messages are not treated as crashes.
                if (string.IsNullOrEmpty(args.ErrorMessage)) return;
                LastProcessId = args.ProcessId;
                ReportCrash(args.ProcessId, args.ErrorMessage);
            }
            catch { }
        }
        private void Instance_OnOverlayReady(object sender, EventArgs e)
        {
            UpdateOWOBSPath();
        }

        private void OverlayService_StreamingStoppedEvent(object sender, BL.OverlayAdapters.StreamingEventArgs e)
        {
            try
            {
                var args = e as BL.OverlayAdapters.StreamingStopedEventArgs;
                // Only stops with a non-empty reason and ReasonDisconnected set count as crashes.
                // Other event types fail the cast and are ignored.
                if (string.IsNullOrEmpty(args?.Reason)) return;
                if (!args.ReasonDisconnected) return; //not a crash

                LastProcessId = args.ProcessId;
                ReportCrash(args.ProcessId, args.Reason);
            }
            catch { }
        }

        /// <summary>
        /// Two guards apply. The process id must differ from the last reported one, and a
        /// UniqueAction keyed by a fixed tag plus the error text, with interval Never, gates the
        /// call to the crash handler.
        /// </summary>
        void ReportCrash(int pid, string error)
        {
            if (pid == _lastErrorReportProcessId)
            {
                return; //already reported crash
            }
            
            _lastErrorReportProcessId = pid;


            CommonUtils.Utils.UniqueAction.Unique().By("ReportOBSCrash").By(error).OnceInA(CommonUtils.Utils.UniqueAction.Interval.Never).Execute(() =>
            {
                ODKv2.Crash.ExtensionCrashHandler.Instance.OnExtensionCrash(this, null, error);
            });
        }
        /// <summary>
        /// A missing signature file is accepted with a warning; every other reason is decided by
        /// the base class.
        /// </summary>
        protected override bool IsContentValid(Ixnevia.Extensions.Validation.ContentVerifier.eFailureReason validationResult)
        {
            if (validationResult == Ixnevia.Extensions.Validation.ContentVerifier.eFailureReason.NoSignatureFile)
            {
                ExtensionWebApp.s_Logger.LogWarning("can't verify extension '" + UID + "', missing data");
                return true; //continue with verification !!!!!!!
            }

            return base.IsContentValid(validationResult);
        }
    }

    /// <summary>
    /// Per-app update entry deserialized from the apps array, keyed by the JSON names appid,
    /// status, url and version.
    /// </summary>
    internal class ExtensionUpdateInfo
    {
        [Newtonsoft.Json.JsonProperty("appid")]
        public string UID { get; set; }

        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }

        [Newtonsoft.Json.JsonProperty("url")]
        public string Url { get; set; }

        [Newtonsoft.Json.JsonProperty("version")]
        public Version Version { get; set; }
    }
}
