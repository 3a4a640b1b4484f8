/*
 * A contact on a Purplizer-backed chat service, holding online status, mood, display name,
 * authorization flag and avatar. Each overridden property and _OMT method calls the service's
 * CheckSync first, so they must be used on the service's synchronized context. Changes raise
 * PropertyChanged: mood and authorization only when the value differs, display name on every set.
 * The avatar starts as the default and UsesDefaultAvatar becomes false once a non-empty file
 * loads. The avatar-fetch cycle reads that flag to decide whom to fetch.
 */
using System;
using IxneVia.BL.Interfaces.ObjectModel;
using System.ComponentModel;
using IxneVia.BL.Interfaces.Enums;
using System.Windows.Threading;
using IxneVia.Client.BL.Framework;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.BaseAdapters;
using System.Runtime.CompilerServices;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.ObjectModel;

namespace IxneVia.Client.BL.PurplizerAdapters
{
    public class PurplizerAccountBase : CSAccountAdapterBase, IChattable
    {
        static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// A typed reference, so CheckSync can be called without casting Service.
        /// </summary>
        private PurplizerServiceBase m_PurplizerServiceBase;

        /// <summary>
        /// The contact starts offline until the service sets a status through SetOnlineStatus_OMT.
        /// </summary>
        private eOnlineStatus m_OnlineStatus = eOnlineStatus.Offline;
        private string m_MoodText;
        private string m_DisplayName;
        private bool m_PendingAuthorization;
        /// <summary>
        /// Explicit interface member that returns Service as IChatService, which is null if the
        /// service doesn't implement it.
        /// </summary>
        IChatService IChattable.ChatService
        {
            get { return Service as IChatService; }
        }

        public PurplizerAccountBase(PurplizerServiceBase i_PurplizerServiceBase, string i_AccountID, IAvatar i_DefaultAvatar)
            : base(i_PurplizerServiceBase)
        {
            this.m_AccountID = i_AccountID;
            m_PurplizerServiceBase = i_PurplizerServiceBase;
            // The default must be an EfficientAvatar or the cast throws. A new object per account
            // means LoadFromStream acts on this account's avatar, not on the shared default.
            this.m_Avatar = new EfficientAvatar((EfficientAvatar)i_DefaultAvatar);
            this.UsesDefaultAvatar = true;
        }

        public override string MoodText
        {
            get
            {
                (this.Service as PurplizerServiceBase).CheckSync();
                return this.m_MoodText;
            }
            set
            {
                (this.Service as PurplizerServiceBase).CheckSync();
                // The equality check suppresses notifications for unchanged values.
                if (this.m_MoodText != value)
                {
                    this.m_MoodText = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MoodText"));
                }
            }
        }

        public override eOnlineStatus OnlineStatus
        {
            get
            {
                m_PurplizerServiceBase.CheckSync();
                return this.m_OnlineStatus;
            }
        }

        /// <summary>
        /// OnlineStatus has no setter, so status changes come only through here. The field is
        /// assigned before OnlineStatusChanged runs.
        /// </summary>
        public void SetOnlineStatus_OMT(eOnlineStatus i_NewStatus)
        {
            m_PurplizerServiceBase.CheckSync();
            m_OnlineStatus = i_NewStatus;
            OnlineStatusChanged();
        }

        public override string DisplayName
        {
            get
            {
                m_PurplizerServiceBase.CheckSync();
                return this.m_DisplayName;
            }
            set
            {
                m_PurplizerServiceBase.CheckSync();
                // There is no equality check, so setting the same name still raises
                // PropertyChanged.
                this.m_DisplayName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DisplayName"));
            }
        }

        public override bool PendingAuthorization
        {
            get
            {
                (this.Service as PurplizerServiceBase).CheckSync();
                return this.m_PendingAuthorization;
            }
            set
            {
                (this.Service as PurplizerServiceBase).CheckSync();
                if (this.m_PendingAuthorization != value)
                {
                    this.m_PendingAuthorization = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("PendingAuthorization"));
                }
            }
        }

        /// <summary>
        /// A plain auto-property with no sync check and no change notification.
        /// </summary>
        public bool UsesDefaultAvatar { get; set; }

        internal void SetAvatarPath_OMT(string i_AvatarPath)
        {
            m_PurplizerServiceBase.CheckSync();
            // The success result is ignored: a missing, empty or unreadable file leaves the avatar
            // and UsesDefaultAvatar unchanged.
            tryLoadingAvatarFromFile(i_AvatarPath);
        }

        private bool tryLoadingAvatarFromFile(string i_AvatarPath)
        {
            bool loadSuccessful = false;
            if (File.Exists(i_AvatarPath))
            {
                try
                {
                    FileInfo FI = new FileInfo(i_AvatarPath);
                    // A zero-length file is skipped and the current avatar is kept.
                    if (FI.Length > 0)
                    {
                        using (FileStream AvatarFileStream = File.OpenRead(i_AvatarPath))
                        {
                            this.m_Avatar.LoadFromStream(AvatarFileStream);
                        }

                        // The flag and the notification are set only after LoadFromStream returns
                        // without throwing.
                        loadSuccessful = true;
                        this.UsesDefaultAvatar = false;
                        OnPropertyChanged(new PropertyChangedEventArgs("Avatar"));
                    }
                }
                catch (Exception ex)
                {
                    // Any load or IO exception is logged and swallowed, and the method returns
                    // false.
                    s_Logger.HandleCatch(ex, "Failed to load avatar file", false);
                }
            }
            return loadSuccessful;
        }
    }
}
