using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using System.IO;
using System.ComponentModel;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.BaseAdapters;
using IxneVia.BL.Interfaces;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Utils;
using SKYPE4COMLib;
using System.Windows;

namespace IxneVia.Client.BL.SkypeAdapters
{
    /// <summary>
    /// Contact adapter for one Skype user. Nearly every member calls SkypeService.CheckSync before
    /// touching state, so access is expected on the service's sync context.
    /// </summary>
    public class SkypeAccount : CSAccountAdapterBase, IChattable, IVideoCallable, ICallable
    {
        internal string m_SkypeUser = null;
        private string m_DisplayName = null;
        private eOnlineStatus m_OnlineStatus;
        private string m_MoodText;
        private bool m_FirstTimeGetAvatar = true;

        #region Skype Avatar

        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// These are built once per process from packed resources and shared. Each instance gets
        /// its own copy of one of them in the constructor, so loading a real avatar never
        /// overwrites the shared default.
        /// </summary>
        private static readonly EfficientAvatar s_DefaultMaleAvatar    = createDefaultAvatar(TUserSex.usexMale);
        private static readonly EfficientAvatar s_DefaultFemaleAvatar  = createDefaultAvatar(TUserSex.usexFemale);
        private static readonly EfficientAvatar s_DefaultUnknownAvatar = createDefaultAvatar(TUserSex.usexUnknown);

        #endregion

        #region Constructors

        public SkypeAccount(SkypeService i_SkypeService, string i_SkypeUser) : base(i_SkypeService)
        {
            m_AccountID = i_SkypeUser;
            m_SkypeUser = i_SkypeUser;
            // Sex has not been assigned at this point, so this always picks the avatar for the
            // default value of TUserSex, not one based on the real sex.
            m_Avatar = new EfficientAvatar(getDefaultAvatar());
        }       

        ~SkypeAccount()
        {
        }

        #endregion

        #region Properties
        private SkypeService SkypeService
        {
            get { return m_CommunityService as SkypeService;}
        }
        
        public override string AccountID
        {
            get
            {
                SkypeService.CheckSync();

                return m_AccountID;
            }
        }
        
        public override string DisplayName
        {
            get
            {
                SkypeService.CheckSync();

                // The display name falls back to the account ID and is cached once it is read.
                // Later changes arrive only through the setter.
                if (m_DisplayName == null)
                {
                    try
                    {                        
                        m_DisplayName = m_AccountID;                        
                    }
                    catch (Exception e)
                    {
                        s_Logger.HandleCatch(e, "Failed to get display name");
                    }
                }

                return m_DisplayName;

            }
            set
            {
                SkypeService.CheckSync();

                if (m_DisplayName != value)
                {
                    m_DisplayName = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("DisplayName"));
                }
            }
        }

        public override eOnlineStatus OnlineStatus
        {
            get 
            {
                SkypeService.CheckSync();
                // Unknown is reported as SkypeOffline, so callers never see Unknown from this
                // getter. The field is also overwritten, which means ChangeOnlineStatus(Unknown)
                // afterwards raises a change.
                if (m_OnlineStatus == eOnlineStatus.Unknown)
                    m_OnlineStatus = eOnlineStatus.SkypeOffline;

                return m_OnlineStatus;
            }
        }

        public override void OnlineStatusChanged()
        {
            SkypeService.CheckSync();

            base.OnlineStatusChanged();

            // The contact is removed and added again so the buddy list places it in the group for
            // its new status. The logged-in user is excluded so it stays in its own group.
            if ((Service as SkypeService).SkypeModel.LoggedInUser.AccountID != AccountID)    //don't move self into new group
            {
                (Service as SkypeService).Buddies.Remove(this);              //it need to be removed and added because this causes the group to change
                (Service as SkypeService).Buddies.Add(this);
            }
        }

        internal void ChangeOnlineStatus(eOnlineStatus i_OnlineStatus)
        {
            SkypeService.CheckSync();

            if (i_OnlineStatus != m_OnlineStatus)
            {
                m_OnlineStatus = i_OnlineStatus;
                OnPropertyChanged(new PropertyChangedEventArgs("OnlineStatus"));
            }
        }

        public override string MoodText
        {
            get 
            {
                SkypeService.CheckSync();

                // If the text is empty, the getter returns the current value at once and asks the
                // service for it asynchronously. The fetched text arrives later through
                // SetMoodTextFromService, which raises MoodText changed.
                if (string.IsNullOrEmpty(m_MoodText))
                {
                    //try to get it from the service
                    (Service as SkypeService).GetMoodTextForUserAsync(this);
                }

                return m_MoodText;
            }
            set
            {
                SkypeService.CheckSync();

                if (m_MoodText != value)
                {
                    m_MoodText = value;
                    // This reads back through the getter after the field is set. A null value
                    // is pushed as an empty string.
                    SetMoodTextInSkype((MoodText ?? string.Empty).Trim());
                    OnPropertyChanged(new PropertyChangedEventArgs("MoodText"));
                }
            }
        }

