/*
 * Configures the shared Purplizer chat service for the prpl-yahoo network. It sets the network ID
 * and the supported features, points to the stored encrypted password setting, and supplies
 * factories the base class uses to create this network's chat rooms, accounts and service model.
 */
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Properties;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.BL.Framework;

namespace IxneVia.Client.BL.YahooMessengerAdapters
{
    public class YahooMessengerService : PurplizerServiceBase
    {
        private const string k_PurplizerNetworkID = "prpl-yahoo";

        public YahooMessengerService(ISynchronizationContext i_SyncContext, PurplizerIOService i_PurplizerService)
            : base(i_SyncContext, i_PurplizerService, k_PurplizerNetworkID)
        {
            // Feature flags are combined with bitwise OR; only these four are set for this
            // service.
            IMServiceFeatures = eIMServiceFeatures.SetMessage | eIMServiceFeatures.SetStatusMessage | eIMServiceFeatures.SetStatus | eIMServiceFeatures.SupportsGroupChats;
        }

        /// <summary>
        /// The base class gets the password through this encrypted settings property rather than as
        /// a plain string.
        /// </summary>
        protected override SettingsProperty<string> getPasswordSettings()
        {
            return SettingsBL.StaticAccounts.Credentials_YahooMessengerEncryptedPassword;
        }

        /// <summary>
        /// Called by the base class whenever it needs a new room; the room's constructor sends the
        /// chat analytics.
        /// </summary>
        protected override PurplizerChatRoomBase CreateNewChatRoom(BOCDictionary<IChattable> i_Participants)
        {
            return new YahooMessengerChatRoom(this, i_Participants);
        }

        /// <summary>
        /// Called by the base class to create an account, which gets the shared default avatar.
        /// </summary>
        protected override PurplizerAccountBase CreateNewPurplizerAccount(string i_AccountID)
        {
            return new YahooMessengerAccount(this, i_AccountID);
        }

        protected override PurplizerServiceModelBase CreateNewPurplizerServiceModel()
        {
            return new YahooMessengerServiceModel(this);
        }
    }
}
