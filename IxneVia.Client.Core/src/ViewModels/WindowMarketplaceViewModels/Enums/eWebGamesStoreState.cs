namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums
{
    /// <summary>
    /// State of the web games store page: not loaded yet, updating, or ready.
    /// </summary>
    public enum eWebGamesStoreState
    {
        NotInitialized,
        Updating,
        Ready,
    }
}
