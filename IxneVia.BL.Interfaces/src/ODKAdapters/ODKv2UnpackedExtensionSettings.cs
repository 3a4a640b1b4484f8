using System.Linq;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Metadata for an extension loaded from an unpacked folder, plus the path it was loaded from.
    /// </summary>
    public class ODKv2UnpackedExtensionSettings
    {
        /// <summary>
        /// Extension name as it appeares in the UI.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Extension author name as it appeares in the UI.
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Extension description as it appeares in the UI.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Path from which this extension was loaded.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Value indicating whether this extension can be used or not..
        /// </summary>
        public bool IsDisabled { get; set; }
    }
}
