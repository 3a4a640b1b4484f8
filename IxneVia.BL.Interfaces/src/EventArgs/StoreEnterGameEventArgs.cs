/*
 * Wraps the running game's data passed at construction. The private setter keeps it from being
 * replaced.
 */
using IxneVia.BL.Interfaces.Service;
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class StoreEnterGameEventArgs : System.EventArgs
    {
        public StoreEnterGameEventArgs(RunningGameData runningGameData)
        {
            RunningGameData = runningGameData;
        }

        public RunningGameData RunningGameData { get; private set; }
    }
}
