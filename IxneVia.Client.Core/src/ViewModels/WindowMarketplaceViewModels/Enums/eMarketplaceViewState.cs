namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums
{
    /// <summary>
    /// What the marketplace window shows; it starts loading.
    /// </summary>
    public enum eMarketplaceViewState
    {
        Loading,
        MainView,
        AppView,
        SearchResultsView,
    }
}
