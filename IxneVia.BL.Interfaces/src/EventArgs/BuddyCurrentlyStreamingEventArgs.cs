using System;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.BL.Interfaces.EventArgs
{
    /// <summary>
    /// Data for a buddy that is streaming. Buddy's non-null rule rests on whoever raises the event,
    /// since the setter accepts null.
    /// </summary>
    public class BuddyCurrentlyStreamingEventArgs : System.EventArgs
    {
        public Uri StreamURI { get; set; }

        /// <summary>
        /// Free-text service name. Nothing here constrains its values.
        /// </summary>
        public string StreamingService { get; set; }

        /// <summary>
        /// The title of the stream. Could be used to identify the game being streamed.
        /// </summary>
        public string StreamTitle { get; set; }

        /// <summary>
        /// Name of the current game being played by the buddy
        /// </summary>
        public string GameName { get; set; }

        /// <summary>
        /// Gets buddy' instance. This property value cannot be empty.
        /// </summary>
        public ICSAccount Buddy { get; set; }

        /// <summary>
        /// Indicates if the stream is of the desktop.
        /// </summary>
        public bool IsStreamingDesktop { get; set; }
    }
}
