namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums
{
    /// <summary>
    /// State of the My Games view: scanning for games, none found, or listing them.
    /// </summary>
    public enum eMyGamesViewState
    {
        AutoScanInProgress,
        NoInstalledGames,
        Operational,
    }
}
