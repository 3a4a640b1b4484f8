/*
 * Connects to a jabber-protocol chat network through the shared base service and supplies that
 * network's specific pieces. These are the password setting, the room, account and service-model
 * classes nested below, and the connection details. The base service gets objects for this network
 * through the Create overrides, and host and port through GetAdditionalConnectionDetailsBlocking.
 * Each new room sends analytics counters, and each account starts with one default avatar shared
 * by all accounts.
 */
using System;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.SharedFramework;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.Client.BL.RaptrChatAdapters
{
    public class RaptrChatService : PurplizerServiceBase
    {
        private const string k_PurplizerNetworkID = "prpl-jabber";
        private const string k_PurplizerNetworkServer = "xmpp-server{0}.raptr.com";
        /// <summary>
        /// The standard XMPP client port, passed on as a string in the connection details.
        /// </summary>
        private const string k_PurplizerNetworkPort = "5222";
        private const string k_PurplizerNetworkUsernameSuffix = "@raptr.com";

        public RaptrChatService(IxneVia.BL.Interfaces.Synchronization.ISynchronizationContext i_SyncContext, PurplizerIOService i_PurplizerService)
            : base(i_SyncContext, i_PurplizerService, k_PurplizerNetworkID, k_PurplizerNetworkUsernameSuffix)
        {
            // Flags which features this network offers: adding contacts, group chat, online status
            // in title-only mode, and buddy icons.
            IMServiceFeatures = eIMServiceFeatures.AddContacts | eIMServiceFeatures.GroupChat | eIMServiceFeatures.ShowOnlineStatusWhileInTitleOnlyMode | eIMServiceFeatures.BuddyIcons;
        }

        protected override IxneVia.Client.CommonUtils.SharedFramework.SettingsProperty<string> getPasswordSettings()
        {
            return SettingsBL.StaticAccounts.Credentials_RaptrChatEncryptedPassword;
        }

        protected override PurplizerChatRoomBase CreateNewChatRoom(IxneVia.BL.Interfaces.DataStructures.BOCDictionary<IxneVia.BL.Interfaces.ObjectModel.IChattable> i_Participants)
        {
            return new RaptrChatRoom(this, i_Participants);
        }

        protected override PurplizerAccountBase CreateNewPurplizerAccount(string i_AccountID)
        {
            return new RaptrChatAccount(this, i_AccountID);
        }

        protected override PurplizerServiceModelBase CreateNewPurplizerServiceModel()
        {
            return new RaptrChatServiceModel(this);
        }

        protected override Dictionary<string, string> GetAdditionalConnectionDetailsBlocking()
        {
            var dic = new Dictionary<string, string>();
            // Picks one of five numbered hosts at random on each call; Next(5) gives 0 to 4, so a
            // roll of 2 becomes host number 3.
            var serverName = string.Format(k_PurplizerNetworkServer, (new Random().Next(5) + 1).ToString());
            dic.Add("host", serverName);
            dic.Add("port", k_PurplizerNetworkPort);

            return dic;
        }

        #region Adapters

        public class RaptrChatRoom : PurplizerChatRoomBase
        {
            public RaptrChatRoom(PurplizerServiceBase i_Service, IxneVia.BL.Interfaces.DataStructures.BOCDictionary<IxneVia.BL.Interfaces.ObjectModel.IChattable> i_Participants)
                : base(i_Service, i_Participants)
            {
                // analytic counters
                LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.OtherChatSession);
                // Sends unique-user counters for day, week and month, given the stored
                // UniqueChatSessionRaptr stat; the stats are then saved asynchronously.
                LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.OtherUniqueUsersUsingChatToday,
                    eIxneviaAnalytics.OtherUniqueUsersUsingChatPerWeek,
                    eIxneviaAnalytics.OtherUniqueUsersUsingChatPerMonth,
                    SettingsBL.StaticStats.UniqueChatSessionRaptr);
                SettingsBL.StaticStats.SaveAsync();
            }
        }

        public class RaptrChatAccount : PurplizerAccountBase
        {
            public RaptrChatAccount(RaptrChatService i_RaptrChatService, string i_AccountID)
                : base(i_RaptrChatService, i_AccountID, s_DefaultAvatar)
            {
            }

            /// <summary>
            /// One avatar, built from the resource, is shared by every account; the static
            /// initializer runs before the first constructor, so the base always receives it.
            /// </summary>
            private static ObjectModel.EfficientAvatar s_DefaultAvatar = new ObjectModel.EfficientAvatar(Properties.Resources.RaptrDefaultAvatar);
        }

        /// <summary>
        /// Returned by CreateNewPurplizerServiceModel; it adds nothing to its base.
        /// </summary>
        public class RaptrChatServiceModel : PurplizerServiceModelBase
        {
            public RaptrChatServiceModel(PurplizerServiceBase i_Service)
                : base(i_Service)
            {
            }
        }

        #endregion
    }
}
