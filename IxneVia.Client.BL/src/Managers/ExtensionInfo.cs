/*
 * Maps an extension entry read from JSON onto the client's PackageInfo model. Version fields are
 * read through MyVersionJsonConverter, Type is read as its enum name, and the "Phasing" key fills
 * PhaseInfo. ToPackageInfo copies the metadata across and then builds the downloadable file list
 * from the URLs. The content package is always required. The two window icons are added only for
 * App extensions. Any failure while building a file entry is logged and gives a null result
 * instead of a partly filled package.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxneVia.Client.API;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.BL.Utils;
using IxneVia.BL.Interfaces.Enums.Converters;
using Ixnevia.Extensions;
using System;
using System.Collections.Generic;

namespace IxneVia.Client.BL.Managers
{
    public class ExtensionInfo
    {
        public String UID { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version Version { get; set; }

        public Uri DownloadURL { get; set; }

        public String Md5 { get; set; }

        public Dictionary<String, PackageDiffInfo> Diff { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ExtensionType Type { get; set; }

        public Uri IconRegularURL { get; set; }

        public Uri IconMouseOverURL { get; set; }

        public String DockButtonTitle { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimalOWVersion { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MaximumOWVersion { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimalGEPVersion { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimalGSVersion { get; set; }

        public String[] SupportedGames { get; set; }

        /// <summary>
        /// The JSON key is "Phasing", not the property name.
        /// </summary>
        [JsonProperty("Phasing")]
        public PhaseInfo PhaseInfo { get; set; }

        public override string ToString()
        {
            // Falls back to UID when no title is set, for example "App - 5f2c" for an App with a
            // UID of 5f2c and no DockButtonTitle.
            return String.Format("{0} - {1}", Type, DockButtonTitle ?? UID);
        }

        private static readonly ILogger s_Logger = LogHelper.GetLogger();


        /// <summary>
        /// Returns null when a required file entry cannot be built, so callers must check for null
        /// before using the result. DockButtonTitle fills Name, ShortTitle and Title alike.
        /// </summary>
        public PackageInfo ToPackageInfo()
        {
            PackageInfo packageInfo = new PackageInfo
            {
                PackageID = this.UID,
                Name = this.DockButtonTitle,
                ShortTitle = this.DockButtonTitle,
                Title = this.DockButtonTitle,
                PackageVersion = this.Version,
                MinimalIxneviaVersion = this.MinimalOWVersion,
                MaximumIxneviaVersion = this.MaximumOWVersion,
                MinimalGEPVersion = this.MinimalGEPVersion,
                MinimalGSVersion = this.MinimalGSVersion,
                Type = this.Type,
                SupportedGames = this.SupportedGames,
                PhaseInfo = this.PhaseInfo,
                Files = new Dictionary<ePackageFileType, PackageFileInfo>{}
            };

            try
            {
                // The file name is the last path segment of the URL: for .../pkg/app.opk the
                // segments end in "app.opk". A null DownloadURL throws here and is handled by the
                // catch below.
                string opkFileName = this.DownloadURL.Segments[this.DownloadURL.Segments.Length - 1];
                packageInfo.Files.Add(ePackageFileType.Content, new PackageFileInfo
                {
                    DownloadUrl = this.DownloadURL.ToString(),
                    ContainingPackage = packageInfo,
                    PackageFileType = ePackageFileType.Content,
                    FileName = opkFileName,
                    MD5 = this.Md5,
                    Diff = this.Diff
                });
            }
            catch (Exception e)
            {
                // Returning null drops the whole package rather than returning one that has no
                // content file.
                s_Logger.LogError($"Couldn't create PackageInfo for extension {this.UID}: No content file name found - {e}");
                return null;
            }

            // Only App extensions get icon files; every other type returns with the content entry
            // alone.
            if (this.Type == ExtensionType.App)
            {
                try
                {
                    // Both icons sit in one try, so if the regular icon fails after the mouse-over
                    // icon was added, the whole result is still null.
                    string mouseOverIconFileName = this.IconMouseOverURL.Segments[this.IconMouseOverURL.Segments.Length - 1];
                    packageInfo.Files.Add(ePackageFileType.WindowIcon2, new PackageFileInfo
                    {
                        DownloadUrl = this.IconMouseOverURL.ToString(),
                        ContainingPackage = packageInfo,
                        PackageFileType = ePackageFileType.WindowIcon2,
                        FileName = mouseOverIconFileName,
                    });
    
                    string regularIconFileName = this.IconRegularURL.Segments[this.IconRegularURL.Segments.Length - 1];
                    packageInfo.Files.Add(ePackageFileType.WindowIcon, new PackageFileInfo
                    {
                        DownloadUrl = this.IconRegularURL.ToString(),
                        ContainingPackage = packageInfo,
                        PackageFileType = ePackageFileType.WindowIcon,
                        FileName = regularIconFileName,
                    });
                }
                catch (Exception e)
                {
                    s_Logger.LogError($"Couldn't create PackageInfo for extension {this.UID}: No regular over icon found - {e}");
                    return null;
                }
            }

            return packageInfo;
        }
    }
}
