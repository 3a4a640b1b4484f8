/*
 * Deserialization target for one GPU entry in the GPU info JSON. Json.NET fills the private
 * setters through the mapped JSON keys.
 */
using Newtonsoft.Json;

namespace Ixnevia.Cef.GPU
{
    public class GpuDevice
    {
        /// <summary>
        /// Active GPU Device
        /// </summary>
        [JsonProperty("active")]
        public bool IsActive { get; private set; }

        [JsonProperty("devid")]
        public string DeviceId { get; private set; }

        [JsonProperty("venid")]
        public string VendorId { get; private set; }

        [JsonProperty("vendor")]
        public string Vendor { get; private set; }

        [JsonProperty("device_string")]
        public string Device { get; private set; }
    }
}
