namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums
{
    /// <summary>
    /// The ways of adding a game offered in the My Games view: a scan for installed games, or
    /// choosing the game and its folder by hand.
    /// </summary>
    public enum eMyGamesAddAGameMenuOptions
    {
        AutomaticDetection,
        ManualDetection,
    }
}
