/*
 * Root settings for a web app, bound from JSON by Newtonsoft.Json and then completed by ParseData.
 * Most members are plain mapped values. Process isolation is derived: the app's isolated_origins
 * string and each window's own isolated origins are parsed into an Isolation object that is never
 * serialized. ParseData must run after deserialization for the isolation policy, window names and
 * launch events to be filled. Parse errors are logged or swallowed per origin and per window, so
 * one bad entry does not stop the others.
 */
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ODKv2.AppSettings;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
namespace IxneVia.Client.BL.ODKAdapters
{
    public class WebAppSettings : ISupportsExtraObjects, IGameLaunchDataProvider
    {
        /// <summary>
        /// Newtonsoft runs this constructor before it reads keys, so these values hold only for
        /// keys missing from the JSON.
        /// </summary>
        public WebAppSettings()
        {
            IsolatedOrigins = string.Empty;
            EnableTopSiteIsolation = true;
            IsolationPolicy = new Isolation();
            // This is only a starting value; ParseProcessIsolationPolicy copies
            // EnableTopSiteIsolation again once the JSON value is known.
            IsolationPolicy.Enabled = EnableTopSiteIsolation;
            AutoRelaunchOnCrash = true;
        }
        /// <summary>
        /// Virtual so derived settings can compute the map instead of reading it; ParseData sets
        /// each window's Name from its key.
        /// </summary>
        [JsonProperty("windows")]
        public virtual Dictionary<string, ExtensionWindowData> Windows { get; set; }

        [JsonProperty("enable_top_isolated_sites_console", Required = Required.Default)]
        public bool EnableIsolatedSitesConsoleMessages { get; set; }

        /// <summary>
        /// Holds comma-separated absolute origin URIs, or "*.*" to isolate every origin; it is
        /// empty by default, so nothing is added.
        /// </summary>
        [JsonProperty("isolated_origins")]
        public string IsolatedOrigins { get; set; }

        /// <summary>
        /// A missing key leaves the constructor's true in place; the value reaches IsolationPolicy
        /// only through ParseData.
        /// </summary>
        [JsonProperty("enable_top_isolation")]
        [DefaultValue(true)]
        public bool EnableTopSiteIsolation { get; set; }

        /// <summary>
        /// Created once in the constructor and then changed in place by the parsing methods; it is
        /// never replaced.
        /// </summary>
        [JsonIgnore]
        public Isolation IsolationPolicy { get; private set; }

        [JsonProperty("start_window")]
        public virtual string StartWindow { get; set; }

        [JsonProperty("background_page")]
        public virtual string BackgroundPage { get; set; }


        [JsonProperty("externally_connectable")]
        public ExtensionExternallyConnectable ExternallyConnectable { get; set; }

        [JsonProperty("allowed_protocols")]
        public ExtensionExternalUrlProtocols AllowedProtocols { get; set; }

        [JsonProperty("logging")]
        public ExtensionLoggerOptions Logging { get; set; }

        [JsonProperty("game_targeting")]
        public GameTargetingData GameTargeting { get; set; }

        [JsonProperty("protocol_override_domains")]
        public Dictionary<string, string> ProtocolOverrideDomains { get; set; }

        /// <summary>
        /// The converter lets JSON name the enum member as text.
        /// </summary>
        [JsonProperty("force_browser")]
        [JsonConverter(typeof(StringEnumConverter))]
        public eOpenLinksInBrowser ForceBrowser { get; set; }

        [JsonProperty("plugins")]
        [Obsolete]
        public string[] Plugins { get; set; }

        [JsonProperty("game_events")]
        public Int32[] GameEvents { get; set; }


        [JsonProperty("disable_log_limit")]
        public bool DisableLogLimit { get; set; }

        [JsonProperty("disable_cleanup")]
        public bool DisableCleanup { get; set; }

        [JsonProperty("extra-objects")]
        public Dictionary<string, ServiceObjectData> ExtraObjects { get; set; }

        [JsonProperty("hotkeys")]
        public Dictionary<string, HotKeysSettings> HotKeysSettings { get; set; }

        [JsonProperty("remote")]
        public RemoteControlData Remote { get; set; }

        [JsonProperty("content_scripts")]
        public ContentScript[] ContentScripts { get; set; }

        [JsonProperty("launch_events")]
        public LaunchEvent[] LaunchEvents { get; set; }

        [JsonProperty("user_agent")]
        public string UserAgent { get; set; }

        [JsonProperty("disable_ow_ua")]
        public bool DisableOWUserAgent { get; set; }

