/*
 * Adapts the shared purplizer IM view model to Raptr by supplying its style names, marketplace
 * package ID and service ID, and by pointing the base class's service at the Raptr chat service
 * held by the login session singleton.
 */
namespace IxneVia.Client.Core.ViewModels
{
	public class IMRaptrViewModel : BaseIMPurplizerViewModel
	{
		protected override string IMViewStateControlStyleName { get { return "StyleIMControlIMViewStates_Raptr"; } }
        protected override string IMServiceToggableIconStyleName { get { return "StyleMultiIMToggableServiceIcon_Raptr"; } }
		public override string MarketPlacePackageID { get { return "RaptrChat"; } }
		public override IxneVia.BL.Interfaces.Enums.eIMServiceID IMServiceID { get { return IxneVia.BL.Interfaces.Enums.eIMServiceID.Raptr; } }
        
        private IxneVia.Client.BL.RaptrChatAdapters.RaptrChatService RaptrChatService
        {
            get { return BL.LoginSession.Instance.RaptrChatService; }
        }

        /// <summary>
        /// Nothing is cached, so each read returns whatever Raptr service the login session holds
        /// at that moment.
        /// </summary>
        internal override IxneVia.Client.BL.PurplizerAdapters.PurplizerServiceBase PurplizerServiceBase
        {
            get { return RaptrChatService; }
        }
	}
}
