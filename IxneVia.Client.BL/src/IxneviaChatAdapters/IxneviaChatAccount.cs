/*
 * Models one chat contact: profile fields, presence and what the contact is playing or streaming,
 * with change notification for data binding. Most of that state comes from the mood text. When the
 * UseNewMoodText system parameter is on, the MoodText setter parses the text as a JSON payload and
 * runs the update helpers in a fixed order, all writing the shared m_MoodText field. Changes to
 * playing or streaming state are reported to the owning IxneviaChatService. Nearly every accessor
 * calls Service.CheckSync first, and the setters raise PropertyChanged only when the value
 * actually changes.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.BL.IxneviaChatAdapters
{
    public class IxneviaChatAccount : PurplizerAdapters.PurplizerAccountBase, IChattable, ICSAccount, INotifyPropertyChanged
    {
        /// <summary>
        /// Cache for the account ID with the network suffix removed; filled lazily by
        /// IxneviaAccountID.
        /// </summary>
        private string m_IxneviaAccountID;
        /// <summary>
        /// Set from the payload's PlayedGameID by updateCurrentlyPlayingGame, which writes this
        /// field directly, so no PlayingGameID notification is raised on that path.
        /// </summary>
        private System.Nullable<System.Int32> m_PlayingGameID;
        private System.Nullable<System.DateTime> m_StartPlayTime;
        /// <summary>
        /// Text shown for the mood; besides the raw or payload text it may be replaced by "Playing
        /// &lt;title&gt;" or "Streaming &lt;title&gt;".
        /// </summary>
        private System.String m_MoodText;
        private System.String m_NickName;
        private System.String m_FirstName;
        private System.String m_LastName;
        private System.Int32 m_Gender;
        private System.String m_Country;
        private System.Int64 m_BirthdayInMilliseconds;
        private System.Boolean m_IsTeamSpeakInstalled;
        private System.Boolean m_CurrentlyPlaying;
        private System.Boolean m_CurrentlyStreaming;
        /// <summary>
        /// Rebuilt each time a valid Twitch payload with a title arrives.
        /// </summary>
        private StreamingInfo m_CurrentlyStreamingInfo;

        /// <summary>
        /// Passes the shared static default avatar to the base; all other fields start at their
        /// type defaults.
        /// </summary>
        public IxneviaChatAccount(IxneviaChatService i_IxneviaChatService, string i_AccountID) : base(i_IxneviaChatService, i_AccountID, s_DefaultAvatar)
        {
 
        }

        /// <summary>
        /// Going offline clears playing and streaming first; their setters then send the stopped
        /// notifications to the service before the base handler runs.
        /// </summary>
        public override void OnlineStatusChanged()
        {
            if (this.OnlineStatus == eOnlineStatus.Offline)
            {
                this.CurrentlyPlaying = false;
                CurrentlyStreaming = false;

            }
            base.OnlineStatusChanged();
        }

        /// <summary>
        /// Falls back to the suffix-stripped account ID when no nickname is set, so a contact
        /// always shows an identifier.
        /// </summary>
        public override string DisplayName
        {
           get
            {
                Service.CheckSync();
                if(!string.IsNullOrEmpty(this.NickName))
                {
                    return this.NickName;
                }
                return this.IxneviaAccountID;
            }
            // NickName's own setter already raises both events when the value changes; the two
            // calls here raise them again even when it didn't.
            set
            {
                Service.CheckSync();
                this.NickName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("NickName"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("DisplayName"));
            }
        }

        public string IxneviaAccountID
        {
            get
            {
                if (string.IsNullOrEmpty(m_IxneviaAccountID))
                {
                    m_IxneviaAccountID = AccountID;
                    if (m_IxneviaAccountID.EndsWith((Service as PurplizerServiceBase).PurplizerNetworkUsernameSuffix))
                    {
                        m_IxneviaAccountID = m_IxneviaAccountID.Substring(0, AccountID.Length - (Service as PurplizerServiceBase).PurplizerNetworkUsernameSuffix.Length);
                    }
                }
                
                return (m_IxneviaAccountID);
            }
        }

        public int? PlayingGameID
        {
            get { return m_PlayingGameID; }
            // Private setter; it raises PlayingGameID only on a real change.
            private set
            {
                if (m_PlayingGameID != value)
                {
                    m_PlayingGameID = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("PlayingGameID"));
                }
            }
        }

        public System.DateTime? StartPlayTime
        {
            get => m_StartPlayTime;
            private set
            {
                if (m_StartPlayTime != value)
                {
                    m_StartPlayTime = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("StartPlayTime"));
                }

            }
        }

        /// <summary>
        /// The getter returns the derived text, which can differ from the last value set when a
        /// payload was parsed.
        /// </summary>
        public override string MoodText
        {
            get
            {
                Service.CheckSync();
                return m_MoodText;
            }
            set
            {
                // Assigning the current text again is a no-op, so the parsing and notifications
                // below run only for new text.
                if (m_MoodText == value)
                {
                    return;
                }
                Service.CheckSync();
                // The system parameter chooses between payload parsing and plain-text handling.
                bool bJson = LoginSession.Instance.GetSystemParam(eSystemParamTypeBool.UseNewMoodText, true);
                if (bJson)
                {
                    JavaScriptObject payload = null;
                    try
                    {
                        // && binds tighter than ||, so the text counts as JSON when it is wrapped
                        // in either {} or []. An empty or null value makes the index access throw,
                        // and the catch below then stores it as plain text.
                        if(value[0] == '{' && value[value.Length-1] == '}' || value[0] == '[' && value[value.Length -1] == ']')
                        {

                            // An array or other non-object JSON fails this cast and also falls
                            // into the catch, leaving payload null.
                            payload = (JavaScriptObject)JavaScriptConvert.DeserializeObject(value);
                            UpdateMoodText(payload);
                            OnPropertyChanged(new PropertyChangedEventArgs("MoodText"));
                        }
                        
                    }
                    catch(Exception ex)
                    {
                        // On a parse failure the raw text is kept, so the contact still shows
                        // something.
                        s_Logger.LogWarning("Unable to parse mood text correctly: " + value + ", " + ex.Message);
                        m_MoodText = value;
                        OnPropertyChanged(new PropertyChangedEventArgs("MoodText"));
                    }
                    // The steps run in this order for a reason. updateCurrentlyPlayingGame
                    // supplies the GameInfo the later steps use. Its "Playing <title>" text can
                    // then be overwritten by updateCurrentlyStreamingGame's "Streaming" text, so
                    // streaming takes precedence over playing, and playing over the payload's own
                    // MoodText. A throw in any step skips the steps after it.
                    if (payload != null)
                    {
                        try
                        {
                            GameInfo currentlyPlayedGame = updateCurrentlyPlayingGame(payload);
                            updateStartPlayTime(payload, currentlyPlayedGame);
                            updateTeamspeakState(payload);
                            updateCurrentlyStreamingGame(payload, currentlyPlayedGame);

                            OnPropertyChanged(new PropertyChangedEventArgs("MoodText"));
                        }
                        catch (Exception ex)
                        {
                            s_Logger.HandleCatch(ex, "Unable to use parsed mood text");
                        }
                    }
                    else
                    {
                        // Text that isn't wrapped in braces or brackets, or that failed to parse,
                        // is stored as is.
                        m_MoodText = value;
                        OnPropertyChanged(new PropertyChangedEventArgs("MoodText"));
                        return;
                    }
                }
                else
                {
                    // Plain-text mode stores the text unchanged.
                    m_MoodText = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MoodText"));
                    if (this.Service.Model != null
                        && this.Service.Model.LoggedInUser != null
                        && this.AccountID != this.Service.Model.LoggedInUser.AccountID)
                    {
                        string playingPrefix = "Playing {0}".Replace("{0}", "").Trim();
                        if (m_MoodText.StartsWith(playingPrefix))
                        {
                            string gameTitle = string.Empty;
                            try
                            {
                                int beginIndex = playingPrefix.Length + 1;
                                int length = m_MoodText.Length - playingPrefix.Length - 1;
                                gameTitle = m_MoodText.Substring(beginIndex, length).Trim();
                            }
                            catch(Exception ex)
                            {
                                s_Logger.HandleCatch(ex, "Unable to parse started playing game name");
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// A payload without a MoodText key sets the text to empty, not null.
        /// </summary>
        private void UpdateMoodText(JavaScriptObject moodTextPayload)
        {
            if (moodTextPayload != null && moodTextPayload.ContainsKey("MoodText"))
            {
                m_MoodText = Convert.ToString(moodTextPayload["MoodText"]);
            }
            else
            {
                m_MoodText = "";
            }
            
        }

        private void updateCurrentlyStreamingGame(JavaScriptObject moodTextPayload, GameInfo currentlyPlayedGame)
        {


            if (moodTextPayload == null)
            {
                CurrentlyStreaming = false;
                return;
            }
            object streamingInfoValue;
            moodTextPayload.TryGetValue("StreamingInfo", out streamingInfoValue);

            JavaScriptObject streamingInfo = streamingInfoValue as JavaScriptObject;
            if (streamingInfo == null)
            {
                CurrentlyStreaming = false;
                return;
            }
            object value;
            string title = null;
            string service = null;
            Uri uri = null;
            bool streaming_desktop=false;
            if (streamingInfo.TryGetValue("URL", out value) && value != null)
            {
                // A malformed URL throws UriFormatException here; the caller's catch logs it, and
                // the streaming state stays unchanged.
                uri = new Uri((string)value);
            }
            if (streamingInfo.TryGetValue("StreamTitle", out value) && value != null)
            {
                title = (string)value;
            }
            if (streamingInfo.TryGetValue("Service", out value) && value != null)
            {
                service = (string)value;
            }
            if (streamingInfo.TryGetValue("StreamingDesktop", out value) && value != null)
            {
                // A direct cast, so the deserialized value must already be a boolean.
                streaming_desktop = (bool)value;
            }
            if (service == null || !service.Equals("Twitch", StringComparison.OrdinalIgnoreCase) || uri == null || uri.Host != "www.twitch.tv")
            {
                CurrentlyStreaming = false;
                return;
            }
            // With no title, a valid Twitch payload leaves the streaming state as it was.
            if (title != null)
            {
                string gameTitle = string.Empty;
                m_MoodText = "Streaming";
                // When the whole desktop is streamed, the game title is left out, so the text is
                // just "Streaming".
                if(currentlyPlayedGame!=null && !streaming_desktop)
                { 
                    gameTitle = currentlyPlayedGame.GameTitle;
                    m_MoodText = m_MoodText + " " + gameTitle;
                }
                // A new object each call; the property compares references, so
                // CurrentlyStreamingInfo is raised every time.
                CurrentlyStreamingInfo = new StreamingInfo(title,uri.ToString(), service);
                // The started-streaming notification fires only on the transition from not
                // streaming to streaming, so repeated payloads for the same stream don't repeat
                // it.
                if (!CurrentlyStreaming)
                {
                    this.CurrentlyStreaming = true;
                    (base.Service as IxneviaChatService).UpdateFriendStartedStreaming(this,gameTitle,title,uri,service);
                }
            }


        }


        /// <summary>
        /// Returns the first GameInfo for the payload's game ID, or null. An ID with no matching
        /// info keeps m_PlayingGameID but sets CurrentlyPlaying to false. A payload without
        /// PlayedGameID clears both.
        /// </summary>
        private GameInfo updateCurrentlyPlayingGame(JavaScriptObject moodTextPayload)
        {
            GameInfo game = null;
            if (moodTextPayload != null 
                && moodTextPayload.ContainsKey("PlayedGameID"))
            {
                m_PlayingGameID = Convert.ToInt32(moodTextPayload["PlayedGameID"]);
                IList<GameInfo> infos = LoginSession.Instance.GamesManager.GetGameInfosClassID(m_PlayingGameID.Value);
                if (infos.Count > 0)
                {                    
                    game = infos.First();
                    m_MoodText = "Playing " + game.GameTitle;
                    // The setter notifies the service only on the stop transition; the start
                    // notification comes from updateStartPlayTime.
                    CurrentlyPlaying = true;
                }
                else
                {
                    CurrentlyPlaying = false;
                }
            }
            else
            {
                m_PlayingGameID = null;
                CurrentlyPlaying = false;
            }
            return game;
        }

        /// <summary>
        /// Reports "started playing" only for recent starts: the payload has no non-null
        /// StreamingInfo, the game is known, and the start time is less than 15 seconds behind
        /// server time. For example, a start 10 seconds before ServerNowDateTime notifies, and one
        /// 20 seconds before does not. A missing StartPlayTime clears the property through its
        /// setter.
        /// </summary>
        private void updateStartPlayTime(JavaScriptObject moodTextPayload, GameInfo currentlyPlayedGame)
        {
            if (moodTextPayload != null && moodTextPayload.ContainsKey("StartPlayTime"))
            {
                // A direct cast, so the deserialized value must already be a DateTime, or the
                // caller's catch takes over. The field is written directly, so no StartPlayTime
                // notification is raised here.
                m_StartPlayTime = (DateTime)moodTextPayload["StartPlayTime"];
                // Streaming takes over from playing, so a friend who is both streaming and playing
                // gets only the streaming notification.
                bool streamingInfoIfPossible = moodTextPayload.ContainsKey("StreamingInfo") && moodTextPayload["StreamingInfo"]!=null;
                if (!streamingInfoIfPossible && currentlyPlayedGame != null && ( LoginSession.Instance.IxneviaService.ServerNowDateTime - m_StartPlayTime) < TimeSpan.FromSeconds(15))
                {
                    (Service as IxneviaChatService).UpdateFriendStartedPlaying(this, currentlyPlayedGame.GameTitle);
                }
            }
            else
            {
                StartPlayTime = null;
            }
        }

        /// <summary>
        /// A present, non-empty TSState sets the flag. A present but empty one leaves it unchanged,
        /// and an absent key clears it.
        /// </summary>
        private void updateTeamspeakState(JavaScriptObject moodTextPayload)
        {
            if (moodTextPayload != null && moodTextPayload.ContainsKey("TSState"))
            {
                // A null TSState value throws here, and the caller's catch logs it.
                string state = moodTextPayload["TSState"].ToString();
                if (!string.IsNullOrEmpty(state))
                {
                    IsTeamSpeakInstalled = true;
                }
            }
            else
            {
                IsTeamSpeakInstalled = false;
            }
        }

        public System.String NickName
        {
            get
            {
                Service.CheckSync();
                return m_NickName;
            }
            set
            {
                Service.CheckSync();
                if (this.m_NickName != value)
                {
                    this.m_NickName = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("NickName"));
                    this.OnPropertyChanged(new PropertyChangedEventArgs("DisplayName"));
                }
            }
        }

        public System.String FirstName
        {
            get
            {
                Service.CheckSync();
                return m_FirstName;
            }
            set
            {
                Service.CheckSync();
                if (this.m_FirstName != value)
                {
                    this.m_FirstName = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("FirstName"));
                    this.OnPropertyChanged(new PropertyChangedEventArgs("FullName"));
                    this.OnPropertyChanged(new PropertyChangedEventArgs("DisplayName"));
                }
            }
        }

        public System.String LastName
        {
            get
            {
                Service.CheckSync();
                return m_LastName;
            }
            set
            {
                Service.CheckSync();
                if (this.m_LastName != value)
                {
                    this.m_LastName = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("LastName"));
                    this.OnPropertyChanged(new PropertyChangedEventArgs("FullName"));
                    this.OnPropertyChanged(new PropertyChangedEventArgs("DisplayName"));
                }
            }
        }

        /// <summary>
        /// Reads through the checked getters; a null part formats as empty, so only a first name
        /// "Ann" gives "Ann " with a trailing space.
        /// </summary>
        public System.String FullName
        {
            get
            {
                return string.Format("{0} {1}", this.FirstName, this.LastName);
            }
        }

        public System.Int32 Gender
        {
            get
            {
                Service.CheckSync();
                return m_Gender;
            }
            set
            {
                Service.CheckSync();
                if (this.m_Gender != value)
                {
                    this.m_Gender = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("Gender"));
                }
            }
        }

        public System.String Country
        {
            get
            {
                Service.CheckSync();
				return m_Country;
            }
            set
            {
                Service.CheckSync();
				if (this.m_Country != value)
                {
                    this.m_Country = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("Country"));
                }
            }
        }

        public System.Int64 BirthdayInMilliseconds
        {
            get
            {
                Service.CheckSync();
				return m_BirthdayInMilliseconds;
            }
            set
            {
                Service.CheckSync();
				if (this.m_BirthdayInMilliseconds != value)
                {
                    this.m_BirthdayInMilliseconds = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("BirthdayInMilliseconds"));
                }
            }
        }

        public System.Boolean IsTeamSpeakInstalled
        {
            get
            {
                Service.CheckSync();
                return m_IsTeamSpeakInstalled;
            }
            set
            {
                Service.CheckSync();
                if (this.m_IsTeamSpeakInstalled != value)
                {
                    this.m_IsTeamSpeakInstalled = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("IsTeamSpeakInstalled"));
                }
            }
        }

        /// <summary>
        /// Only the change to false notifies the service, reporting that the friend stopped
        /// playing.
        /// </summary>
        public System.Boolean CurrentlyPlaying
        {
            get
            {
                Service.CheckSync();
                return m_CurrentlyPlaying;
            }
            set
            {
                Service.CheckSync();
                if (this.m_CurrentlyPlaying != value)
                {
                    this.m_CurrentlyPlaying = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("CurrentlyPlaying"));
                    if(!value)
                    { 
                        (base.Service as IxneviaChatService).UpdateFriendStoppedPlaying(this);
                    }
                }
            }
        }

        /// <summary>
        /// Only the change to false notifies the service; the start is reported from
        /// updateCurrentlyStreamingGame.
        /// </summary>
        public bool CurrentlyStreaming
        {
            get
            {
                Service.CheckSync();
                return m_CurrentlyStreaming;
            }
            set
            {
                Service.CheckSync();
                if (this.m_CurrentlyStreaming != value)
                {
                    this.m_CurrentlyStreaming = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("CurrentlyStreaming"));
                    if (!value)
                    {
                        (base.Service as IxneviaChatService).UpdateFriendStoppedStreaming(this);
                    }
                }
            }
        }

        public StreamingInfo CurrentlyStreamingInfo
        {
            get
            {
                Service.CheckSync();
                return m_CurrentlyStreamingInfo;
            }
            set
            {
                Service.CheckSync();
                if (this.m_CurrentlyStreamingInfo != value)
                {
                    this.m_CurrentlyStreamingInfo = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("CurrentlyStreamingInfo"));
                }
            }
        }

        /// <summary>
        /// Holds the title, URL text and service name of a live stream. It has no equality
        /// override, so comparisons are by reference.
        /// </summary>
        public class StreamingInfo
        {
            public string StreamTitle
            {
                get;
                set;
            }
            public string StreamUri
            {
                get;
                set;
            }
            public string StreamingService
            {
                get;
                set;
            }

            public StreamingInfo(string i_StreamTitle, string i_StreamUri, string i_StreamingService)
            {              
                this.StreamTitle = i_StreamTitle;
                this.StreamUri = i_StreamUri;
                this.StreamingService = i_StreamingService;
            }
        }

        /// <summary>
        /// Static and shared by every contact; the static initializer has run before any instance
        /// constructor passes it to the base.
        /// </summary>
        private static EfficientAvatar s_DefaultAvatar = new EfficientAvatar(Properties.Resources.Iwolf_default_avatar);

        private static readonly ILogger s_Logger = LogHelper.GetLogger();
    }
}
