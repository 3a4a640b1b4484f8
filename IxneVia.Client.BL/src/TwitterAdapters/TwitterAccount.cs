/*
 * Wraps a TwitterUser in the account-adapter base class so that the user can be shown through the
 * shared account-service interface.
 */
using IxneVia.BL.Interfaces.AccountServices;
using Ixnevia.Social.Twitter.Api;

namespace IxneVia.Client.BL.TwitterAdapters
{
    public class TwitterAccount : IxneVia.BL.Interfaces.BaseAdapters.CSAccountAdapterBase
    {
        private TwitterUser _userInfo;

        public TwitterAccount(IxneVia.BL.Interfaces.AccountServices.IAccountService i_Service, TwitterUser userInfo) : base(i_Service)
        {
            this._userInfo = userInfo;
        }

        public override string AccountID
        {
            get
            {
                // The numeric user id is turned into text, because the base contract exposes
                // account ids as strings.
                return this._userInfo.Id.ToString();
            }
        }

        public override string DisplayName
        {
            get
            {
                // Whatever TwitterUser.ToString returns is used as the display name.
                return this._userInfo.ToString();
            }
        }
    }
}