        public void SetMoodTextFromService(string i_newMoodTextFromService)
        {
            SkypeService.CheckSync();

            m_MoodText = i_newMoodTextFromService;

            //this method supports the retrieval of the mood text property, so we call property changed
            OnPropertyChanged(new PropertyChangedEventArgs("MoodText")); 
        }

        /// <summary>
        /// This only stores the value. It does not push to Skype or raise PropertyChanged, so
        /// bindings keep showing the old text until something else raises the event.
        /// </summary>
        public void SetMoodTextWithoutPropertyChanged(string i_newMoodTextFromUI)
        {
            // we dont want to set the mood text in Skype because this method is trigger by the service when the mood text changed in skype
            // we don't want to override the displayed text if we still parsing the titles coming for a specific play control.
            m_MoodText = i_newMoodTextFromUI;
        }

        public void SetMoodTextSuffix()
        {
            SkypeService.CheckSync();

            if (SkypeService.IsSetToPromoteIxnevia())
            {
                string orignalMessageAfterTranslate = m_MoodText;

                //we add suffix only if we need to or if user didn't give us a message
                string newMessageWithSuffix = MoodTextHelper.ConvertToUsingIxneviaMoodText(MoodTextHelper.GetCleanMoodTextWithoutSuffixes(orignalMessageAfterTranslate));

                // The text is pushed only when it is non-empty and differs from the suffixed form.
                // This avoids a redundant write when the suffix is already present.
                if (!string.IsNullOrEmpty(orignalMessageAfterTranslate) && !orignalMessageAfterTranslate.Equals(newMessageWithSuffix))
                {
                    SetMoodTextInSkype(newMessageWithSuffix);
                }
            }
        }

        public void UnSetMoodTextSuffix()
        {
            SkypeService.CheckSync();
            // Nothing is pushed for an empty mood text. Any exception while stripping or setting
            // is logged and swallowed.
            if (null != m_SkypeUser && !string.IsNullOrEmpty(m_MoodText))
            {
                try
                {
                    //get the mood text without suffix (ignore random suffix, ixnevia suffix or game suffix)
                    string orignalMessageAfterTranslate = m_MoodText;

                    string cleanMoodTextWithoutSuffixes = MoodTextHelper.GetCleanMoodTextWithoutSuffixes(orignalMessageAfterTranslate);

                    //if there is a suffix we set the mood text to be the message without suffix in skype
                    SetMoodTextInSkype(cleanMoodTextWithoutSuffixes);

                }
                catch (Exception e)
                {
                    s_Logger.HandleCatch(e, "");
                }

            }
        }
        
        public void SetMoodTextInSkype(string i_MoodText)
        {
            SkypeService.CheckSync();

            string finalMoodText = i_MoodText;

            // if we have a string and if we want to promote ixnevia
            if (!string.IsNullOrEmpty(finalMoodText) && SkypeService.IsSetToPromoteIxnevia())
            {   //if the new mood text doesnt have a suffix and we want to promote ixnevia we will add it ourselves
                // Suffixes are stripped before the promotion suffix is added, so repeated calls do
                // not stack suffixes.
                finalMoodText = MoodTextHelper.ConvertToUsingIxneviaMoodText(MoodTextHelper.GetCleanMoodTextWithoutSuffixes(finalMoodText));
            }
            //else (mood text is empty or user doesn't want to promote ixnevia) - we will pass the string as is
            
            (Service as SkypeService).SetMoodText_OMT(finalMoodText);

        }
        
        public override string ReceivedAuthRequest
        {
            get
            {
                return null;
            }
        }

        public override eBuddyStatus BuddyStatus
        {
            get
            {
                return eBuddyStatus.Accepted;
            }
            set
            {
            }
        }

        #endregion

        #region ICallable

        #region Voice

        public event EventHandler VoiceCallStatusChanged;

        /// <summary>
        /// Raises the VoiceCallStatusChanged event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected virtual void OnVoiceCallStatusChanged(EventArgs e)
        {
            if (VoiceCallStatusChanged != null)
                VoiceCallStatusChanged(this, EventArgs.Empty);
        }
        
        IVoiceCallService ICallable.VoiceCallService { get { return Service as IVoiceCallService; } }
        #endregion

