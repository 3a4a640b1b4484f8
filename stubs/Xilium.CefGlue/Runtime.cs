// Stand-in for the Chromium renderer binding (Xilium.CefGlue): the runtime, the app and its process
// handler, command lines and tasks. No renderer library is loaded: this process is always the
// browser process, schemes and cross-origin entries are kept in tables, and tasks run on the
// thread pool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading;

namespace Xilium.CefGlue
{
    public sealed class CefRuntimeException : Exception
    {
        public CefRuntimeException(string message) : base(message) { }
    }

    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args) { }
    }

    public sealed class CefSettings
    {
        public string BrowserSubprocessPath { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public bool NoSandbox { get; set; }
        public string CachePath { get; set; }
        public string RootCachePath { get; set; }
        public string Locale { get; set; }
        public string LogFile { get; set; }
        public CefLogSeverity LogSeverity { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public int ChromeAppIconId { get; set; }
        public string JavaScriptFlags { get; set; }
        public int UncaughtExceptionStackSize { get; set; }
        public string CookieableSchemesList { get; set; }
    }

    /// <summary>A process command line: switches and arguments.</summary>
    public sealed class CefCommandLine
    {
        private readonly Dictionary<string, string> _switches = new Dictionary<string, string>();
        private readonly List<string> _arguments = new List<string>();

        public static CefCommandLine Create() => new CefCommandLine();

        public bool HasSwitch(string name) => _switches.ContainsKey(name);
        public string GetSwitchValue(string name) => _switches.TryGetValue(name, out var v) ? v : string.Empty;
        public void AppendSwitch(string name) => _switches[name] = string.Empty;
        public void AppendSwitch(string name, string value) => _switches[name] = value ?? string.Empty;
        public void AppendArgument(string value) => _arguments.Add(value);
        public string[] GetArguments() => _arguments.ToArray();

        public string GetCommandLineString()
        {
            var parts = new List<string>();
            parts.AddRange(_switches.Select(s => string.IsNullOrEmpty(s.Value) ? "--" + s.Key : "--" + s.Key + "=" + s.Value));
            parts.AddRange(_arguments);
            return string.Join(" ", parts);
        }

        public override string ToString() => GetCommandLineString();
    }

    /// <summary>Collects the custom schemes and their options.</summary>
    public sealed class CefSchemeRegistrar
    {
        private readonly Dictionary<string, CefSchemeOptions> _schemes = new Dictionary<string, CefSchemeOptions>(StringComparer.OrdinalIgnoreCase);

        public bool AddCustomScheme(string schemeName, CefSchemeOptions options)
        {
            if (string.IsNullOrEmpty(schemeName) || _schemes.ContainsKey(schemeName)) return false;
            _schemes[schemeName] = options;
            return true;
        }

        public IReadOnlyDictionary<string, CefSchemeOptions> Schemes => _schemes;
    }

    public sealed class CefPreferenceRegistrar
    {
    }

    public abstract class CefApp : CefRefCounted
    {
        protected virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine) { }
        protected virtual void OnRegisterCustomSchemes(CefSchemeRegistrar registrar) { }
        protected virtual CefBrowserProcessHandler GetBrowserProcessHandler() => null;

        internal void RunBeforeCommandLineProcessing(string processType, CefCommandLine commandLine) => OnBeforeCommandLineProcessing(processType, commandLine);
        internal void RunRegisterCustomSchemes(CefSchemeRegistrar registrar) => OnRegisterCustomSchemes(registrar);
        internal CefBrowserProcessHandler BrowserProcessHandler => GetBrowserProcessHandler();
    }

    public abstract class CefBrowserProcessHandler : CefRefCounted
    {
        protected virtual void OnRegisterCustomPreferences(CefPreferencesType type, CefPreferenceRegistrar registrar) { }
        protected virtual void OnContextInitialized() { }
        protected virtual void OnBeforeChildProcessLaunch(CefCommandLine commandLine) { }
        protected virtual void OnBrowserProcessLaunched(string processName, string processMetricName, int processId, CefBrowserProcessType type) { }
        protected virtual bool DoesSiteRequireDedicatedProcess(string effectiveSiteUrl, string originSiteUrl) => false;
        protected virtual bool DoesSiteRequireDedicatedProcessPerIframe(string destinationUrl, string currentSiteUrl) => false;
        protected virtual bool ShouldUseProcessPerSite(string url) => false;

        internal void RunRegisterCustomPreferences(CefPreferencesType type, CefPreferenceRegistrar registrar) => OnRegisterCustomPreferences(type, registrar);
        internal void RunContextInitialized() => OnContextInitialized();
    }

    public abstract class CefTask : CefRefCounted
    {
        protected abstract void Execute();
        internal void Run() => Execute();
    }

    public static class CefRuntime
    {
        private static readonly Dictionary<string, (string Domain, CefSchemeHandlerFactory Factory)> s_Schemes = new Dictionary<string, (string, CefSchemeHandlerFactory)>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<(string Source, string Protocol, string Host, bool SubDomains)> s_CrossOrigin = new List<(string, string, string, bool)>();

        private static readonly Dictionary<string, string> s_MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["html"] = "text/html", ["htm"] = "text/html", ["css"] = "text/css", ["js"] = "text/javascript",
            ["json"] = "application/json", ["png"] = "image/png", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg",
            ["gif"] = "image/gif", ["svg"] = "image/svg+xml", ["webp"] = "image/webp", ["ico"] = "image/x-icon",
            ["mp4"] = "video/mp4", ["webm"] = "video/webm", ["mp3"] = "audio/mpeg", ["wav"] = "audio/wav",
            ["woff"] = "font/woff", ["woff2"] = "font/woff2", ["ttf"] = "font/ttf", ["txt"] = "text/plain",
            ["xml"] = "text/xml",
        };

        public static bool IsLoaded { get; private set; }
        public static bool IsInitialized { get; private set; }
        public static CefSchemeRegistrar SchemeRegistrar { get; private set; }

        /// <summary>The browser process command line, as the app set it up.</summary>
        public static CefCommandLine CommandLine { get; private set; }

        public static void Load() => IsLoaded = true;
        public static void Load(string path) => IsLoaded = true;

        /// <summary>Always the browser process here: returns -1, as the renderer does for it.</summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo)
        {
            if (!IsLoaded) throw new CefRuntimeException("CEF runtime is not loaded.");
            return -1;
        }

        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            if (!IsLoaded) throw new CefRuntimeException("CEF runtime is not loaded.");
            if (IsInitialized) throw new CefRuntimeException("CEF runtime is already initialized.");
            CommandLine = CefCommandLine.Create();
            application?.RunBeforeCommandLineProcessing(string.Empty, CommandLine);
            SchemeRegistrar = new CefSchemeRegistrar();
            application?.RunRegisterCustomSchemes(SchemeRegistrar);
            var handler = application?.BrowserProcessHandler;
            handler?.RunRegisterCustomPreferences(CefPreferencesType.Global, new CefPreferenceRegistrar());
            IsInitialized = true;
            handler?.RunContextInitialized();
        }

        public static void Shutdown() => IsInitialized = false;

        public static bool RegisterSchemeHandlerFactory(string schemeName, string domainName, CefSchemeHandlerFactory factory)
        {
            if (string.IsNullOrEmpty(schemeName)) return false;
            lock (s_Schemes) s_Schemes[schemeName + "|" + (domainName ?? "")] = (domainName, factory);
            return true;
        }

        public static bool ClearSchemeHandlerFactories()
        {
            lock (s_Schemes) s_Schemes.Clear();
            return true;
        }

        /// <summary>Creates the resource handler that the registered factory gives for a URL, or null.</summary>
        public static CefResourceHandler CreateResourceHandler(CefBrowser browser, CefFrame frame, CefRequest request)
            => CreateResourceHandler(browser, frame, request, out _);

        /// <summary>registered: whether a factory is registered for the URL's scheme (it may still refuse it).</summary>
        internal static CefResourceHandler CreateResourceHandler(CefBrowser browser, CefFrame frame, CefRequest request, out bool registered)
        {
            registered = false;
            if (!ParseUrl(request?.Url, out var parts)) return null;
            (string Domain, CefSchemeHandlerFactory Factory) entry;
            lock (s_Schemes)
            {
                if (!s_Schemes.TryGetValue(parts.Scheme + "|" + parts.Host, out entry) &&
                    !s_Schemes.TryGetValue(parts.Scheme + "|", out entry))
                    return null;
            }
            registered = true;
            return entry.Factory?.InvokeCreate(browser, frame, parts.Scheme, request);
        }

        public static bool AddCrossOriginWhitelistEntry(string sourceOrigin, string targetProtocol, string targetDomain, bool allowTargetSubdomains)
        {
            if (string.IsNullOrEmpty(sourceOrigin)) return false;
            lock (s_CrossOrigin) s_CrossOrigin.Add((sourceOrigin, targetProtocol, targetDomain, allowTargetSubdomains));
            return true;
        }

        public static bool IsCrossOriginWhitelisted(string sourceOrigin, string targetProtocol, string targetDomain)
        {
            lock (s_CrossOrigin)
                return s_CrossOrigin.Any(e => string.Equals(e.Source, sourceOrigin, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(e.Protocol, targetProtocol, StringComparison.OrdinalIgnoreCase) &&
                    (string.IsNullOrEmpty(e.Host) || string.Equals(e.Host, targetDomain, StringComparison.OrdinalIgnoreCase) ||
                     (e.SubDomains && targetDomain != null && targetDomain.EndsWith("." + e.Host, StringComparison.OrdinalIgnoreCase))));
        }

        private static readonly Dictionary<CefThreadId, BlockingCollection<CefTask>> s_Threads = new Dictionary<CefThreadId, BlockingCollection<CefTask>>();

        /// <summary>Runs the task on the named thread: one thread each, tasks in the order posted.</summary>
        public static bool PostTask(CefThreadId threadId, CefTask task)
        {
            if (task == null) return false;
            BlockingCollection<CefTask> queue;
            lock (s_Threads)
            {
                if (!s_Threads.TryGetValue(threadId, out queue))
                {
                    queue = new BlockingCollection<CefTask>();
                    s_Threads[threadId] = queue;
                    var thread = new Thread(() =>
                    {
                        foreach (var item in queue.GetConsumingEnumerable())
                        {
                            try { item.Run(); }
                            catch { }
                        }
                    }) { IsBackground = true, Name = "CEF " + threadId };
                    thread.Start();
                }
            }
            queue.Add(task);
            return true;
        }

        /// <summary>The MIME type of a file extension (without the dot), or null when unknown.</summary>
        public static string GetMimeType(string extension)
            => extension != null && s_MimeTypes.TryGetValue(extension.TrimStart('.'), out var mime) ? mime : null;

        public static bool ParseUrl(string url, out CefUrlParts parts)
        {
            parts = null;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return false;
            parts = new CefUrlParts
            {
                Spec = uri.AbsoluteUri,
                Scheme = uri.Scheme,
                Host = uri.Host,
                Path = uri.AbsolutePath,
            };
            return true;
        }

        /// <summary>No GPU information without the renderer.</summary>
        public static bool GetGpuInfo(ref string json) => false;
    }
}
