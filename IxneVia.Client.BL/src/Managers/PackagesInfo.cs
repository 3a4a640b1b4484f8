/*
 * Defines the JSON shape of an extension package, its phased-rollout data, and a wrapper around an
 * ExtensionInfo array. Version fields go through MyVersionJsonConverter, and UserData is excluded
 * from JSON. FixReferences fills each file entry's type from its dictionary key and points the
 * entry back to its package. ApplyPhasingIfRelevant can replace the app file's download URL, the
 * version, the supported games and the minimal version with the phase's values. It does so when
 * the computed percent falls within the rollout and every minimal version the phase sets is met.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.BL.ODKAdapters;
using Newtonsoft.Json;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.BL.Utils;
using IxneVia.BL.Interfaces.Enums.Converters;
using Ixnevia.Extensions;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.Managers
{
    public class PackageInfo
    {
        public string Name { get; set; }

        public string DevId { get; set; }

        public string PackageID { get; set; }

        public string FullTitle { get; set; }

        public string Title { get; set; }

        public string ShortTitle { get; set; }

        public string[] Categories { get; set; }

        public string MoreInfo { get; set; }

        public ExtensionType Type { get; set; }

        public string[] SupportedGames { get; set; }

        public bool IsDisabled { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimalIxneviaVersion { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MaximumIxneviaVersion { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimalGEPVersion { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimalGSVersion { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version PackageVersion { get; set; }

        public Dictionary<ePackageFileType, PackageFileInfo> Files { get; set; }

        /// <summary>
        /// The dictionary key is the only source of each entry's PackageFileType, so it is copied
        /// into the entry here. Files must not be null, or the foreach throws.
        /// </summary>
        internal void FixReferences()
        {
            foreach (var file in Files)
            {
                file.Value.PackageFileType = file.Key;
                file.Value.ContainingPackage = this;
            }
        }

        /// <summary>
        /// Kept only in memory and never written to or read from JSON.
        /// </summary>
        [JsonIgnore]
        public object UserData { get; set; }

        public PhaseInfo PhaseInfo { get; set; }

        /// <summary>
        /// Returns without change unless PhaseInfo is set. Any exception inside is swallowed, so a
        /// phase that cannot be evaluated leaves the package as it was.
        /// </summary>
        public void ApplyPhasingIfRelevant(Version i_VersionSalt)
        {
            if (PhaseInfo != null)
            {
                try
                {
                    // The salt version's text is turned into a percent, and the phase applies when
                    // that value is at or below Phased. For example, with Phased 20 a computed 15
                    // qualifies and 35 does not.
                    if (PartnersHelper.CalculatePhasedPercent(i_VersionSalt.ToString()) <= PhaseInfo.Phased)
                    {
                        // A null MinimalOWVersion means no client version limit. Otherwise
                        // LoginSession.CurrentVersion is parsed as a Version; a parse failure
                        // lands in the empty catch.
                        if (PhaseInfo.MinimalOWVersion == null || PhaseInfo.MinimalOWVersion <= new Version(LoginSession.CurrentVersion))
                        {
                            // Each minimal extension version is checked only when it is set. A
                            // missing extension, or one older than required, returns with the
                            // package unchanged.
                            if (PhaseInfo.MinimalGEPVersion != null)
                            {
                                ExtensionData GEP = LoginSession.Instance.ExtensionDataManager.GetExtension("ggfmakpbllghoepnmfelddbminamnbmfelbahfdp");
                                if(GEP == null || GEP.Metadata.Version < PhaseInfo.MinimalGEPVersion)
                                {
                                    return;
                                }
                            }

                            if(PhaseInfo.MinimalGSVersion != null)
                            {
                                ExtensionData GS = LoginSession.Instance.ExtensionDataManager.GetExtension("nafihghfcpikebhfhdhljejkcifgbdahdhngepfb");
                                if (GS == null || GS.Metadata.Version < PhaseInfo.MinimalGSVersion)
                                {
                                    return;
                                }
                            }

                            // Only the AppPackageFile entry gets the new URL. FirstOrDefault on a
                            // dictionary yields a default pair with a null Value when that key is
                            // absent, so such a package is skipped.
                            var phase = Files.FirstOrDefault(x => x.Key == ePackageFileType.AppPackageFile).Value;
                            if (phase != null)
                            {
                                phase.DownloadUrl = PhaseInfo.DownloadURL.ToString();
                                PackageVersion = PhaseInfo.Version;
                                SupportedGames = PhaseInfo.SupportedGames;
                                // MinimalIxneviaVersion takes the phase's MinimalOWVersion even
                                // when that is null.
                                MinimalIxneviaVersion = PhaseInfo.MinimalOWVersion;
                            }
                        }
                    }
                }
                catch
                {

                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The parameterless constructor leaves Extensions null until it is set.
    /// </summary>
    public class PackagesInfo
    {
        public PackagesInfo()
        {
        }

        public PackagesInfo(ExtensionInfo[] i_ExtensionsInfo)
        {
            Extensions = i_ExtensionsInfo;
        }
        
        public ExtensionInfo[] Extensions { get; set; }
    }

    /// <summary>
    /// Phased is the cutoff compared with the computed percent. A null minimal version imposes no
    /// requirement in ApplyPhasingIfRelevant.
    /// </summary>
    public class PhaseInfo
    {
        public Uri DownloadURL { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version Version { get; set; }

        public int Phased { get; set; }

        public string[] SupportedGames { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimalOWVersion { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimalGEPVersion { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version MinimalGSVersion { get; set; }
    }
}
