using System;

namespace IxneviaUpdater.dto
{
    /// <summary>
    /// The update server's answer for a channel: the current version, and a phased version that
    /// is offered to the given percentage of installs first.
    /// </summary>
    public class dtoUpdateInfoResult
    {
        public string CurrentVersion { get; set; }

        public dtoPhasedVersionInfo UpdatePhasedVersionInfo64 { get; set; }

        /// <summary>0-100: installs whose phase number is at or below it get the phased version.</summary>
        public int PhasedPercent { get; set; }
    }

    public class dtoPhasedVersionInfo
    {
        public string Version { get; set; }

        public Version VersionObj => System.Version.TryParse(Version ?? string.Empty, out System.Version version) ? version : null;
    }
}
