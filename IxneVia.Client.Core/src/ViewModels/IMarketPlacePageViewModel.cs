namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// A category page of the marketplace window (games or apps).
    /// </summary>
    public interface IMarketPlacePageViewModel
    {
        /// <summary>
        /// Whether the page's content has been loaded and can be shown.
        /// </summary>
        bool IsContentReady { get; }
    }
}
