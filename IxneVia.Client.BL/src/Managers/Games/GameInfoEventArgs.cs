/*
 * Settable event payload carrying a GameInfo with the title and name of its process.
 */
using System;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.BL.Managers.Games
{
    public class GameInfoEventArgs : EventArgs
    {
        public GameInfo GameInfo { get; set; }

        public string ProcessTitle { get; set; }

        public string ProcessName { get; set; }
    }
}
