/*
 * Turns the process command line into a model of switches with the CommandLine library, ignoring
 * unknown arguments and matching names case-insensitively. Parse first normalizes the array,
 * changing single dashes to double and dropping repeated switch tokens, then fills the model. On a
 * parse error it logs the error tags and returns a model with every property at its default.
 * IxneviaCommandLine parses the current process's arguments once, on first access to
 * ForCurrentProcess or Instance, then passes the enable and disable feature strings to the feature
 * list. An exception on that path leaves a default model instead of propagating.
 */
using CommandLine;
using System;
using System.Linq;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.BL.Interfaces.OWCommandLine
{
    public sealed class CommandLineModel
    {
        [Option("automation", Required = false, HelpText = "Allow automation API")]
        public int AutomationPort { get; set; }

        [Option("silent", Required = false, HelpText = "ixnevia runs in silent mode")]
        public bool Silent { get; set; }

        /// <summary>
        /// Second spelling of the silent switch; IsSlient combines the two.
        /// </summary>
        [Option("ixneviasilent", Required = false, HelpText = "Ixnevia runs in silent mode")]
        public bool Silent2 { get; set; }

        [Option("ow-disable-features", Required = false, HelpText = "Ixnevia disabled features")]
        public string DisableFeatures { get; set; }

        [Option("ow-enable-features", Required = false, HelpText = "Ixnevia enabled features")]
        public string EnableFeatures { get; set; }

        [Option("origin", Required = false, HelpText = "Ixnevia launch origin")]
        public string Origin { get; set; }        

        [Option("launchapp", Required = false, HelpText = "Ixnevia launch app")]
        public string Launchapp { get; set; }

        [Option("launch-settings-post-update", Required = false, HelpText = "Ixnevia launch Settings app")]
        public bool LaunchSettingsPostUpdate { get; set; }

        [Option("launch-packages-post-update", Required = false, HelpText = "")]
        public bool OpenPackagesPostUpdate { get; set; }

        [Option("parameters", Required = false, HelpText = "Launch app extra parameters")]
        public string AppLaunchParamerters { get; set; }

        [Option("ow-disable-gpu", Required = false, HelpText = "disable CEF GPU composition")]
        public bool DisableGPU { get; set; }

        [Option("ow-enable-owc", Required = false, HelpText = "enable codec for all views")]
        public bool EnableOWC { get; set; }

        /// <summary>
        /// Nullable, so an absent switch stays null and is distinct from an explicit 0.
        /// </summary>
        [Option("recoding-frame-size-method", Required = false, HelpText = "Change recording frame size method")]
        public int? RecordingFrameSizeMethod { get; set; }

        [Option("enable-automation", Required = false, HelpText = "enable CEF automation (Selenium)")]
        public bool EnableAutomation { get; set; }

        [Option("enable-cef-logger", Required = false, HelpText = "enable CEF Logger")]
        public bool EnableCefLogger { get; set; }

        /// <summary>
        /// True for any nonzero --automation value; without the switch, AutomationPort stays 0.
        /// </summary>
        public bool OWAPIAutomationEnabled => AutomationPort != 0;

        [Option("enable-app-crash-api", Required = false, HelpText = "enable extension crash api")]
        public bool EnableSimulateAppCrashApi { get; set; }

        [Option("after-verify", Required = false)]
        public bool RestartAfterVerify { get; set; }        

        /// <summary>
        /// True when either silent switch is present.
        /// </summary>
        public bool IsSlient => Silent || Silent2;

        [Option("run-app-uninstalls", Required = false)]
        public bool UninstallAllAppsWithWindow { get; set; }

        [Option("uninstall-multiple-apps", Required = false)]
        public string UninstallMultipleApps { get; set; }

        [Option("runtime-app-dir", Required = false)]
        public string RuntimeAppDir { get; set; }

        [Option("log-native-game-events", Required = false, HelpText = "")]
        public bool LogNativeGameEventsSDK { get; set; }

        [Option("heartbeat-timer", Required = false, HelpText = "")]
        public int HeartBeatTimerOveride { get; set; }

        [Option("ow-domain", Required = false)]
        public string IxneviaAdDomain { get; set; }

        [Option("enable-osr-occlusion", Required = false, HelpText = "")]
        public bool EnableOSROcclusionForAll { get; set; }

        [Option("enable-all-encoders", Required = false, HelpText = "")]
        public bool EnableAllEncoders { get; set; }

        [Option("wait_for_exit", Required = false, HelpText = "")]
        public bool IsWaitingExit { get; set; }
        
        [Option("disable-overlay-config-url", Required = false, HelpText = "")]
        public string DisableOverlayConfigUrl { get; set; }

        [Option("disable-overlay-test", Required = false, HelpText = "")]
        public bool DisableOverlayForAllGames { get; set; }

        [Option("disable-overlay-version", Required = false, HelpText = "")]
        public string DisableOverlayMinVersion { get; set; }

        /// <summary>
        /// Null when the switch is absent, so callers can tell an override from no override.
        /// </summary>
        [Option("devtools-port", Required = false, HelpText = "")]
        public int? OverrideDevToolsPort { get; set; }

        [Option("disable-gep", Required = false, HelpText = "")]
        public bool DisableGEPPlugin { get; set; }

        [Option("enable-oopifs-console", Required = false, HelpText = "")]
        public bool EnableOOPIFSConsoleMessage { get; set; }

        /// <summary>
        /// Stays 0 when the switch is absent.
        /// </summary>
        [Option("cs-sync-internal", Required = false, HelpText = "")]
        public int CSSyncInternalOverride { get; set; }

        [Option("cs-custom-args", Required = false, HelpText = "")]
        public string CSSyncCustomArgs { get; set; }

        [Option("force-oopo", Required = false, HelpText = "Force OOPO for all games")]
        public bool ForceOOPO { get; set; }

        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Starts from a default instance so a failed parse still returns a usable model.
        /// </summary>
        public static CommandLineModel Parse(string[] args)
        {
            var model = new CommandLineModel();
            // Normalizing first lets old single-dash switches match the long option names.
            CovnertOldToNew(ref args);
            // IgnoreUnknownArguments keeps unrecognized switches from failing the whole parse, and
            // CaseSensitive false lets --Silent match silent. The using block disposes the parser.
            using (var parser = new Parser(with => { with.IgnoreUnknownArguments = true; with.CaseSensitive = false; }))
            {
                parser.ParseArguments<CommandLineModel>(args)
                      .WithParsed<CommandLineModel>(x => model = x)
                      .WithNotParsed(x => {
                          // Placeholder logged when collecting the error tags throws.
                          var errs = "error";
                          try
                          {
                              var errArray = x?.Select(e => e.Tag.ToString()).ToArray();
                              errs = string.Join(",", errArray);
                           }
                          catch { }
                          _logger.LogError("Failed to parse cmd line args: " + errs);
                      }
                      );
            }

            return model;
        }

        /// <summary>
        /// Rewrites single-dash tokens to double-dash and drops repeated switch tokens. For example {
        /// "-silent", "-silent", "--origin", "x" } becomes { "--silent", "--origin", "x" }.
        /// </summary>
        static void CovnertOldToNew(ref string[] args)
        {
            // An empty array returns unchanged.
            if (args?.Length == 0)
            {
                return;
            }

            // Identical switch tokens collapse into one, so a switch given twice is seen once.
            // Value tokens are always kept.
            var src = args;
            // Array.IndexOf finds the first occurrence, so only the first copy of each dash token
            // survives. For example, { "--origin", "a", "--origin", "b" } becomes { "--origin",
            // "a", "b" }. Deduplication runs before the rewrite below, so "-silent" and "--silent"
            // both survive here and both end up as "--silent".
            args = src?.Where((a, idx) => a == null || !a.StartsWith("-") || Array.IndexOf(src, a) == idx).ToArray();

            for (var i = 0; i < args.Length; i++)
            {
                try
                {
                    var arg = args[i];
                    // The length check leaves a lone "-" untouched, and the second-character test
                    // keeps "--x" as is, while "-x" becomes "--x". A null token throws on Length;
                    // the empty catch skips it and leaves it in place.
                    if (arg.Length >= 2 && arg[0] == '-' && arg[1] != '-')
                    {
                        args[i] = "-" + arg;
                    }
                }
                catch
                {
                }
            }
        }
    }

    public class IxneviaCommandLine
    {
        /// <summary>
        /// Lazy&lt;T&gt; with a factory is thread-safe by default, so concurrent first accesses
        /// still construct one instance.
        /// </summary>
        protected static readonly Lazy<IxneviaCommandLine> _instance = new Lazy<IxneviaCommandLine>(() => new IxneviaCommandLine());

        protected CommandLineModel _processCommandLine;

        protected IxneviaCommandLine()
        {
            try
            {
                // Skip(1) drops the executable path that GetCommandLineArgs puts first.
                var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
                _processCommandLine = CommandLineModel.Parse(args);
            }
            catch
            {
                // Any exception during parsing leaves an all-default model.
                _processCommandLine = new CommandLineModel();
            }
            finally
            {
                try
                {
                    // Runs on both paths, so the feature list is initialized even from a default
                    // model, whose feature strings are null; its own exceptions are swallowed.
                    IxneVia.Client.CommonUtils.Features.FeatureList.Instance.InitializeFromCommandLine(_processCommandLine.EnableFeatures, _processCommandLine.DisableFeatures);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Empty; calling it through Instance is what forces the lazy construction.
        /// </summary>
        public void Init()
        { }

        /// <summary>
        /// The first access to either property runs the parse; both share the one instance.
        /// </summary>
        public static CommandLineModel ForCurrentProcess => _instance.Value._processCommandLine;
        public static IxneviaCommandLine Instance => _instance.Value;
    }
}
