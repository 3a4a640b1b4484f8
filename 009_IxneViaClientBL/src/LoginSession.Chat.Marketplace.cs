using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        /// <summary>The app store catalogue.</summary>
        public MarketplaceService MarketplaceService { get; private set; }

        /// <summary>The campaign parameters of the -urlparams switch, stored for the app the command line installs.</summary>
        public static URLParams CommandLineArgumentUrlParams { get; set; }

        partial void createMarketplaceService()
        {
            MarketplaceService = new MarketplaceService(SyncContext);
        }
    }
}