        [JsonProperty("customized_user_agents")]
        public CustomizedUserAgent[] CustomizedUserAgents { get; set; }

        [JsonProperty("request_referrer_force")]
        public RequestReferrerForce[] RequestReferrerForce { get; set; }

        [JsonProperty("tray_menu")]
        public bool TrayMenu { get; set; }

        [JsonProperty("logitech")]
        public LogitechData LogitechData { get; set; }

        [JsonProperty("disable_dt")]
        public bool DisableDevtools { get; set; }

        [JsonProperty("developer")]
        public DeveloperSetting DevSetting { get; set; }

        [JsonProperty("enable_osr_acceleration")] 
        public bool EnableAcceleration { get; set; }
        
        [JsonProperty("process_name")]
        public string ProcessName { get; set; }

        [JsonProperty("service_providers")]
        public Dictionary<string, object> ServiceProviders { get; set; }

        [JsonProperty("url_protocol")]
        public URLProtocol UrlProtocol { get; set; }

        [JsonProperty("uninstall_window")]
        public UninstallWindow UninstallWindow { get; set; }

        [JsonProperty("open_dev_tools")]
        public bool OpenDevTools { get; set; }

        /// <summary>
        /// A missing key leaves the constructor's true in place.
        /// </summary>
        [JsonProperty("auto_relaunch_on_crash")]
        [DefaultValue(true)]
        public bool AutoRelaunchOnCrash { get; set; }

        /// <summary>
        /// Call after deserialization. The context is passed to each launch event, and appName
        /// serves only as a label in log messages.
        /// </summary>
        internal void ParseData(StreamingContext i_Context, string appName)
        {
            ParseProcessIsolationPolicy(appName);

            // Launch events are optional; each one parses its own data with the same context.
            if (LaunchEvents != null)
            {
                foreach (LaunchEvent laun in LaunchEvents)
                    laun.ParseData(i_Context);
            }
        }
        /// <summary>
        /// Copies the isolation flag, then parses the app-level origins. The finally block still
        /// processes windows when the app-level string is empty and the method returns early, or
        /// when that step throws. For example, with no isolated_origins and a window keyed "main",
        /// Name becomes "main" and its origins are still added, logged under appName_window_main.
        /// </summary>
        private void ParseProcessIsolationPolicy(string appName)
        {
            try
            {
                IsolationPolicy.Enabled = this.EnableTopSiteIsolation;

                if (string.IsNullOrEmpty(IsolatedOrigins))
                {
                    return;
                }

                AddIsolatedOriginStr(IsolatedOrigins, appName);
            }
            catch {}
            finally
            {
                if (Windows != null)
                {
                    foreach (var window in Windows)
                    {
                        // Each window gets its own try, so a window that fails, such as one with a
                        // null value, does not stop the rest from being named.
                        try
                        {
                            AddIsolatedOriginStr(window.Value.IsolatedOrigins, appName + "_window_" + window.Key);
                            // Runs after the origin parse, which catches its own errors, so every
                            // window with a non-null value gets its key as its Name.
                            window.Value.Name = window.Key;
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private void AddIsolatedOriginStr(string originStr, string appName)
        {
            try
            {
                if (string.IsNullOrEmpty(originStr))
                    return;

                // The set is created on first non-empty input and shared by the app-level and
                // window calls, so their origins accumulate; the HashSet drops duplicate URIs.
                IsolationPolicy.ISolateDomains = IsolationPolicy.ISolateDomains ?? new HashSet<Uri>();

                // The wildcard returns before adding anything, but origins added by earlier calls
                // stay in the set.
                if (originStr.Equals("*.*", StringComparison.OrdinalIgnoreCase))
                {
                    IsolationPolicy.IsolateAllOrigins = true;
                    return;
                }

                foreach (var origin in originStr.Split(','))
                {
                    try
                    {
                        IsolationPolicy.ISolateDomains.Add(new Uri(origin));
                    }
                    catch (Exception e)
                    {
                        LogHelper.GetLogger().LogWarningEx($"Fail to parse isolated origin |{origin}|. App:{appName}", e);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.GetLogger().LogWarningEx($"Fail to parse isolated origin. App:{appName}", e);
                return;
            }
        }

        /// <summary>
        /// Holds the isolation result: Enabled mirrors enable_top_isolation, IsolateAllOrigins is
        /// set by "*.*", and ISolateDomains stays null until a non-empty origin string has been
        /// parsed.
        /// </summary>
        public class Isolation
        {
            public bool IsolateAllOrigins { get; set; }
            public HashSet<Uri> ISolateDomains { get; set; }
            public bool Enabled { get; set; }
        }

    }
}
