/*
 * XFire entry in the multi-IM view. It supplies the XFire style names, marketplace package id and
 * service id, and hands the base class the session-wide XFire service. All other behaviour comes
 * from the base class.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.XFireAdapters;
using IxneVia.Client.BL.PurplizerAdapters;

namespace IxneVia.Client.Core.ViewModels
{
    public class IMXFireViewModel : BaseIMPurplizerViewModel
    {
        protected override string IMViewStateControlStyleName
        {
            get { return "StyleIMControlIMViewStates_XFire"; }
        }

        protected override string IMServiceToggableIconStyleName
        {
            get { return "StyleMultiIMToggableServiceIcon_XFire"; }
        }

        public override string MarketPlacePackageID
        {
            get { return "XFire"; }
        }

        private XFireService XFireService
        {
            get { return LoginSession.Instance.XFireService; }
        }

        /// <summary>
        /// Looked up on the LoginSession singleton on each access rather than cached in this view
        /// model.
        /// </summary>
        internal override PurplizerServiceBase PurplizerServiceBase
        {
            get
            {
                return XFireService;
            }
        }

        public override eIMServiceID IMServiceID
        {
            get { return eIMServiceID.XFire; }
        }

        public IMXFireViewModel()
            : base()
        { }
    }
}
