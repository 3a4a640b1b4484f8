namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums
{
    /// <summary>
    /// How the marketplace lists the games: as tiles or as a list.
    /// </summary>
    public enum eGamesTilesListViewState
    {
        TilesView,
        ListView,
    }
}
