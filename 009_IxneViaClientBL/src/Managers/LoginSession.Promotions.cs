using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>The promotions the service offers the user, synced in the background and shown by the promotions layer.</summary>
    public partial class LoginSession
    {
        public PromotionsManager PromotionsManager { get; private set; }

        /// <summary>Follows the games manager and the tracking, which exist once every manager has been created.</summary>
        partial void CreatePromotionsManager()
        {
            PromotionsManager = new PromotionsManager(IxneviaService, SyncContext);
            LoginSessionInitialized += (sender, e) => PromotionsManager.Initialize();
        }
    }
}
