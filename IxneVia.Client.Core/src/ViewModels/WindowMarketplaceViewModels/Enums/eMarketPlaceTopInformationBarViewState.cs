namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums
{
    /// <summary>
    /// What the marketplace's top information bar shows: nothing (collapsed), the logged-out notice or the connection error.
    /// </summary>
    public enum eMarketPlaceTopInformationBarViewState
    {
        Collapse,
        LoggedOutView,
        InternetConnectionErrorView,
    }
}
