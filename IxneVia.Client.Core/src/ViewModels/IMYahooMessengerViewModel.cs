/*
 * Yahoo Messenger entry in the multi-IM view. It supplies the YahooMessenger style names, the
 * marketplace package id, the Yahoo service id and the session-wide Yahoo Messenger service for
 * the base class. Everything else is inherited.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.YahooMessengerAdapters;
using IxneVia.Client.BL.PurplizerAdapters;

namespace IxneVia.Client.Core.ViewModels
{
    public class IMYahooMessengerViewModel : BaseIMPurplizerViewModel
    {
        protected override string IMViewStateControlStyleName
        {
            get { return "StyleIMControlIMViewStates_YahooMessenger"; }
        }

        protected override string IMServiceToggableIconStyleName
        {
            get { return "StyleMultiIMToggableServiceIcon_YahooMessenger"; }
        }

        public override string MarketPlacePackageID
        {
            get { return "YahooMessenger"; }
        }

        /// <summary>
        /// Fetched from the LoginSession singleton each time, not stored.
        /// </summary>
        private YahooMessengerService YahooMessengerService
        {
            get { return LoginSession.Instance.YahooMessengerService; }
        }

        internal override PurplizerServiceBase PurplizerServiceBase
        {
            get
            {
                return YahooMessengerService;
            }
        }

        /// <summary>
        /// The enum member is Yahoo, while the style names and package id spell out YahooMessenger.
        /// </summary>
        public override eIMServiceID IMServiceID
        {
            get { return eIMServiceID.Yahoo; }
        }

        public IMYahooMessengerViewModel()
            : base()
        {
        }
    }
}
