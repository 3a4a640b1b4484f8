using System;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;

namespace IxneVia.BL.Interfaces.EventArgs
{
    /// <summary>
    /// Carries a single chat message.
    /// </summary>
    public class ChatMessageEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets chat message sender instance
        /// </summary>
        public IChatMessage ChatMessage { get; set; }
    }
}
