/*
 * Event data handing one GameInfo to a game event's handlers.
 */
using System;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.BL.Managers
{
    public class GameInjectEventArgs : EventArgs
    {
        public GameInfo GameInfo { get; set; }
    }
}
