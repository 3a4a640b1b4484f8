/*
 * Event data for a window state change, with the new and previous states fixed when constructed.
 */
using System;

namespace IxneVia.Client.Core.Windows
{
    public class WindowStateChangedEventArgs : EventArgs
    {
        public eOWWindowState Prev { get; private set; }
        public eOWWindowState State { get; private set; }

        /// <summary>
        /// The new state comes first, the reverse of the property order.
        /// </summary>
        public WindowStateChangedEventArgs(eOWWindowState newState, eOWWindowState prevState)
        {
            State = newState;
            Prev = prevState;
        }
    }
}
