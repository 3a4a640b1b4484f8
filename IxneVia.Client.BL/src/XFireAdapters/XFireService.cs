/*
 * Connects XFire through the shared Purplizer service base, using the "prpl-xfire" protocol id.
 * XFireService sets its feature flags and returns the stored encrypted XFire password setting. It
 * builds XFire chat rooms, accounts and service models, and gives each of them this service. It
 * does not override connection details or login handling, so both are left to the base class.
 * Creating an XFireChatRoom sends a session counter plus daily, weekly and monthly unique-user
 * counters, then saves the stats settings. XFireAccount passes one static default avatar to the
 * base.
 */
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.Client.BL.XFireAdapters
{
    /// <summary>
    /// XFire has its own protocol plugin, so unlike the Jabber services it needs no host or port
    /// overrides.
    /// </summary>
    public class XFireService : PurplizerServiceBase
    {
        private const string k_PurplizerNetworkID = "prpl-xfire";

        /// <summary>
        /// Only the protocol id goes to the base. No username suffix is passed here, unlike the
        /// Raptr service.
        /// </summary>
        public XFireService(IxneVia.BL.Interfaces.Synchronization.ISynchronizationContext i_SyncContext, PurplizerIOService i_PurplizerService)
            : base(i_SyncContext, i_PurplizerService, k_PurplizerNetworkID)
        {
            // These are the same four feature flags that the GTalk and Raptr services enable.
            IMServiceFeatures = eIMServiceFeatures.AddContacts | eIMServiceFeatures.GroupChat | eIMServiceFeatures.ShowOnlineStatusWhileInTitleOnlyMode | eIMServiceFeatures.BuddyIcons;
        }

        protected override IxneVia.Client.CommonUtils.SharedFramework.SettingsProperty<string> getPasswordSettings()
        {
            // Returns the settings property that holds the encrypted XFire password, not a
            // password value.
            return SettingsBL.StaticAccounts.Credentials_XFireEncryptedPassword;
        }

        protected override PurplizerChatRoomBase CreateNewChatRoom(BOCDictionary<IChattable> i_Participants)
        {
            // Each factory override passes this service to the object it creates.
            return new XFireChatRoom(this, i_Participants);
        }

        protected override PurplizerAccountBase CreateNewPurplizerAccount(string i_AccountID)
        {
            return new XFireAccount(this, i_AccountID);
        }

        protected override PurplizerServiceModelBase CreateNewPurplizerServiceModel()
        {
            return new XFireServiceModel(this);
        }
    }

    /// <summary>
    /// Analytics counters are reported under the XFire-specific names.
    /// </summary>
    public class XFireChatRoom : PurplizerChatRoomBase
    {
        public XFireChatRoom(PurplizerServiceBase i_Service, IxneVia.BL.Interfaces.DataStructures.BOCDictionary<IxneVia.BL.Interfaces.ObjectModel.IChattable> i_Participants)
            : base(i_Service, i_Participants)
        {
            // analytic counters
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.XFireChatSession);
            // The last argument is the XFire-specific stored stat, kept apart from the stats of
            // the other networks.
            LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.XFireUniqueUsersUsingChatToday,
                eIxneviaAnalytics.XFireUniqueUsersUsingChatPerWeek,
                eIxneviaAnalytics.XFireUniqueUsersUsingChatPerMonth,
                SettingsBL.StaticStats.UniqueChatSessionXFire);
            // Saves the stats settings after both counter calls have been started.
            SettingsBL.StaticStats.SaveAsync();
        }
    }
    /// <summary>
    /// All XFire accounts pass the same static default avatar to the base, and it is built once for
    /// the class.
    /// </summary>
    public class XFireAccount : PurplizerAccountBase
    {
        public XFireAccount(XFireService i_XFireService, string i_AccountID)
            : base(i_XFireService, i_AccountID, s_DefaultAvatar)
        {
        }

        /// <summary>
        /// One default avatar, loaded once and shared by all XFire accounts.
        /// </summary>
        private static ObjectModel.EfficientAvatar s_DefaultAvatar = new ObjectModel.EfficientAvatar(Properties.Resources.XfireDefaultAvatar);
    }

    public class XFireServiceModel : PurplizerServiceModelBase
    {
        /// <summary>
        /// Adds nothing to the base model. CreateNewPurplizerServiceModel returns it for this
        /// service.
        /// </summary>
        public XFireServiceModel(PurplizerServiceBase i_Service) : base(i_Service) { }
    }
}
