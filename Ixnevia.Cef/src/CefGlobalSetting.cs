/*
 * Decides at startup whether off-screen rendering may use GPU shared textures, and keeps the
 * parsed GPU report for other code to read. Initilize runs InitGpuSetting, which asks CEF for its
 * GPU info as JSON, logs it, parses it into GpuInfoData, and then checks for software rendering
 * and the GL renderer. Any failed step calls DisableSharedTexture and stops. DisableSharedTexture
 * sets the shared flag and logs the reason.
 */
using IxneVia.BL.Interfaces.CEF;
using IxneVia.Client.CommonUtils.Logging;
using System;
using Newtonsoft.Json;
using Ixnevia.Cef.GPU;
using Xilium.CefGlue;

namespace Ixnevia.Cef
{
    public static class CefGlobalSetting
    {
        /// <summary>
        /// Starts true from the static constructor. Code in this class only ever sets it to true,
        /// though the public setter lets other code change it.
        /// </summary>
        public static bool SharedTextureDisabled { get; set; }
        public static Ixnevia.Cef.GPU.GpuInfoData GpuInfoData { get; private set; }

        private static ILogger _logger = LogHelper.GetLogger();

        static CefGlobalSetting()
        {
            SharedTextureDisabled = true;
        }

        public static void Initilize()
        {
            InitGpuSetting();
        }

        private static void InitGpuSetting()
        {
            _logger.LogInfo("updating CEF GPU setting...");
            string gpuInfoJson = string.Empty;
            try
            {
                try
                {
                    
                    // A false return is only logged, and the parsing below still runs on whatever
                    // string came back.
                    if (!CefRuntime.GetGpuInfo(ref gpuInfoJson))
                    {
                        _logger.LogWarning($"Fail to read cef gpu info data");
                    }

                    _logger.LogInfo($"CEF Gpu info: {gpuInfoJson}");
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx($"Reading gpu data error", ex);
                    DisableSharedTexture($"read error");
                    return;
                }
                

                try
                {
                    // A null result or a null GLRenderer makes the checks below throw, and the
                    // catch reports that as a parse error.
                    GpuInfoData = JsonConvert.DeserializeObject<Ixnevia.Cef.GPU.GpuInfoData>(gpuInfoJson);
                    if (GpuInfoData.IsSoftwareRendering)
                    {
                        DisableSharedTexture($"software rendering in on");
                        return;
                    }
                    
                    // The match ignores case, so a renderer string containing "Direct3D11" passes.
                    if (!GpuInfoData.GLRenderer.ToLower().Contains("direct3d11"))
                    {
                        DisableSharedTexture($"gl renderer doesn't support d3d11");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx($"parse gpu data error", ex);
                    DisableSharedTexture($"parse error");
                    return;
                }
                
                
                
                if (!SharedTextureDisabled && CefGlobalFlags.ForceOSRAcceleration)
                {
                    _logger.LogInfo("===== Force OSR Acceleration (force optimized:{0}) =====", CefGlobalFlags.OptimizeAccelerateRendering);
                }
            }
            finally
            {
                // This runs on every path, including the early returns, so each call ends with the
                // flag true and this warning logged.
                DisableSharedTexture("CEF doesn't support shared texture");
            }

        }

        public static void DisableSharedTexture(string reason)
        {
            SharedTextureDisabled = true;
            _logger.LogWarning("=== OSR GPU ACCELERATION NOT SUPPORTED: {0} ===", reason);
        }
    }
}
