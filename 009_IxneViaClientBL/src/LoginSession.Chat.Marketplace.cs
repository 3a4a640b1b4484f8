using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        /// <summary>The app store catalogue.</summary>
        public MarketplaceService MarketplaceService { get; private set; }

        partial void createMarketplaceService()
        {
            MarketplaceService = new MarketplaceService(SyncContext);
        }
    }
}
