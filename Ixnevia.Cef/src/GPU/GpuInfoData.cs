/*
 * Struct read from GPU info JSON. It holds renderer and shader versions, switchable-graphics and
 * rendering flags, and the device list. Active returns the first device flagged active, or null
 * when the list is missing or no device is active.
 */
using Newtonsoft.Json;
using System.Linq;

namespace Ixnevia.Cef.GPU
{
    public struct GpuInfoData
    {
        [JsonProperty("gl-renderer", Required = Required.Default)]
        public string GLRenderer { get; private set; }

        [JsonProperty("psver")]
        public string PixelShaderVersion { get; private set; }

        [JsonProperty("vsver")]
        public string VertexShaderVersion { get; private set; }

        [JsonProperty("optimus")]
        public bool IsOptimus { get; private set; }

        [JsonProperty("amd_switchable")]
        public bool IsAmdSwitchable { get; private set; }

        [JsonProperty("software_rendering")]
        public bool IsSoftwareRendering { get; private set; }

        [JsonProperty("direct_composition")]
        public bool IsDirectCComposition { get; private set; }

        [JsonProperty("gpus")]
        public GpuDevice[] GPUS { get; set; }

        /// <summary>
        /// Active GPU Device
        /// </summary>
        public GpuDevice Active => GPUS?.FirstOrDefault(x => x.IsActive);
    }
}
