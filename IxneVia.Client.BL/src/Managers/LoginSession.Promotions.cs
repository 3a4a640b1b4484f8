using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Managers.Campaigns;
using IxneVia.Client.BL.Managers.Core;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The promotions the service offers the user, synced in the background and shown by the
    /// promotions layer; and the client's referral campaigns, kept in step with the campaigns server.
    /// </summary>
    public partial class LoginSession
    {
        /// <summary>The client's campaigns: the host prefix of their server and the key of their settings.</summary>
        private const string k_CampaignName = "client";

        public PromotionsManager PromotionsManager { get; private set; }

        public CampaignManager CampaignManager { get; private set; }

        /// <summary>Follows the games manager and the tracking, which exist once every manager has been created.</summary>
        partial void CreatePromotionsManager()
        {
            PromotionsManager = new PromotionsManager(IxneviaService, SyncContext);
            LoginSessionInitialized += (sender, e) => PromotionsManager.Initialize();
            CampaignManager = new CampaignManager(k_CampaignName, GamesManager, new SessionCoreServices(this), IxneviaService);
        }
    }
}
