/*
 * Gives each WebApp extension its own copy of the browser host executable, kept in a folder named
 * by assembly version and extension UID under the process cache folder. GetBrowserProcessPath
 * reuses a remembered or existing copy. Otherwise it copies the executable and its .config file
 * and asks a service to enable crash dumps for the copy. Paths are remembered in a static
 * dictionary keyed by UID. RemoveProcess deletes the folder but leaves the dictionary entry, which
 * later lookups drop by checking that the file still exists.
 */
using Newtonsoft.Json.Converters;
using Ixnevia.Extensions;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Pipes;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Documents;

namespace IxneVia.Client.Core.Extensions
{
    public static class ExtensionBrowserProcessCache
    {
        private static readonly IxneVia.Client.CommonUtils.Logging.ILogger
            _logger = IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger(false);

        /// <summary>
        /// If locating the assembly fails, the default path stays null and
        /// GetBrowserProcessPathOrDefault can return null.
        /// </summary>
        static ExtensionBrowserProcessCache()
        {
            try
            {
                _ixneviaBrowserPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), HelperCommonConfiguration.k_BrowserProcess);
            }
            catch
            { }
        }

        private const string kConfigFile = ".config";
        private static Dictionary<string, string> _cache = new Dictionary<string, string>();
        /// <summary>
        /// The version is part of every cache path, so each build gets fresh copies.
        /// </summary>
        private static readonly string _version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        private static readonly string _ixneviaBrowserPath;

        public static void RemoveProcess(IExtensionData data, bool retry = true)
        {
            try
            {
                if (data.Type != ExtensionType.WebApp)
                {
                    return;
                }

                var cacheFileName = Path.Combine(HelperCommonConfiguration.ProcessCacheFolder, _version, (data as IInternalExtensionData).UID);
                if (Directory.Exists(cacheFileName))
                {
                    Directory.Delete(cacheFileName, true);
                }
            }
            catch (Exception ex)
            {
                // One retry runs one second later on a continuation without blocking the caller;
                // it passes retry false, so a second failure is only logged.
                if (retry)
                {
                    Task.Delay(1000).ContinueWith(t => RemoveProcess(data, false));
                }
                else
                {
                    _logger.LogWarningEx($"removing {data.DisplayName} process file error", ex);
                }
            }
        }

        public static string GetBrowserProcessPathOrDefault(this ExtensionWebApp ext)
        {
            return ext.GetBrowserProcessPath() ?? _ixneviaBrowserPath;
        }

        /// <summary>
        /// With mainWindow false the path is neither cached nor its config rechecked.
        /// </summary>
        public static string GetBrowserProcessPath(this ExtensionWebApp ext, bool mainWindow = true)
        {
            if (ext.ExtensionData.Type != ExtensionType.WebApp)
            {
                return null;
            }

            if (ext.ExtensionData.Data == null)
            {
                return null;
            }

            var originProcessPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), HelperCommonConfiguration.k_BrowserProcess);
            string processPath = null;
            try
            {
                if (_cache.TryGetValue(((IInternalExtensionData)ext.ExtensionData).UID, out processPath))
                {
                    // A cached path is used only while the file exists; otherwise a copy is found
                    // or made again.
                    if (File.Exists(processPath ?? string.Empty))
                    {
                        return processPath;
                    }
                }

                var cacheFileName = Path.Combine(HelperCommonConfiguration.ProcessCacheFolder, _version, ((IInternalExtensionData)ext.ExtensionData).UID);

                var processName = ext.GetRendererProcessName();
                if(string.IsNullOrEmpty(processName))
                {
                    return null;
                }
                if (!processName.EndsWith(".exe"))
                {
                    processName += ".exe";
                }
                processPath = Path.Combine(cacheFileName, processName ?? "");
                // An existing copy is reused unchanged, so the executable is copied only when it
                // is missing in this version's folder.
                if (File.Exists(processPath))
                {
                    return processPath;
                }

                IxneVia.Client.CommonUtils.Utils.RegistryHelper.RemoveRunAsAdminProcess(processPath);

                Directory.CreateDirectory(cacheFileName);

                File.Copy(originProcessPath, processPath, true);

                // The crash-dump request runs in the background. If the config copy then throws,
                // the catch returns null although the executable was copied; the next call finds
                // that executable and repairs the config in finally.
                EnableCrashDumpReport(ext, processPath);
                CopyAppConfigFile(originProcessPath, processPath);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"error creating browser process for '{((IInternalExtensionData)ext.ExtensionData).UID}'", ex);
                processPath = null;
            }
            finally
            {
                // The finally block also runs for the early returns above, so every path handed
                // out for a main window is cached and has its config checked.
                if (mainWindow && !string.IsNullOrEmpty(processPath))
                {
                    _cache[((IInternalExtensionData)ext.ExtensionData).UID] = processPath;

                    // A copy whose config fails to load has it deleted by VerifyConfigFile and
                    // recopied, but only if the original config loads; the original is checked
                    // with deletion off. An exception from this copy reaches the caller.
                    if (!VerifyConfigFile(processPath) && VerifyConfigFile(originProcessPath, false))
                    {
                        CopyAppConfigFile(originProcessPath, processPath);

                    }

                }
            }

            return processPath;
        }

        private static void CopyAppConfigFile(string originProcessFilePath, string tragetProcessFilePath)
        {
            // Config files sit beside the executable with .config appended, e.g. App.exe.config.
            File.Copy(originProcessFilePath + kConfigFile, tragetProcessFilePath + kConfigFile, true);
        }

        /// <summary>
        /// Returns true when the config file opens without an exception; an empty path returns
        /// false. A failure is logged and, unless deleteInvalid is false, the config file is
        /// deleted.
        /// </summary>
        private static bool VerifyConfigFile(string filepath, bool deleteInvalid = true)
        {
            if(string.IsNullOrEmpty(filepath))
            {
                return false;
            }
            var configurationFilePath = filepath + kConfigFile;
            try
            {
                // validate config file
                var exeConfiguration = ConfigurationManager.OpenMappedMachineConfiguration(new ConfigurationFileMap(configurationFilePath));
                return true;
            }
            catch(Exception ex)
            {
                _logger.LogErrorEx($"invalid {filepath} file", ex);
                if (deleteInvalid)
                {
                    IxneVia.Client.CommonUtils.SharedFramework.FilesHelper.SafeDeleteFile(configurationFilePath, false);
                }
            }
            return false;
        }

        private static void EnableCrashDumpReport(ExtensionWebApp ext, string path)
        {
            // The updater service is started with the path as an argument on a thread-pool task,
            // so the caller does not wait; a start failure is only logged.
            Task.Run(() => {
                try
                {
                    var service = new ServiceController("IxneviaUpdater");
                    service.Start(new[]{"/EnableCrashDump", path});
                } catch (Exception ex)
                {
                    _logger.LogErrorEx("Start ow service error", ex);
                }
            });
        }
    }
}
