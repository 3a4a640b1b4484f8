using System;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Id and version pair of an installed add-in, both kept as strings.
    /// </summary>
    public class ODKAddInVersionData
    {
        /// <summary>
        /// ID of the addIn in the NPI.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Version of the addIn in the NPI.
        /// </summary>
        public string Version { get; set; }
    }
}
