/*
 * Decides whether a plugin DLL can be loaded by the current process. In a 64-bit process it makes
 * sure a 64-bit copy sits beside the plugin, with "64" appended to the file name. Each step
 * returns as soon as the outcome is known: a 32-bit process, an existing 64-bit copy, or an
 * assembly already built for 64-bit or AnyCPU. Otherwise a matching file from Resources\plugins64
 * is copied in. Any exception ends in false.
 */
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.IO;
using System.Reflection;

namespace IxneVia.Client.Core.ODKv2
{
    public class PluginPlatformValidator
    {

        public const string k64BitPluginPrefix = "64";

        //Execution work only in 64bit mode
        public static bool Validate64BitPlugin(ExtensionData extData, string pluginPath)
        {
            try
            {
                // A 32-bit process needs no 64-bit copy, so the plugin is accepted as it is.
                if (!OSInfoHelper.Is64BitProcess())
                {
                    return true;
                }
                if (extData == null)
                {
                    return true;
                }
                //Return without copy as the plugin bit version already set correctly
                string pluginName = Path.GetFileNameWithoutExtension(pluginPath);
                pluginName = pluginName + k64BitPluginPrefix;
                // For example, C:\p\foo.dll becomes C:\p\foo64.dll.
                string pluginDllPath = Path.Combine(Path.GetDirectoryName(pluginPath), pluginName + Path.GetExtension(pluginPath));

                // An existing 64-bit copy is accepted without reading the original's architecture.
                if (File.Exists(pluginDllPath))
                {
                    return true;
                }

                if (!File.Exists(pluginPath))
                {
                    return false;
                }

                // GetAssemblyName throws for files that are not .NET assemblies; the outer catch
                // turns that into false.
                AssemblyName assemName = AssemblyName.GetAssemblyName(pluginPath);
                // MSIL (AnyCPU) assemblies run in a 64-bit process, so no copy is made for them.
                if (assemName.ProcessorArchitecture == ProcessorArchitecture.Amd64 ||
                    assemName.ProcessorArchitecture == ProcessorArchitecture.MSIL ||
                    assemName.ProcessorArchitecture == ProcessorArchitecture.IA64)
                {
                    return true;
                }
                //Take 64bit plugin - From overlay dlls
                string pluginFileName = Path.GetFileName(pluginPath);
                // The replacement is looked up by the original file name, in Resources\plugins64
                // beside the executing assembly.
                string pluginDllPath64 = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    @"Resources\plugins64", pluginFileName);

                if (!File.Exists(pluginDllPath64))
                {
                    s_Logger.LogWarning($"{extData.UID}: did not found match 64bit plugin for: {pluginPath}");
                    return false;
                }

                try
                {
                    s_Logger.LogInfo($"{extData.UID}: copy 64bit plugin for {pluginPath}: {pluginDllPath}");
                    // Overwrite is enabled, though this point is reached only when the 64-bit copy
                    // did not exist at the check above.
                    File.Copy(pluginDllPath64, pluginDllPath, true);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("Fail to copy 64bit plugin:" + pluginDllPath, ex);
                    return false;
                }
                return true;
            }
            catch
            {

            }
            // Reached only after an exception caught by the outer handler.
            return false;
        }
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
    }
}
