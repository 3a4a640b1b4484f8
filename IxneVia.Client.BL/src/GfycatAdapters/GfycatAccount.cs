/*
 * Wraps a GfycatUser as an account adapter for the given service. AccountID returns the user's Id
 * and DisplayName returns the user's ToString, both read from the stored user object each time
 * they are requested.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.BaseAdapters;
using IxneVia.Client.BL.GfycatAdapters.Api;
using IxneVia.Client.BL.SocialAdapters.Common.VideoPage;

namespace IxneVia.Client.BL.GfycatAdapters
{
    public class GfycatAccount : CSAccountAdapterBase
    {
        private GfycatUser _userInfo;

        public override string AccountID
        {
            get { return _userInfo.Id; }
        }

        public override string DisplayName
        {
            get { return _userInfo.ToString(); }
        }

        public GfycatAccount(IAccountService i_Service, GfycatUser userInfo) : base(i_Service)
        {
            _userInfo = userInfo;
        }
    }
}
