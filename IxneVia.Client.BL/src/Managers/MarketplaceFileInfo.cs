/*
 * Holds one downloadable file's name, MD5 checksum, download URL and diff entries keyed by string.
 */
using System.Collections.Generic;

namespace IxneVia.Client.BL.Managers
{
    public class MarketplaceFileInfo
    {
        public string FileName { get; set; }
        public string MD5 { get; set; }
        public string DownloadUrl { get; set; }
        public Dictionary<string, PackageDiffInfo> Diff { get; set; }
    }
}
