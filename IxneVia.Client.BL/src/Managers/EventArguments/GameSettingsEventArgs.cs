/*
 * Carries a GameSettings object as an event payload; only the constructor sets it, because the
 * setter is private.
 */
using IxneVia.BL.Interfaces.ODKv2;

namespace IxneVia.Client.BL.Managers.EventArguments
{
    public class GameSettingsEventArgs : System.EventArgs
    {
        public GameSettings Settings { get; private set; }

        public GameSettingsEventArgs(GameSettings settings)
        {
            Settings = settings;
        }
    }
}
