/*
 * Bundles an extension's data with the game it concerns into one event payload. The constructor
 * sets both values once, and callers can only read them after that.
 */
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.BL.Managers.EventArguments
{
    public class GameSettingsOverlayEnabledEventArgs : System.EventArgs
    {
        public ExtensionData Extension { get; private set; }
        public GameInfo Game { get; private set; }

        public GameSettingsOverlayEnabledEventArgs(ExtensionData extension, GameInfo game)
        {
            Extension = extension;
            Game = game;
        }
    }
}
