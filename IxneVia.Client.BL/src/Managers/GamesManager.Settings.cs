namespace IxneVia.Client.BL.Managers
{
    /// <summary>The per-game settings (overlay, FPS, hotkeys, auto-launch), which ask this manager to detect games.</summary>
    public partial class GamesManager
    {
        public IGamesSettingsManager Settings { get; private set; }

        partial void CreateSettings()
        {
            Settings = new GamesSettingsManager(this);
        }
    }
}
