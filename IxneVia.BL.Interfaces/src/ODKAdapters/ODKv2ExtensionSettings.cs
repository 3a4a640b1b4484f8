namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Stored state for an installed extension, keyed by the manifest UID, with disable and
    /// forced-update flags.
    /// </summary>
    public class ODKv2ExtensionSettings
    {
        /// <summary>
        /// The ID of the Extension (From the Manifest).
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// Permission level.
        /// </summary>
        public ePermissionLevel PL { get; set; }

        /// <summary>
        /// The complete data relevant to this version of an Ixnevia extension.
        /// </summary>
        public ODKAddInSettingsVersionData VersionData { get; set; }

        /// <summary>
        /// Value indicating whether this extension disabled or not.
        /// </summary>
        public bool IsDisabled { get; set; }

        /// <summary>
        /// Value indicating whether this extension should be forced to update.
        /// </summary>
        public bool ForceUpdate { get; set; }
    }
}
