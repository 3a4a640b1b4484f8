/*
 * Shape of verified_contents.json: "hashes" maps relative file paths to hashes, with "global" and
 * "signature" alongside. Json.NET fills the private setters through the JsonProperty attributes.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixnevia.Extensions.Validation
{
    internal struct VerifiedContents
    {
        public const string kVerifiedContentsFile = "verified_contents.json";
        public const string kVerifiedRelativePath = "_metadata/verified_contents.json";

        [JsonProperty("hashes")]
        public Dictionary<string, string> FileContentHashes { get; private set; }

        [JsonProperty("global")]
        public string GlobalSign { get; private set; }
        [JsonProperty("signature")]
        public string Signature { get; private set; }
    }
}
