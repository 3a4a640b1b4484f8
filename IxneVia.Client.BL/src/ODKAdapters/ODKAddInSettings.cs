namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Settings for an installed add-in: its identity, entry assembly, checksum, permission level
    /// and version limits.
    /// </summary>
    public class ODKAddInSettings
    {
        /// <summary>
        /// The ID of the Manifest ID.
        /// </summary>
        public string Id { get; set; }
        
        /// <summary>
        /// The assembly name that will load, relative to the manifest
        /// directory.
        /// </summary>
        public string AssemblyName { get; set; }

        /// <summary>
        /// The MD5 of the addIn directory.
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// Permission level.
        /// </summary>
        public ePermissionLevel PL { get; set; }

        /// <summary>
        /// Holds the version and host build limits for this add-in.
        /// </summary>
        public ODKAddInSettingsVersionData VersionData { get; set; }
    }
}
