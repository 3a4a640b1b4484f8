/*
 * Wraps a Discord user as an account for the account service; AccountID and DisplayName are read
 * from the stored user each time they are accessed, not copied at construction.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.BaseAdapters;
using IxneVia.Client.BL.DiscordAdapters.Api;

namespace IxneVia.Client.BL.DiscordAdapters
{
    public class DiscordAccount : CSAccountAdapterBase
    {
        private DiscordUser _userInfo;

        public override string AccountID
        {
            get { return _userInfo.Id; }
        }

        public override string DisplayName
        {
            get { return _userInfo.ToString(); }
        }

        /// <summary>
        /// userInfo must not be null, since both property getters dereference it.
        /// </summary>
        public DiscordAccount(IAccountService i_Service, DiscordUser userInfo)
            : base(i_Service)
        {
            _userInfo = userInfo;
        }
    }
}
