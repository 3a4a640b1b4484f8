using System;

namespace IxneVia.Client.API
{
    /// <summary>
    /// One downloadable file of a package version; its URL is its id in the file cache.
    /// </summary>
    public class MarketplaceFileData
    {
        public MarketplaceFileData(ePackageFileType i_Type, string i_URL, string i_MD5Checksum)
        {
            Type = i_Type;
            URL = i_URL;
            MD5Checksum = i_MD5Checksum;
        }

        public string Id => URL;

        public ePackageFileType Type { get; }

        public string URL { get; }

        public string MD5Checksum { get; }
    }

    /// <summary>
    /// One version of a package, with the client versions it supports (null for no bound).
    /// </summary>
    public class MarketplaceVersionData
    {
        public MarketplaceVersionData(Version i_Version, eVersionStatus i_Status, Version i_MinimalOWVersion, Version i_MaximalOWVersion, MarketplaceFileData[] i_Files)
        {
            Version = i_Version;
            Status = i_Status;
            MinimalOWVersion = i_MinimalOWVersion;
            MaximalOWVersion = i_MaximalOWVersion;
            Files = i_Files ?? new MarketplaceFileData[0];
        }

        public Version Version { get; }

        public eVersionStatus Status { get; }

        public Version MinimalOWVersion { get; }

        public Version MaximalOWVersion { get; }

        public MarketplaceFileData[] Files { get; }
    }

    /// <summary>
    /// A package of the marketplace, its versions oldest first.
    /// </summary>
    public class MarketplaceAddInData
    {
        public MarketplaceAddInData(string i_Name, string i_PackageId, string i_ShortTitle, string i_Title, MarketplaceVersionData[] i_Versions)
        {
            Name = i_Name;
            PackageId = i_PackageId;
            ShortTitle = i_ShortTitle;
            Title = i_Title;
            Versions = i_Versions ?? new MarketplaceVersionData[0];
        }

        public string Name { get; }

        public string PackageId { get; }

        public string ShortTitle { get; }

        public string Title { get; }

        public MarketplaceVersionData[] Versions { get; }
    }

    /// <summary>
    /// A marketplace category: its title and image file.
    /// </summary>
    public class MarketplaceCategoryData
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public MarketplaceFileData File { get; set; }
    }
}
