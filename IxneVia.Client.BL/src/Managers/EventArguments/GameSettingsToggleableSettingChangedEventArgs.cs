/*
 * Event payload saying that a toggleable setting was switched on or off for a game, and optionally
 * for one app. The constructor fixes all four values. Leaving out the app argument leaves AppId
 * null, and the gameClassId argument is what GameId exposes.
 */
namespace IxneVia.Client.BL.Managers.EventArguments
{
    public class GameSettingsToggleableSettingChangedEventArgs : System.EventArgs
    {
        public bool Enabled { get; private set; }
        public int GameId { get; private set; }
        public string AppId { get; private set; }
        public ToggleableSetting ToggleableSetting { get; private set; }

        public GameSettingsToggleableSettingChangedEventArgs(int gameClassId, ToggleableSetting setting, bool enabled, string app = null)
        {
            GameId = gameClassId;
            AppId = app;
            ToggleableSetting = setting;
            Enabled = enabled;
        }
    }
}
