namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        public WindowMarketplaceViewModel MarketplaceVM => getOrCreate(nameof(MarketplaceVM), () => new WindowMarketplaceViewModel());

        /// <summary>
        /// The manual game detection of the marketplace's games view.
        /// </summary>
        public AddGameViewModel ManualGameDetectionVM => getOrCreate(nameof(ManualGameDetectionVM), () => new AddGameViewModel());
    }
}
