/*
 * Adjusts the command line of each CEF child process before it starts, and reports each launched
 * process through a static event. Before a browser is created, BrowserProcesURLTracker stores a
 * URL and a display name in static fields. OnBeforeChildProcessLaunch reads them and clears them:
 * the display name after the first child launch, the URL after a renderer launch. The static
 * constructor reads the domain override and the console option once per process. Subscribers to
 * BeforeChildProcessLaunch can add switches by filling a dictionary.
 */
using System;
using System.Collections.Generic;
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Features;
using OWCL = IxneVia.BL.Interfaces.OWCommandLine.IxneviaCommandLine;
using Ixnevia.Cef.Common;
using System.Diagnostics;
using Ixnevia.Cef.Browser.Views;

namespace Ixnevia.Cef.Browser
{
    public class IxneviaCefBrowserProcessHandler : CefBrowserProcessHandler
    {
        public delegate void BeforeChildProcessLaunchDelegate(string url, Dictionary<string, string> commandLine, CefCommandLine cefCommandLine);

        public string[] ExtraParameters { get; set; }
        public static event BeforeChildProcessLaunchDelegate BeforeChildProcessLaunch;
        public static event EventHandler<CefProcessEventArgs> BrowserProcessLaunched;

        private static readonly ILogger _logger = LogHelper.GetLogger(false);
        internal static string LastBrowserDisplayName;
        internal static string PendingBrowserURL;
        static int OWProcessID;

        static string _overrideDomain;
        static bool _enableOOPIFSConsole;

        /// <summary>
        /// Keeps this process's id for the ow-process-id switch. If reading the command line
        /// throws, the domain stays null and the console option stays false, and the feature
        /// fallback below is skipped.
        /// </summary>
        static IxneviaCefBrowserProcessHandler()
        {
            OWProcessID = Process.GetCurrentProcess().Id;
            try
            {
                _overrideDomain = OWCL.ForCurrentProcess.IxneviaAdDomain;
                _enableOOPIFSConsole = OWCL.ForCurrentProcess.EnableOOPIFSConsoleMessage;
                if (!string.IsNullOrEmpty(_overrideDomain))
                {
                    _logger.LogInfo("Override ad's domain: " + _overrideDomain + " ");
                }
                else if (CommonFeatures.kUseWWWIxneviaDomain.Enabled)
                {
                    // Used only when no explicit domain override was given and the feature is
                    // enabled.
                    _overrideDomain = "www.vendor.example";
                }
            }
            catch { }
        }

        protected override void OnRegisterCustomPreferences(CefPreferencesType type, CefPreferenceRegistrar registrar)
        {
            base.OnRegisterCustomPreferences(type, registrar);
        }

        protected override void OnContextInitialized()
        {
            base.OnContextInitialized();
        }

        protected override void OnBeforeChildProcessLaunch(CefCommandLine commandLine)
        {
            // The display name reaches only the first child launched after it was set, because it
            // is cleared right after use.
            if (!string.IsNullOrEmpty(LastBrowserDisplayName))
            {
                commandLine.AppendSwitch("owapp", LastBrowserDisplayName);
                LastBrowserDisplayName = null;
            }

            // Extra parameters are applied before the subscriber switches and the fixed switches.
            // ApplyCefChildCommandLineParameters skips any switch that is already present.
            IxneviaCefApp.ApplyCefChildCommandLineParameters(commandLine, ExtraParameters);
            NotifyOnBeforeChildProcessLaunch(PendingBrowserURL, commandLine);

            // Added for every child process type, not only renderers.
            commandLine.AppendSwitch("remote-allow-origins", "*");

            if (!string.IsNullOrEmpty(_overrideDomain))
            {
                commandLine.AppendSwitch("ow-domain=" + _overrideDomain);
            }

            // The rest of this block runs only when the child's "type" switch is "renderer", in
            // any letter case.
            if (commandLine.GetSwitchValue("type").ToLower() == "renderer")
            {
                // Returns true whenever the EnableOWC property can be read without throwing,
                // whatever its value is.
                if (EnableOverwoflPCode(PendingBrowserURL))
                {
                    commandLine.AppendSwitch("enable-owc");
                }

                if (!string.IsNullOrEmpty(PendingBrowserURL))
                {
                    try
                    {
                        commandLine.AppendSwitch("uid", new Uri(PendingBrowserURL).Host);
                    }
                    catch { }
                }
                else if (!_enableOOPIFSConsole && !WebBrowser.EnableOopifsConsolLogs)
                {
                    commandLine.AppendSwitch("disable-oopifs-console");
                }

                // Cleared after a renderer launch so that later renderers do not take this URL for
                // their uid or OWC choice.
                PendingBrowserURL = null;
            }

            commandLine.AppendSwitch("ow-process-id", OWProcessID.ToString());

            base.OnBeforeChildProcessLaunch(commandLine);
        }


        protected override void OnBrowserProcessLaunched(string processName, string processMetricName, int processId, CefBrowserProcessType type)
        {
            try
            {
                // Exceptions thrown by subscribers are logged here and do not reach CEF.
                BrowserProcessLaunched?.Invoke(this, new CefProcessEventArgs() { PID = processId, MatricName = processMetricName, Name = processName, Type = (CefProcessEventArgs.ProcessType)type });
            }
            catch (Exception exception)
            {
                _logger.LogErrorEx("notify process launch error " + type.ToString(), exception);
            }
        }

        private void NotifyOnBeforeChildProcessLaunch(string url, CefCommandLine commandLine)
        {
            // Returns early when there are no subscribers, so no dictionary is allocated.
            if (BeforeChildProcessLaunch == null)
            {
                return;
            }

            var ixneviaCommandLine = new Dictionary<string, string>();

            BeforeChildProcessLaunch?.Invoke(url, ixneviaCommandLine, commandLine);

            // Each entry becomes a switch with its value. Entries with a null or empty key are
            // dropped.
            foreach (var flag in ixneviaCommandLine)
            {
                if (!string.IsNullOrEmpty(flag.Key))
                {
                    commandLine.AppendSwitch(flag.Key, flag.Value);
                }
            }


        }

        private static bool EnableOverwoflPCode(string url)
        {
            try
            {
                // The value is thrown away; only whether reading it throws decides the result.
                var _ = OWCL.ForCurrentProcess.EnableOWC; // will throw if not exists
                return true;
            }
            catch (Exception exception)
            {
                _logger.LogErrorEx("EnableOverwoflPCode error: " + url, exception);
                return false;
            }
        }
    }
}
