/*
 * Connects to Facebook chat as a Jabber network through the Purplizer layer, and through factory
 * overrides supplies the service's accounts, chat rooms, model and password setting. On connect, a
 * timer fetches avatars for online buddies who still show the default image. A tick with no
 * pending list schedules a sync action that collects those buddies. Each later tick fetches one
 * avatar, in list order, inside a sync action. When the index passes the end, the list is cleared
 * and the timer stops; a disconnect also stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.Framework;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.FacebookChatAdapters
{
    public class FacebookChatService : PurplizerServiceBase
    {
        /// <summary>
        /// Protocol ID handed to the base, which selects the Jabber network for this service.
        /// </summary>
        private const string k_PurplizerNetworkID = "prpl-jabber";
        /// <summary>
        /// Suffix on network usernames; GetNetworkUsername cuts off this many characters (18) from
        /// the end.
        /// </summary>
        private const string k_PurplizerNetworkUsernameSuffix = "@chat.facebook.com";
        private const string k_PurplizerNetworkServer = "chat.facebook.com";
        /// <summary>
        /// Kept as a string because it goes into the string-to-string connection details
        /// dictionary.
        /// </summary>
        private const string k_PurplizerNetworkPort = "5222";

        private ExtendedTimer m_AvatarFetchTimer;
        private BOCDictionary<ICSAccount> m_BuddiesToFetchAvatarFor;
        private int m_CurrentBuddyAvatarFetchIndex;

        static readonly ILogger s_Logger = LogHelper.GetLogger();

        public FacebookChatService(ISynchronizationContext i_SyncContext, PurplizerIOService i_PurplizerService)
            : base(i_SyncContext, i_PurplizerService, k_PurplizerNetworkID, k_PurplizerNetworkUsernameSuffix)
        {
            // Drives the avatar timer: a connect starts it and any other status stops it.
            Model.ConnectionStatusChanged += this.Model_ConnectionStatusChanged;
            this.IMServiceFeatures = eIMServiceFeatures.SupportsGroupChat | eIMServiceFeatures.SupportsBuddiesAvatars;
        }

        public override string GetNetworkUsername()
        {
            string username = base.GetNetworkUsername();
            username = username.Substring(0, username.Length - k_PurplizerNetworkUsernameSuffix.Length);
            return FacebookAdapters.FacebookService.GetIdOfUsername(username);
        }

        private void Model_ConnectionStatusChanged(object sender, EventArgs e)
        {
            if (this.Model.ConnectionStatus == eCSConnectionStatus.Connected)
            {
                // The timer is created on the first connect and reused after every reconnect.
                if (m_AvatarFetchTimer == null)
                {
                    this.m_AvatarFetchTimer = new ExtendedTimer()
                    {
                        IntervalMilli = 1000,
                        OnTimer = this.onTimer
                    };
                }
                // The first pass waits 60000 ms after connecting; after that, the 1000 ms interval
                // paces the ticks.
                this.m_AvatarFetchTimer.StartIn(60000);
            }
            else
            {
                if (m_AvatarFetchTimer != null)
                {
                    // Stops on any non-connected status; the list and the index are left as they
                    // are.
                    this.m_AvatarFetchTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Supplies the host and port that go with the protocol ID and username suffix.
        /// </summary>
        protected override Dictionary<string, string> GetAdditionalConnectionDetailsBlocking()
        {
            Dictionary<string, string> additionalConnectionDetails = new Dictionary<string, string>()
                {
                    { "host", k_PurplizerNetworkServer },
                    { "port", k_PurplizerNetworkPort }
                };
            return additionalConnectionDetails;
        }

        private void onTimer(object i_Sender, EventArgs i_Args)
        {
            // A null or empty list starts a build pass. If no buddy qualifies, the list stays
            // empty and every tick rescans the buddies.
            if (m_BuddiesToFetchAvatarFor == null ||
                m_BuddiesToFetchAvatarFor.Count() == 0)
            {
                m_BuddiesToFetchAvatarFor = new BOCDictionary<ICSAccount>();
                m_CurrentBuddyAvatarFetchIndex = 0;
                // The build runs as a sync action because OnlineStatus calls CheckSync.
                this.Actions.RegisterSyncAction(() =>
                {
                    foreach (ICSAccount account in this.Buddies)
                    {
                        // The result of the as-cast is dereferenced directly, so every buddy must
                        // be a PurplizerAccountBase.
                        if (account.OnlineStatus == eOnlineStatus.Online
                            && ((account as PurplizerAccountBase)).UsesDefaultAvatar)
                        {
                            this.m_BuddiesToFetchAvatarFor.Add(account);
                        }
                    }
                });
            }
            else
            {
                Actions.RegisterSyncAction(() =>
                {
                    // The index is reset when the list is rebuilt, and the list is emptied when a
                    // pass ends so the next start builds a fresh one.
                    if (m_CurrentBuddyAvatarFetchIndex >= m_BuddiesToFetchAvatarFor.Count)
                    {
                        m_BuddiesToFetchAvatarFor = new BOCDictionary<ICSAccount>();
                        m_CurrentBuddyAvatarFetchIndex = 0;
                        // The cycle stays stopped until the next Connected status calls StartIn
                        // again.
                        m_AvatarFetchTimer.Stop();
                        return;
                    }
                    // Picks the entry at the index in the dictionary's enumeration order, one
                    // buddy per tick.
                    ICSAccount account = m_BuddiesToFetchAvatarFor.ElementAt(m_CurrentBuddyAvatarFetchIndex);
                    this.m_CurrentBuddyAvatarFetchIndex++;
                    // Checked again because an avatar may have loaded since the list was built; a
                    // skipped entry still uses up a tick.
                    if ((account as PurplizerAccountBase).UsesDefaultAvatar)
                    {
                        s_Logger.LogVerbose("Get buddy avatar - " + account);
                        this.GetBuddyAvatar(account);
                    }
                });
            }
        }

        protected override SettingsProperty<string> getPasswordSettings()
        {
            // Points the base at the stored setting that holds this network's encrypted password.
            return SettingsBL.StaticAccounts.Credentials_FacebookEncryptedPassword;
        }

        /// <summary>
        /// Factory overrides that make the base produce Facebook-specific room, account and model
        /// objects.
        /// </summary>
        protected override PurplizerChatRoomBase CreateNewChatRoom(BOCDictionary<IChattable> i_Participants)
        {
            return new FacebookChatRoom(this, i_Participants);
        }

        protected override PurplizerAccountBase CreateNewPurplizerAccount(string i_AccountID)
        {
            return new FacebookChatAccount(this, i_AccountID);
        }

        protected override PurplizerServiceModelBase CreateNewPurplizerServiceModel()
        {
            return new FacebookChatServiceModel(this);
        }
    }
}
