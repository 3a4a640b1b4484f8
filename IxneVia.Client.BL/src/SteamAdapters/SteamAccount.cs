/*
 * Represents one Steam contact as a chattable account, and every read or write of its state first
 * runs SteamService.CheckSync. SteamService supplies the raw fields when it builds the account. A
 * later snapshot of the same account is merged in through updateFromAccount, which goes through
 * the setters so only values that differ raise change notifications. Avatar hashes come in two
 * ways: setAvatarHash only stores a byte hash as text, while UpdateAvatarHash stores a string hash
 * and starts a download into this account's avatar object.
 */
using System;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Enums;
using System.ComponentModel;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.BaseAdapters;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Framework;
using SteamKit2;

namespace IxneVia.Client.BL.SteamAdapters
{
    public class SteamAccount : CSAccountAdapterBase, IChattable
    {
        private string m_DisplayName = null;
        private string m_MoodText;
        private string m_AvatarHash = null;
        /// <summary>
        /// Shared by all accounts. Each account builds its own EfficientAvatar from this one, and
        /// that per-account object is what downloads write into.
        /// </summary>
        private static EfficientAvatar s_DefaultAvatar = new EfficientAvatar(Properties.Resources.SteamDefaultAvatar);
        private eOnlineStatus m_OnlineStatus;

        /// <summary>
        /// Kept apart from m_AccountID, and nothing in this class sets it from the account ID.
        /// </summary>
        private string m_SteamID = null;

        private void CheckSync()
        {
            (m_CommunityService as SteamService).CheckSync();
        }

        /// <summary>
        /// Throws before copying anything if the two accounts have different account IDs. The
        /// avatar hash is applied last, so a changed hash starts a download only after the other
        /// fields are merged.
        /// </summary>
        internal void updateFromAccount(SteamAccount i_Source)
        {
            CheckSync();

            if (m_AccountID != i_Source.m_AccountID)
                throw new Exception("SteamAccount: Updating with wrong steam id");

            DisplayName = i_Source.DisplayName;
            OnlineStatus = i_Source.OnlineStatus;
            MoodText = i_Source.MoodText;
            UpdateAvatarHash(i_Source.m_AvatarHash);
        }

        /// <summary>
        /// Turns a raw hash into lowercase hex with the dashes removed, for example {0x0A, 0xFF}
        /// becomes "0aff". A null array, or one whose bytes are all zero, clears the hash. This
        /// method runs no sync check, raises no notification and starts no download.
        /// </summary>
        internal void setAvatarHash(byte[] i_AvatarHash)
        {
            if (i_AvatarHash == null)
            {
                m_AvatarHash = null;
                return;
            }

            bool isEmptyHash = true;
            for (int i = 0; i < i_AvatarHash.Length; ++i)
            {
                if (i_AvatarHash[i] != 0)
                {
                    isEmptyHash = false;
                }
            }

            if (!isEmptyHash)
            {
                m_AvatarHash = BitConverter.ToString(i_AvatarHash).Replace("-", "").ToLower();
            }
            else
            {
                m_AvatarHash = null;
            }
        }

        public SteamAccount(SteamService i_SteamService, string i_SteamID, string i_DisplayName, eOnlineStatus i_OneLineStatus, string i_AvatarHash, string i_MoodText)
            : base(i_SteamService)
        {
            m_AccountID = i_SteamID;
            m_DisplayName = i_DisplayName;
            m_OnlineStatus = i_OneLineStatus;

            m_Avatar = new EfficientAvatar(s_DefaultAvatar);

            // A non-empty mood for an account that is not offline is queued as a sync action
            // instead of being set here. That action also marks the account as in game.
            if (!String.IsNullOrEmpty(i_MoodText) && i_OneLineStatus != eOnlineStatus.SteamOffline)
            {
                i_SteamService.Actions.RegisterSyncAction(() => SetInGameMoodText(i_MoodText));
            }
            if (!String.IsNullOrEmpty(i_AvatarHash))
            {
                // Runs CheckSync and starts the avatar download when the hash is non-empty.
                UpdateAvatarHash(i_AvatarHash);
            }
        }

        /// <summary>
        /// The mood text is set first, then the status is forced to in game, and each setter raises
        /// its own change.
        /// </summary>
        internal void SetInGameMoodText(string i_MoodText)
        {
            CheckSync();

            MoodText = i_MoodText;
            OnlineStatus = eOnlineStatus.SteamIamInGame;
        }

        internal void setAccountID(string i_AccountID)
        {
            CheckSync();

            if (m_AccountID != i_AccountID)
            {
                m_AccountID = i_AccountID;
                OnPropertyChanged(new PropertyChangedEventArgs("AccountID"));
            }
        }

        public override object Key
        {
            get
            {
                CheckSync();
                return AccountID.ToString();
            }
        }

        public override string DisplayName
        {
            get
            {
                CheckSync();
                return m_DisplayName;
            }
            set
            {
                CheckSync();
                if (m_DisplayName != value)
                {
                    m_DisplayName = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("DisplayName"));
                }
            }
        }
        
        public override string MoodText
        {
            get
            {
                CheckSync();
                return m_MoodText;
            }
            set
            {
                CheckSync();
                if (m_MoodText != value)
                {
                    m_MoodText = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MoodText"));
                }
            }
        }

        public override IAvatar Avatar
        {
            get
            {
                return m_Avatar;
            }
        }

        internal void UpdateAvatarHash(string i_NewHash)
        {
            CheckSync();

            // A null or empty hash keeps the current one. A hash equal to the stored one does not
            // download again.
            if (m_AvatarHash != i_NewHash && !string.IsNullOrEmpty(i_NewHash))
            {
                m_AvatarHash = i_NewHash;
                (m_CommunityService as SteamService).downloadAvatar(new SteamID(AccountID), m_AvatarHash, m_Avatar);
            }
        }

        public override eOnlineStatus OnlineStatus
        {
            get
            {
                CheckSync();
                return m_OnlineStatus;
            }
            // A real change goes to the base OnlineStatusChanged instead of raising a property
            // notification here.
            protected set
            {
                CheckSync();
                if (m_OnlineStatus != value)
                {
                    m_OnlineStatus = value;

                    OnlineStatusChanged();
                }
            }
        }
        internal void SetOnlineStatus(eOnlineStatus i_OnlineStatus)
        {
            CheckSync();

            OnlineStatus = i_OnlineStatus;
        }

        #region IChattable

        IChatService IChattable.ChatService
        {
            get { return Service as IChatService; }
        }

        #endregion

        public string SteamID
        {
            get
            {
                CheckSync();
                return m_SteamID;
            }

            // Raises no property change.
            set
            {
                CheckSync();
                m_SteamID = value;
            }
        }
    }
}
