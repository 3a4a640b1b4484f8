/*
 * Starts the CEF runtime once per process with the app's cache, logging, debugging and scheme
 * settings, and keeps a crash-reporter config file beside the loaded assembly. InitalizeCef loads
 * libcef.dll from this assembly's folder, runs ExecuteProcess, builds CefSettings and calls
 * CefRuntime.Initialize. The static s_CefInitialized flag makes later calls return at once.
 * Outside store builds it also starts ValidateCrashHandlerFile on a thread-pool task.
 * IsCefCrashHandler lets a caller recognise the crashpad handler process from its command line.
 */
using Ixnevia.Cef.Browser;
using IxneVia.BL.Interfaces.CEF;
using IxneVia.BL.Interfaces.OWCommandLine;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Features;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Xilium.CefGlue;

namespace Ixnevia.Cef
{
    public static class CefInit
    {
        public static bool WasCefInitialized => s_CefInitialized;

        /// <summary>
        /// Tests each argument for the substring, ignoring case. A null array gives false.
        /// </summary>
        public static bool IsCefCrashHandler(string[] args)
        {
            if (args == null)
                return false;
            foreach (string arg in args)
            {
                if (arg.ToLower().Contains("--type=crashpad-handler"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Throws when ExecuteProcess returns anything but -1, or when Initialize fails; in the
        /// Initialize case the error is first shown in a message box.
        /// </summary>
        public static void InitalizeCef(
          int i_RemoteDebuggingPort,
          string i_CacheFolderName = "CefBrowserCache",
          IxneviaBrowserCefApp i_CefBrowser = null,
          bool i_IsStore = false)
        {
            if (s_CefInitialized)
                return;

            if (!i_IsStore)
            {
                // The copy is not awaited, so it can still be running while CEF loads.
                Task.Run(() => ValidateCrashHandlerFile());
            }

            CefRuntime.Load(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "libcef.dll"));
            CefMainArgs args = new CefMainArgs(new string[0]);
            IxneviaBrowserCefApp app = i_CefBrowser ?? new IxneviaBrowserCefApp(null);
            // CEF returns -1 for the browser process, and any other value throws here.
            int exitCode = CefRuntime.ExecuteProcess(args, app, IntPtr.Zero);
            if (exitCode != -1)
                throw new Exception("CEF process failed to start. Exit code: " + exitCode.ToString());
            CefSettings settings = new CefSettings();
            settings.BrowserSubprocessPath = Path.Combine(HelperConstants.DllDirectory, HelperCommonConfiguration.k_BrowserProcess);
            RegistryHelper.RemoveRunAsAdminProcess(settings.BrowserSubprocessPath);
            // Each cache name gets its own root under the app data folder, with the global cache
            // in its "Global" subfolder, e.g. CefBrowserCache\Global by default.
            settings.RootCachePath = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, i_CacheFolderName);
            settings.CachePath = Path.Combine(settings.RootCachePath, "Global");
            settings.MultiThreadedMessageLoop = true;
            settings.ChromeAppIconId = 32512;
            // Logging is at Error level when the feature flag or the command-line switch asks for
            // CEF logging. Otherwise the numeric value of CefGlobalFlags.EnableCefLogger is cast
            // straight to a severity.
            settings.LogSeverity = (CommonFeatures.kEnableCefLogger || IxneviaCommandLine.ForCurrentProcess.EnableCefLogger) ? CefLogSeverity.Error : CefLogSeverity.Disable;

            if (settings.LogSeverity == CefLogSeverity.Disable)
            {
                settings.LogSeverity = (CefLogSeverity)CefGlobalFlags.EnableCefLogger;
            }

            if (settings.LogSeverity != CefLogSeverity.Disable)
            {
                // The log file is named per process, so process 1234 logs to IxneviaCEF_1234.log
                // in the shared log folder.
                settings.LogFile = Path.Combine(LogHelper.LogPath, string.Format("{0}{1}.log", "IxneviaCEF_", Process.GetCurrentProcess().Id));
            }

            bool is_Enabled = CommonFeatures.kEnableDevtools || IxneviaCommandLine.ForCurrentProcess.EnableAutomation;
            // Both conditions are needed: a positive port, and either the devtools feature or the
            // automation switch. The port is also copied onto the app.
            if (i_RemoteDebuggingPort > 0 & is_Enabled)
            {
                settings.RemoteDebuggingPort = i_RemoteDebuggingPort;
                app.RemotePort = i_RemoteDebuggingPort;
            }

            settings.JavaScriptFlags = "--expose-gc";
            settings.UncaughtExceptionStackSize = 20;
            settings.Locale = CultureHelper.OriginalCulture.Name;
            settings.WindowlessRenderingEnabled = false;
            // Produces "ixnevia-extension,ixnevia", which lets both custom schemes store cookies.
            settings.CookieableSchemesList = string.Join(",", "ixnevia-extension", "ixnevia");
            settings.NoSandbox = true;
            try
            {
                // A CefRuntimeException maps to error code 4 and any other exception to code 5.
                // Both are shown to the user before the rethrow.
                CefRuntime.Initialize(args, settings, app, IntPtr.Zero);
            }
            catch (CefRuntimeException ex)
            {
                MessageBox.Show(ex.ToString(), "Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
                throw new Exception("Failed to initalize CEF. Error code: 4");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
                throw new Exception("Failed to initalize CEF. Error code: 5");
            }
            // The flag is set only after Initialize returns, so a thrown error leaves it false.
            s_CefInitialized = true;
            s_Logger.LogInfo("Cef log severity '" + settings.LogSeverity.ToString() + "' [" + settings.LogFile + "] ");
        }

        /// <summary>
        /// Fills the template with a port and a version and writes it beside the entry assembly,
        /// ignoring any error.
        /// </summary>
        private static void SetCefCrashHandlerFile()
        {
            try
            {
                string contents = string.Format(kCefCrashReporterFile, 54288, "0.300.0.11");
                string cfgFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), kCrashRepoterCfgFileName);
                File.WriteAllText(cfgFilePath, contents);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies crash_reporter.cfg from the entry assembly's folder to this assembly's folder. It
        /// does so only when the target file is absent, the source exists and the target folder
        /// exists. Errors are swallowed, so nothing surfaces from the background task.
        /// </summary>
        private static void ValidateCrashHandlerFile()
        {
            try
            {
                string targetFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), kCrashRepoterCfgFileName);
                if (File.Exists(targetFile))
                    return;

                string cfgFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), kCrashRepoterCfgFileName);
                if (!File.Exists(cfgFile) || !Directory.Exists(Path.GetDirectoryName(targetFile)))
                    return;

                File.Copy(cfgFile, targetFile);
            }
            catch { }
        }

        private static bool s_CefInitialized;
        private const string kCrashRepoterCfgFileName = "crash_reporter.cfg";
        /// <summary>
        /// {0} becomes the port in ServerURL and {1} becomes the ProductVersion.
        /// </summary>
        private const string kCefCrashReporterFile =
            "#[CrashKeys]\n" +
            "          #my_key=large\n" +
            "          [Config]\n" +
            "          ServerURL=http://localhost:{0}\n" +
            "          ProductName=Ixnevia\n" +
            "          ProductVersion={1}\n" +
            "          AppName=Ixnevia\n" +
            "          RateLimitEnabled=false\n" +
            "          MaxUploadsPerDay=0\n" +
            "          MaxDatabaseSizeInMb=10\n" +
            "          ExternalHandler=IxneviaBrowser.exe";

        private static ILogger s_Logger = LogHelper.GetLogger();
    }
}
