/*
 * Wraps a PlayingUser and reports whether it is the signed-in account, by comparing its UserName
 * with the account name held in settings.
 */
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.BL.Framework.Settings;

namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels
{
    public class PlayingUserViewModel
    {
        #region Members
        private PlayingUser m_PlayingUserObj = null;
        #endregion // Members

        #region Constructors

        public PlayingUserViewModel(PlayingUser i_PlayingUser)
        {
            m_PlayingUserObj = i_PlayingUser;
        }
        #endregion // Constructors

        #region Properties

        public PlayingUser PlayingUserObj
        {
            get { return m_PlayingUserObj; }
        }

        /// <summary>
        /// string == is an ordinal, case-sensitive comparison, so names that differ only in letter
        /// case count as different users.
        /// </summary>
        public bool IsLoggedInUser
        {
            get { return this.PlayingUserObj.UserName == (string)SettingsBL.StaticAccounts.LoginUser_IxneviaChatService; }
        }
        #endregion // Properties
    }
}
