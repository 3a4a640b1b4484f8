/*
 * Maps a JSON "sig" field onto HashSignature during deserialization.
 */
using Newtonsoft.Json;

namespace Ixnevia.Extensions.Validation
{
    class HashSignatureDTO
    {
        [JsonProperty("sig")]
        public string HashSignature { get; set; }
    }
}
