using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        private MarketplaceService m_MarketplaceService;

        /// <summary>The app store catalogue, created at its first use (its packages hold WPF images).</summary>
        public MarketplaceService MarketplaceService => m_MarketplaceService ?? (m_MarketplaceService = new MarketplaceService(SyncContext));

        /// <summary>The campaign parameters of the -urlparams switch, stored for the app the command line installs.</summary>
        public static URLParams CommandLineArgumentUrlParams { get; set; }
    }
}
