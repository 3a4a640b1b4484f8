/*
 * CEF application base that registers the custom schemes and builds the command line for the main
 * CEF process. It creates the browser process handler once, on first request, and reads extra
 * parameters from it during command-line processing. The static ApplyCefChildCommandLineParameters
 * is also called by the handler for child processes. Switches come from command-line options,
 * CefGlobalFlags and a semicolon-separated list of additional flags.
 */
using System;
using System.Linq;
using Xilium.CefGlue;
using Ixnevia.Cef.Browser;
using System.IO;
using System.Reflection;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils;
using IxneVia.BL.Interfaces.CEF;
using IxneVia.BL.Interfaces.OWCommandLine;
using OWCL = IxneVia.BL.Interfaces.OWCommandLine.IxneviaCommandLine;

namespace Ixnevia.Cef.Common
{
    public abstract class IxneviaCefApp : CefApp
    {
        protected IxneviaCefBrowserProcessHandler m_BrowserProcessHandler;
        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        public IxneviaCefApp() : base()
        {
        }

        public IxneviaCefApp(string[] i_ExtraParameters = null) : this()
        {
        }

        /// <summary>
        /// Creates the handler once and returns the same instance every later time.
        /// </summary>
        protected override CefBrowserProcessHandler GetBrowserProcessHandler() => m_BrowserProcessHandler ?? (m_BrowserProcessHandler = new IxneviaCefBrowserProcessHandler());

        protected override void OnRegisterCustomSchemes(CefSchemeRegistrar registrar)
        {
            // Every app scheme gets these options. "ixnevia" and "ixnevia-store-resource" also get
            // Local, and "folder" is only Standard.
            const CefSchemeOptions options = CefSchemeOptions.Standard | CefSchemeOptions.CspBypassing | CefSchemeOptions.Secure | CefSchemeOptions.CorsEnabled | CefSchemeOptions.FetchEnabled;
            registrar.AddCustomScheme("ixnevia", options | CefSchemeOptions.Local);
            registrar.AddCustomScheme("ixnevia-extension", options);
            registrar.AddCustomScheme("ixnevia-store", options);
            registrar.AddCustomScheme("ixnevia-store-resource", options | CefSchemeOptions.Local);
            registrar.AddCustomScheme("ixnevia-fs", options);
            registrar.AddCustomScheme("folder", CefSchemeOptions.Standard);
        }

        protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
            // If the handler has not been created yet, ExtraParameters is null here and no extra
            // parameters are applied.
            ApplyCefCommandLineParameters(commandLine, m_BrowserProcessHandler?.ExtraParameters);
        }

        protected virtual void ApplyCefCommandLineParameters(CefCommandLine commandLine, string[] i_ExtraParameters)
        {
            string executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // GPU is turned off when either the process command line or the global flag asks for
            // it.
            if (OWCL.ForCurrentProcess.DisableGPU || CefGlobalFlags.DisableGPUAcceleration)
            {
                _logger.LogInfo("**Disalble CEF GPU Rendering**");
                commandLine.AppendSwitch("disable-gpu");
                commandLine.AppendSwitch("disable-gpu-compositing");
            }
            else
            {
                _logger.LogInfo("**Enable CEF GPU Rendering**");
            }

            commandLine.AppendSwitch("off-screen-rendering-enabled");
            commandLine.AppendSwitch("off-screen-frame-rate", "60");
            commandLine.AppendSwitch("ignore-text-scale-factor");
            commandLine.AppendSwitch("enable-zoom-per-view");
            commandLine.AppendSwitch("disable-extensions");
            // The GPU crash limit stays active only when the global flag enables it.
            if (!CefGlobalFlags.EnableGPUCrashLimit)
            {
                commandLine.AppendSwitch("disable-gpu-process-crash-limit");
            }

            commandLine.AppendSwitch("locales-dir-path", Path.Combine(executingAssemblyPath, "Locales"));

            if (CefGlobalFlags.ForceAngelD3D11)
            {
                _logger.LogInfo("cef flag:  use-angle=d3d11");
                commandLine.AppendSwitch("use-angle", "d3d11");
            }

            commandLine.AppendSwitch("no-sandbox");

            if (CefGlobalFlags.ShowCEFFpsCounter)
            {
                commandLine.AppendSwitch("show-fps-counter");
            }

            commandLine.AppendSwitch("hide-crash-restore-bubble");
            commandLine.AppendSwitch("disable-chrome-login-prompt");
            commandLine.AppendSwitch("disable-new-browser-info-timeout");
            commandLine.AppendSwitch("plugin-policy", "allow");
            commandLine.AppendSwitch("enable-oldstyle-remote-debugging");
            commandLine.AppendSwitch("disable-features", "SpareRendererForSitePerProcess,UseModernMediaControls,HeavyAdPrivacyMitigations,HeavyAdIntervention,LocalNetworkAccessChecks,WinUseBrowserSpellChecker,ProcessSharingWithDefaultSiteInstances,PictureInPicture");
            commandLine.AppendSwitch("enable-features", "AudioVideoTracks,IdleDetection");
            commandLine.AppendSwitch("enable-blink-features", "AudioVideoTracks");
            if (RemotePort > 0)
            {
                commandLine.AppendSwitch("remote-debugging-port", RemotePort.ToString());
                commandLine.AppendSwitch("remote-allow-origins", $"http://localhost:{RemotePort},http://127.0.0.1:{RemotePort}");
            }
            AppendAdditionalFlags(commandLine);
            // Extra parameters come last, so any switch already set above is kept and not
            // replaced.
            ApplyCefChildCommandLineParameters(commandLine, i_ExtraParameters);
        }

