namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums
{
    /// <summary>
    /// Whether the marketplace lists games or apps.
    /// </summary>
    public enum eGamesAppsViewState
    {
        GamesView,
        AppsView,
    }
}
