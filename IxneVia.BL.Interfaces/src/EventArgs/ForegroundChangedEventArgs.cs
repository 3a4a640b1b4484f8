using System;
using IxneVia.BL.Interfaces.Service;

namespace IxneVia.BL.Interfaces.EventArgs
{
    /// <summary>
    /// Both flags default to false, so an unset instance reads as a move to background that is not
    /// the first change.
    /// </summary>
    public class ForegroundChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Returns true if the change includes to foreground, false if it's to background
        /// </summary>
        public bool IsInForeground { get; set; }

        /// <summary>
        /// True means this is the first time the game is in foreground since injection
        /// </summary>
        public bool IsFirstForegroundChange { get; set; }
    }
}