        /// <summary>
        /// Reads flags separated by ';'. For example, "a=b;c" adds switch a with value b, then
        /// switch c. For "a=b=c" the value is "b", because only the first two parts are used. A
        /// failing flag is logged and skipped, and a failure reading the list stops everything
        /// silently.
        /// </summary>
        private static void AppendAdditionalFlags(CefCommandLine commandLine)
        {
            try
            {
                string flags = CefGlobalFlags.AdditionalFlags;

                if (string.IsNullOrEmpty(flags)) return;

                foreach (var flag in flags.Split(';'))
                {
                    try
                    {
                        if (string.IsNullOrEmpty(flag)) continue;

                        if (flag.Contains("="))
                        {
                            var parts = flag.Split('=');
                            _logger.LogInfo("append cef flag: {0} - {1}", parts[0], parts[1]);
                            commandLine.AppendSwitch(parts[0], parts[1]);
                        }
                        else
                        {
                            commandLine.AppendSwitch(flag);
                            _logger.LogInfo("append cef flag: {0}", flag);
                        }
                    }
                    catch (Exception)
                    {
                         _logger.LogWarning("invalid custom flag: {0}", flag);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// "--name=value" is added only if it splits into exactly two parts and the switch is not
        /// already present. "--name" is added as a switch if it is not present. A single-dash item
        /// is added as an argument if it is not already there. Other items are ignored, and a null
        /// array does nothing.
        /// </summary>
        public static void ApplyCefChildCommandLineParameters(CefCommandLine commandLine, string[] i_ExtraParameters)
        {
            if (i_ExtraParameters == null)
            {
                return;
            }

            foreach (string parameter in i_ExtraParameters)
            {
                // Must be checked before the single-dash branch, because "--x" also starts with
                // "-".
                if (parameter.StartsWith("--"))
                {
                    string parameterName = parameter.Substring(2);
                    if (parameterName.Contains("="))
                    {
                        string[] parameterArr = parameterName.Split(new char[] { '=' });
                        if (parameterArr.Count() == 2 && !commandLine.HasSwitch(parameterArr[0]))
                        {
                            commandLine.AppendSwitch(parameterArr[0], parameterArr[1]);
                        }
                    }
                    else if (!commandLine.HasSwitch(parameterName))
                    {
                        commandLine.AppendSwitch(parameterName);
                    }
                }
                else if (parameter.StartsWith("-"))
                {
                    if (!commandLine.GetArguments().Contains(parameter))
                    {
                        commandLine.AppendArgument(parameter);
                    }
                }
            }
        }

        /// <summary>
        /// Zero or less leaves remote debugging off.
        /// </summary>
        public int RemotePort { get; set; }
    }

    /// <summary>
    /// Plain holder for two option flags.
    /// </summary>
    class IxneviaCefAppOptions
    {
        public IxneviaCefAppOptions()
        {
        }

        public bool EnableGPU { get; set; }

        public bool EnableOWC { get; set; }
    }
}
