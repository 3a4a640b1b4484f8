/*
 * A value type, so ContentVerifier keeps its own copy and reads the path, UID and version from it.
 */
using System;

namespace Ixnevia.Extensions.Validation
{
    public struct ExtensionInfo
    {
        public string UID { get; set; }
        public string PathOnDisk { get; set; }
        public Version Version { get; set; }
        public bool Unpacked { get; set; }
    }
}
