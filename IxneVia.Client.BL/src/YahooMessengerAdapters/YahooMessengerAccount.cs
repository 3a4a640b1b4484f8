/*
 * Account type that adds only a default avatar to PurplizerAccountBase; the constructor forwards
 * the owning service and the account ID to the base.
 */
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.PurplizerAdapters;

namespace IxneVia.Client.BL.YahooMessengerAdapters
{
    public class YahooMessengerAccount : PurplizerAccountBase
    {
        /// <summary>
        /// Created once when the class is initialized and passed to every account, so all accounts
        /// share one avatar object.
        /// </summary>
        private static EfficientAvatar s_DefaultAvatar = new EfficientAvatar(IxneVia.Client.BL.Properties.Resources.YahooDefaultAvatar);

        public YahooMessengerAccount(YahooMessengerService i_YahooMessengerService, string i_AccountID)
            : base(i_YahooMessengerService, i_AccountID, s_DefaultAvatar)
        {
        }
    }
}
