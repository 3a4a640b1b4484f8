using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    /// <summary>
    /// Count before and after a change. For example, OldValue 3 and NewValue 5 means two were
    /// added.
    /// </summary>
    public class ChatRoomEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets the count value after the change
        /// </summary>
        public int NewValue { get; set; }

        /// <summary>
        /// Gets the count value before the change
        /// </summary>
        public int OldValue { get; set; }

    }
}
