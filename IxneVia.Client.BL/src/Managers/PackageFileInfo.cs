/*
 * Marketplace file entry that also carries its file type and owning package, both set only within
 * the assembly and left out of JSON.
 */
using Newtonsoft.Json;
using IxneVia.Client.API;

namespace IxneVia.Client.BL.Managers
{
    public class PackageFileInfo : MarketplaceFileInfo
    {
        [JsonIgnore]
        public ePackageFileType PackageFileType { get; internal set; }

        [JsonIgnore]
        public PackageInfo ContainingPackage { get; internal set; }
    }
}
