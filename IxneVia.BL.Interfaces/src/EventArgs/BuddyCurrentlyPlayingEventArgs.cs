using System;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.BL.Interfaces.EventArgs
{
    /// <summary>
    /// Buddy's non-null rule rests on the sender, since the public setter accepts null.
    /// </summary>
    public class BuddyCurrentlyPlayingEventArgs : System.EventArgs
    {
        /// <summary>
        /// Name of the current game being played by the buddy
        /// </summary>
        public string GameName { get; set; }

        /// <summary>
        /// Gets buddy' instance. This property value cannot be empty.
        /// </summary>
        public ICSAccount Buddy { get; set; }
    }
}
