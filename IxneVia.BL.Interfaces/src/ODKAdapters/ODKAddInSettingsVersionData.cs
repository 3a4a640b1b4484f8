using System;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Version data for an add-in. The limits are strings, so any ordering is left to the code that
    /// compares them.
    /// </summary>
    public class ODKAddInSettingsVersionData
    {
        /// <summary>
        /// Minimal Ixnevia build required to enable this.
        /// </summary>
        public string MinimalOWVersion { get; set; }

        /// <summary>
        /// Largest build version that this can run on.
        /// </summary>
        public string MaximalOWVersion { get; set; }

        /// <summary>
        /// This AddIn's version.
        /// </summary>
        public string Version { get; set; }
    }
}