        eVoiceCallStatus m_VoiceCallStatus;
        /// <summary>
        /// Gets or sets the voice call status
        /// </summary>
        public eVoiceCallStatus VoiceCallStatus
        {
            get
            {
                return m_VoiceCallStatus;
            }
            set
            {
                if (m_VoiceCallStatus != value)
                {
                    m_VoiceCallStatus = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("VoiceCallStatus"));
                    OnVoiceCallStatusChanged(EventArgs.Empty);
                }
            }
        }

        eCallableStatuses m_StatusInConference;
        public eCallableStatuses StatusInConference
        {
            get
            {
                return m_StatusInConference;
            }
            set
            {
                if (m_StatusInConference != value)
                {
                    m_StatusInConference = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("StatusInConference"));
                }
            }
        }

        #endregion

        #region IChattable

        IChatService IChattable.ChatService
        {
            get { return Service as IChatService; }
        }

        #endregion

        #region Avatar

        private static EfficientAvatar createDefaultAvatar(TUserSex i_UserSex)
        {
            string fileName = "Male";
            switch (i_UserSex)
            {
                case TUserSex.usexUnknown:
                    fileName = "Unknown";
                    break;
                case TUserSex.usexMale:
                    fileName = "Male";
                    break;
                case TUserSex.usexFemale:
                    fileName = "Female";
                    break;
            }

            // The path is a WPF pack URI into the IxneVia.Client.Core assembly. Resolving it needs
            // a running Application, and this runs in the static initializer, so a missing
            // resource fails type initialization.
            string avatarFilePath = string.Format("pack://application:,,,/IxneVia.Client.Core;component/Resources/Images/Skype/SkypeDefaultAvatar_{0}.png", fileName);
            Stream avatarStream = Application.GetResourceStream(new Uri(avatarFilePath)).Stream;
            using (avatarStream)
            {
                return new EfficientAvatar(avatarStream);
            }
        }

        private EfficientAvatar getDefaultAvatar()
        {
            switch (Sex)
            {
                case TUserSex.usexUnknown:
                    return s_DefaultUnknownAvatar;
                case TUserSex.usexMale:
                    return s_DefaultMaleAvatar;
                case TUserSex.usexFemale:
                    return s_DefaultFemaleAvatar;
                default:                    
                    return s_DefaultUnknownAvatar;
            }
        }

        public override IAvatar Avatar
        {
            get
            {
                // The flag is cleared only after a successful file load. Until then, every read
                // retries the file and asks the service again, with one AvatarReceived handler.
                if (m_FirstTimeGetAvatar)
                    getSkypeAvatar();
                return m_Avatar;
            }
        }

        public TUserSex Sex
        {
            get;set;
        }

        /// <summary>
        /// Builds the avatar file full path.
        /// </summary>
        internal string AvatarFullPath()
        {
            // The cache file name is the account ID plus ".bmp". For example, ID "bob" gives
            // "<cache folder>\bob.bmp".
            string path = Path.Combine(SettingsManager.IxneviaAvatarCacheFolder, "{0}.bmp");
            return String.Format(path, m_AccountID);
        }
        
        private bool tryLoadingAvatarFromFile()
        {
            bool avatarLoaded = false;
            string avatarFilePath = AvatarFullPath();
            if (File.Exists(avatarFilePath))
            {
                try
                {
                    FileInfo fileinfo = new FileInfo(avatarFilePath);
                    // A zero-length file counts as not cached, since a download may have created
                    // the file before writing to it.
                    if (fileinfo.Length > 0)
                    {
                        using (FileStream fs = File.OpenRead(avatarFilePath))
                        {
                            m_Avatar.LoadFromStream(fs);
                        }

                        m_FirstTimeGetAvatar = false;
                        avatarLoaded = true;

                        OnPropertyChanged(new PropertyChangedEventArgs("Avatar"));
                    }
                }
                catch (Exception e)
                {
                    s_Logger.HandleCatch(e, "Failed to load avatar file");
                }
            }
            return avatarLoaded;
        }

        private void getSkypeAvatar()
        {
            if (!tryLoadingAvatarFromFile())
            {           // Fetch it from Skype only if it cannot be loaded from file.

                //ensure the avatar file folder is present
                string dir = Path.GetDirectoryName(AvatarFullPath());
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                //try to get it from the service
                SkypeService.AvatarReceived -= onAvatarReceived;
                SkypeService.AvatarReceived += onAvatarReceived;
                // The service writes the image to this path and then raises AvatarReceived. The
                // handler reloads from the file.
                SkypeService.GetAvatar_OMT(AccountID, AvatarFullPath());

            }

        }

        /// <summary>
        /// The Skype service singnals here when a new avatar arrives. If it refers
        /// to current instance, reload the avatart form file
        /// </summary>
        public void onAvatarReceived(object sender, EventArgs args)
        {
            // AvatarReceived is shared by all contacts, so every subscribed instance tries its own
            // file. Each instance unsubscribes only once its file loads.
            if (tryLoadingAvatarFromFile())
            {
                //unsubscribe from the event since we have the avatar
                SkypeService.AvatarReceived -= onAvatarReceived;
            }
        }

        #endregion

        #region IVideoCallable

        public IVideoCallService VideoService
        {
            get { return Service as IVideoCallService; }
        }

        public eWebCamStatuses WebCamStatuses
        {
            get
            {
                return eWebCamStatuses.None;
            }
        }
        #endregion
    }
}
