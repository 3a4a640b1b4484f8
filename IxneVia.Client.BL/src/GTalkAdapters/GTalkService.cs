/*
 * Connects Google Talk through the shared Purplizer service base. GTalkService passes the Jabber
 * protocol id to the base and sets its feature flags. Its overrides return the GTalk password
 * setting, a fixed host and port, and GTalk-specific chat room, account and service-model objects.
 * A login without a domain gets "@gmail.com" added before it reaches the base login. Creating a
 * GTalkChatRoom sends GTalk chat analytics counters and saves the stats settings. Every
 * GTalkAccount gets the same shared default avatar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.Client.BL.GTalkAdapters
{
    public class GTalkService : PurplizerServiceBase
    {
        /// <summary>
        /// Google Talk is XMPP, so it uses the Jabber plugin with a fixed Google host.
        /// </summary>
        private const string k_PurplizerNetworkID = "prpl-jabber";
        /// <summary>
        /// Host and port are kept as strings because the connection details are returned as a
        /// string-to-string dictionary.
        /// </summary>
        private const string k_PurplizerNetworkServer = "talk.google.com";
        private const string k_PurplizerNetworkPort = "5222";

        public GTalkService(IxneVia.BL.Interfaces.Synchronization.ISynchronizationContext i_SyncContext, PurplizerIOService i_PurplizerService)
            : base(i_SyncContext, i_PurplizerService, k_PurplizerNetworkID)
        {
            // The flags are set in the body, after the base constructor has run. They turn on
            // adding contacts, group chat, online status in title-only mode and buddy icons.
            IMServiceFeatures = eIMServiceFeatures.AddContacts | eIMServiceFeatures.GroupChat | eIMServiceFeatures.ShowOnlineStatusWhileInTitleOnlyMode | eIMServiceFeatures.BuddyIcons;
        }

        protected override IxneVia.Client.CommonUtils.SharedFramework.SettingsProperty<string> getPasswordSettings()
        {
            // Returns the settings property that stores the encrypted GTalk password, not a
            // password value.
            return SettingsBL.StaticAccounts.Credentials_GTalkEncryptedPassword;
        }

        protected override PurplizerChatRoomBase CreateNewChatRoom(IxneVia.BL.Interfaces.DataStructures.BOCDictionary<IxneVia.BL.Interfaces.ObjectModel.IChattable> i_Participants)
        {
            // Each factory override passes this service to the object it creates, so rooms,
            // accounts and the model are tied to this GTalk instance.
            return new GTalkChatRoom(this, i_Participants);
        }

        protected override PurplizerAccountBase CreateNewPurplizerAccount(string i_AccountID)
        {
            return new GTalkAccount(this, i_AccountID);
        }

        protected override PurplizerServiceModelBase CreateNewPurplizerServiceModel()
        {
            return new GTalkServiceModel(this);
        }

        protected override Dictionary<string, string> GetAdditionalConnectionDetailsBlocking()
        {
            // Always connects to talk.google.com on 5222; the server is not chosen from the
            // account domain.
            return new Dictionary<string, string>() { { "host", k_PurplizerNetworkServer }, { "port", k_PurplizerNetworkPort } };
        }

        public override void AuthorizeClientLogin(string i_Login, string i_Password)
        {
            string login = i_Login;
            // Any login that already contains "@", including other domains, is passed through
            // unchanged. A null login throws here.
            if(!login.Contains("@"))
            {
                login += "@gmail.com";
            }

            // The base gets the completed login, not the raw input.
            base.AuthorizeClientLogin(login, i_Password);
        }
    }

    public class GTalkChatRoom : PurplizerChatRoomBase
    {
        public GTalkChatRoom(PurplizerServiceBase i_Service, IxneVia.BL.Interfaces.DataStructures.BOCDictionary<IxneVia.BL.Interfaces.ObjectModel.IChattable> i_Participants)
            : base(i_Service, i_Participants)
        {
            // analytic counters
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.GTalkChatSession);
            // Daily, weekly and monthly unique-user counters, gated by the stored GTalk session
            // stat.
            LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.GTalkUniqueUsersUsingChatToday,
                eIxneviaAnalytics.GTalkUniqueUsersUsingChatPerWeek,
                eIxneviaAnalytics.GTalkUniqueUsersUsingChatPerMonth,
                SettingsBL.StaticStats.UniqueChatSessionGTalk);
            // Saves the stats settings after both counter calls have been started.
            SettingsBL.StaticStats.SaveAsync();
        }
    }

    public class GTalkAccount : PurplizerAccountBase
    {
        public GTalkAccount(GTalkService i_GTalkService, string i_AccountID)
            : base(i_GTalkService, i_AccountID, s_DefaultAvatar)
        {
        }

        /// <summary>
        /// Default avatar shared by all GTalk accounts, built once.
        /// </summary>
        private static ObjectModel.EfficientAvatar s_DefaultAvatar = new ObjectModel.EfficientAvatar(Properties.Resources.gTalkDefaultAvatar);
    }

    public class GTalkServiceModel : PurplizerServiceModelBase
    {
        /// <summary>
        /// Adds nothing to the base model. CreateNewPurplizerServiceModel returns it for this
        /// service.
        /// </summary>
        public GTalkServiceModel(PurplizerServiceBase i_Service) : base(i_Service) { }
    }
}
