namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        public WindowMarketplaceViewModel MarketplaceVM => getOrCreate(nameof(MarketplaceVM), () => new WindowMarketplaceViewModel());
    }
}
