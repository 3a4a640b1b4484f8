using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using Facebook.Schema;
using Facebook.Schema.Enums;
using Facebook.Utility;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.FacebookAdapters
{
    /// <summary>
    /// Account service for Facebook: signs in through a browser window (the access token is kept for
    /// the next start), polls the news feed into FacebookFeeds, likes and comments posts, sets the
    /// status and uploads screenshots to an album. Network calls run on m_Actions async actions and
    /// collection and model changes go back through RegisterSyncAction.
    /// </summary>
    public class FacebookService : AccountServiceBase
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        private const string k_ApplicationKey = "YOUR_FACEBOOK_APP_KEY";
        private const string k_LoginSuccessPath = "/connect/login_success.html";
        private const string k_ScreenshotsAlbumName = "Ixnevia";
        private const int k_FeedsPerRequest = 25;
        private static readonly TimeSpan s_FeedsRefreshInterval = TimeSpan.FromMinutes(5);
        private static readonly List<ExtendedPermissions> s_Permissions = new List<ExtendedPermissions>
        {
            ExtendedPermissions.offline_access, ExtendedPermissions.read_stream, ExtendedPermissions.publish_stream,
            ExtendedPermissions.status_update, ExtendedPermissions.photo_upload
        };

        private readonly FacebookApi m_FacebookApi;
        private readonly Dictionary<long, FacebookAccount> m_Accounts = new Dictionary<long, FacebookAccount>();
        private readonly BOCDictionary<FacebookFeed> m_FacebookFeeds = new BOCDictionary<FacebookFeed>();
        private eFeedsRetreivalStatus m_FeedsRetreivalStatus = eFeedsRetreivalStatus.Idle;
        private Timer m_FeedsTimer;

        public FacebookService(ISynchronizationContext i_SyncContext)
        {
            Flags = eAccountServiceFlags.ShowInSettings | eAccountServiceFlags.AllowLogin | eAccountServiceFlags.AllowLogout | eAccountServiceFlags.HasCredentials;
            m_Actions = new ActionQueue(i_SyncContext, typeof(FacebookService).Name, false);
            Model = new ASBaseModel(this);

            m_FacebookApi = new FacebookApi { ApplicationKey = k_ApplicationKey };
            DesktopSessionExtensions.FacebookApi = m_FacebookApi;
        }

        #region Events and properties

        /// <summary>Raised with the access token once a browser sign-in completes.</summary>
        public event EventHandler<StringEventArgs> ReceivedAccessTokenFromFacebook;

        public event EventHandler FeedsRetreivalStatusChanged;

        public event EventHandler ImageUploadComplete;

        public override eSocialNetwork SocialNetwork
        {
            get { return eSocialNetwork.Facebook; }
        }

        /// <summary>The news feed, one item a post; filled on the sync context.</summary>
        public BOCDictionary<FacebookFeed> FacebookFeeds
        {
            get { return m_FacebookFeeds; }
        }

        public eFeedsRetreivalStatus IsRetreivingFeeds
        {
            get { return m_FeedsRetreivalStatus; }
        }

        #endregion

        #region Sign in and out

        /// <summary>
        /// Opens Facebook's sign-in page in a browser window; the success page completes the login.
        /// With a session already present it completes at once.
        /// </summary>
        public void RegisterFacebookAccountWithIxnevia()
        {
            string loginUrl = m_FacebookApi.ConnectToFacebook(s_Permissions);
            if (string.IsNullOrEmpty(loginUrl))
            {
                completeLogin();
                return;
            }

            LoginSession.Instance.WindowsManagerBL.OpenAuthWindow(new OpenBrowserWindowEventArgs
            {
                Url = loginUrl,
                BrowserWindowUrlChangedCallback = browserWindowUrlChangedCallback,
                WindowID = eWindowID.WindowAuthorization_Facebook.ToString()
            });
        }

        private void browserWindowUrlChangedCallback(Uri i_Url)
        {
            if (!i_Url.PathAndQuery.StartsWith(k_LoginSuccessPath))
            {
                return;
            }

            string sessionJson = HttpUtility.ParseQueryString(i_Url.Query).Get("session");
            if (string.IsNullOrEmpty(sessionJson))
            {
                s_Logger.LogInfo("Facebook sign-in ended without a session");
                return;
            }

            m_FacebookApi.CompleteLogin(JSONHelper.ConvertFromJSONAssoicativeArray(sessionJson));
            successfullConnection(m_FacebookApi.uid.ToString(), null, m_FacebookApi.AccessToken);

            ReceivedAccessTokenFromFacebook?.Invoke(this, new StringEventArgs { String = m_FacebookApi.AccessToken });
            completeLogin();
        }

        /// <summary>Signs in with the stored access token; without one the service stays offline.</summary>
        protected override void doConnect(Dictionary<string, string> i_Credentials)
        {
            string token = TokenFromCredentials(i_Credentials);
            long uid;
            if (string.IsNullOrEmpty(token) || !long.TryParse(UsernameFromCredentials(i_Credentials), out uid))
            {
                return;
            }

            m_FacebookApi.AccessToken = token;
            m_FacebookApi.uid = uid;
            completeLogin();
        }

        protected override SettingsProperty<string> getTokenSettings()
        {
            return SettingsBL.StaticAccounts.Credentials_FacebookEncryptedNewAccessToken;
        }

        /// <summary>
        /// Sets the signed-in user; the service counts as connected once that user's profile
        /// arrives (OnAccountReceived). A rejected token signs out instead.
        /// </summary>
        private void completeLogin()
        {
            Model.ConnectionStatus = eCSConnectionStatus.Connecting;
            ((ASBaseModel)Model).internalSetLoggedInUser(GetFacebookAccountByID(m_FacebookApi.uid));
        }

        /// <summary>Called by FacebookAccount when a profile has been fetched.</summary>
        internal void OnAccountReceived()
        {
            m_Actions.RegisterSyncAction(() =>
            {
                ((ASBaseModel)Model).FireLoggedInUserChanged();
                if (Model.ConnectionStatus == eCSConnectionStatus.Connecting)
                {
                    Model.ConnectionStatus = eCSConnectionStatus.Connected;
                }
            });
        }

        /// <summary>
        /// Signs out; with i_LogOutOfFacebook the browser also logs out of Facebook itself.
        /// </summary>
        public void SignOut(bool i_LogOutOfFacebook)
        {
            if (i_LogOutOfFacebook)
            {
                m_FacebookApi.DisconnectFromFacebook();
            }
            SignOut();
        }

        protected override void doDisconnect()
        {
            StopFacebookFeedsRetrieval();
            m_FacebookApi.LogOff();
            m_Actions.RegisterSyncAction(() =>
            {
                m_FacebookFeeds.Clear();
                ((ASBaseModel)Model).internalSetLoggedInUser(null);
                Model.ConnectionStatus = eCSConnectionStatus.Disconnected;
            });
        }

        #endregion

        #region Accounts

        /// <summary>One account object a user id, created (and its profile fetched) on first use.</summary>
        public FacebookAccount GetFacebookAccountByID(long i_FacebookID)
        {
            lock (m_Accounts)
            {
                FacebookAccount account;
                if (!m_Accounts.TryGetValue(i_FacebookID, out account))
                {
                    account = new FacebookAccount(this, i_FacebookID);
                    m_Accounts.Add(i_FacebookID, account);
                }
                return account;
            }
        }

        public void GetUserObjectAsync(long i_FacebookID, Facebook.Rest.Users.GetInfoCallback i_Callback)
        {
            m_FacebookApi.Users.GetInfoAsync(i_FacebookID, i_Callback, null);
        }

        /// <summary>The numeric id of a Facebook user name (the chat service knows users by name).</summary>
        public static string GetIdOfUsername(string i_Username)
        {
            string query = "SELECT uid FROM user WHERE username = '" + i_Username.Replace("'", "") + "'";
            JArray rows = JArray.Parse(LoginSession.Instance.FacebookService.m_FacebookApi.Fql.Query(query));
            return rows.Count > 0 ? (string)rows[0]["uid"] : null;
        }

        #endregion

        #region News feed

        public void StartFacebookFeedsRetrieval()
        {
            lock (m_FacebookFeeds)
            {
                if (m_FeedsTimer == null)
                {
                    m_FeedsTimer = new Timer(_ => retrieveFeeds(null), null, TimeSpan.Zero, s_FeedsRefreshInterval);
                }
            }
        }

        public void StopFacebookFeedsRetrieval()
        {
            lock (m_FacebookFeeds)
            {
                if (m_FeedsTimer != null)
                {
                    m_FeedsTimer.Dispose();
                    m_FeedsTimer = null;
                }
            }
        }

        /// <summary>Fetches the posts older than the oldest one held.</summary>
        public void RetreiveOlderPosts()
        {
            m_Actions.RegisterSyncAction(() =>
            {
                DateTime? oldest = m_FacebookFeeds.Count > 0 ? m_FacebookFeeds.Min(feed => feed.Time) : (DateTime?)null;
                retrieveFeeds(oldest);
            });
        }

        private void retrieveFeeds(DateTime? i_EndTime)
        {
            m_Actions.RegisterAsyncAction(() =>
            {
                setFeedsRetreivalStatus(eFeedsRetreivalStatus.RetreivingFeeds);
                try
                {
                    var feeds = new List<FacebookFeed>();
                    foreach (stream_post post in m_FacebookApi.Stream.Get(m_FacebookApi.uid, null, i_EndTime, k_FeedsPerRequest))
                    {
                        feeds.Add(new FacebookFeed(post, GetFacebookAccountByID(post.actor_id)));
                    }
                    m_Actions.RegisterSyncAction(() =>
                    {
                        foreach (FacebookFeed feed in feeds.Where(feed => !m_FacebookFeeds.ContainsKey((string)feed.Key)))
                        {
                            m_FacebookFeeds.Add(feed);
                        }
                    });
                    setFeedsRetreivalStatus(eFeedsRetreivalStatus.Idle);
                }
                catch (FacebookException ex)
                {
                    s_Logger.HandleCatch(ex, "Facebook feeds retrieval failed");
                    setFeedsRetreivalStatus(eFeedsRetreivalStatus.Idle);
                    if (ex.ErrorCode == FacebookApi.API_EC_PARAM_SESSION_KEY || ex.ErrorCode == FacebookApi.API_EC_PARAM_ACCESS_TOKEN)
                    {
                        SignOut(false);
                    }
                }
                catch (WebException ex)
                {
                    s_Logger.HandleCatch(ex, "Facebook feeds retrieval failed");
                    setFeedsRetreivalStatus(eFeedsRetreivalStatus.ConnectionLost);
                }
            });
        }

        private void setFeedsRetreivalStatus(eFeedsRetreivalStatus i_Status)
        {
            m_FeedsRetreivalStatus = i_Status;
            FeedsRetreivalStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public IList<comment> GetComments(string i_PostID)
        {
            return m_FacebookApi.Stream.GetComments(i_PostID);
        }

        /// <summary>Likes or unlikes a post; false when the server call failed.</summary>
        public bool ChangeFeedLike(FacebookFeed i_Feed, bool i_Like)
        {
            try
            {
                if (i_Like)
                {
                    m_FacebookApi.Stream.AddLike(i_Feed.PostID);
                }
                else
                {
                    m_FacebookApi.Stream.RemoveLike(i_Feed.PostID);
                }
                return true;
            }
            catch (Exception ex) when (ex is FacebookException || ex is WebException)
            {
                s_Logger.HandleCatch(ex, "Facebook like failed");
                return false;
            }
        }

        /// <summary>Posts a comment, then reloads the post's comments.</summary>
        public void PostCommentAsync(FacebookFeed i_Feed, string i_Comment)
        {
            i_Feed.PostingComment = true;
            m_Actions.RegisterAsyncAction(() =>
            {
                try
                {
                    m_FacebookApi.Stream.AddComment(i_Feed.PostID, i_Comment);
                    i_Feed.RetreiveCommentsAsync(true);
                }
                catch (Exception ex) when (ex is FacebookException || ex is WebException)
                {
                    s_Logger.HandleCatch(ex, "Facebook comment failed");
                }
                finally
                {
                    i_Feed.PostingComment = false;
                }
            });
        }

        #endregion

        #region Status and pictures

        public void PostStatusUpdate(string i_Status)
        {
            m_Actions.RegisterAsyncAction(() =>
            {
                try
                {
                    m_FacebookApi.Status.Set(i_Status);
                }
                catch (Exception ex) when (ex is FacebookException || ex is WebException)
                {
                    s_Logger.HandleCatch(ex, "Facebook status update failed");
                }
            });
        }

        public void SetMoodText(string i_MoodText)
        {
            PostStatusUpdate(i_MoodText);
        }

        /// <summary>
        /// Uploads a picture to the user's album of that name (created when missing) and raises
        /// ImageUploadComplete, whether or not the upload succeeded.
        /// </summary>
        public void UploadPictureAsync(string i_AlbumName, string i_Caption, byte[] i_JpegData)
        {
            m_Actions.RegisterAsyncAction(() =>
            {
                try
                {
                    uploadPicture(i_AlbumName, i_Caption, i_JpegData);
                }
                catch (Exception ex) when (ex is FacebookException || ex is WebException)
                {
                    s_Logger.HandleCatch(ex, "Facebook picture upload failed");
                }
                finally
                {
                    ImageUploadComplete?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        private photo uploadPicture(string i_AlbumName, string i_Caption, byte[] i_JpegData)
        {
            album target = m_FacebookApi.Photos.GetAlbums(m_FacebookApi.uid).FirstOrDefault(album => album.name == i_AlbumName)
                ?? m_FacebookApi.Photos.CreateAlbum(i_AlbumName);
            return m_FacebookApi.Photos.Upload(target.aid, i_Caption, i_JpegData);
        }

        /// <summary>
        /// Shares a screenshot by uploading it with its share text to the client's album, and a
        /// video by posting its link, uploading it through the Google service first when it has no
        /// public URL yet. The element's Facebook status follows the share.
        /// </summary>
        public void ShareMediaElement(IMediaElement i_MediaElement)
        {
            GAnalyticsAuditerHelper.AuditMediaUpload(i_MediaElement, eSocialNetwork.Facebook);
            i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.Facebook, eSharingStatus.Uploading);

            if (i_MediaElement is Video && i_MediaElement.PublicUrl == null)
            {
                LoginSession.Instance.GoogleService.ShareMediaElement(i_MediaElement, shareMediaElementAsync, false, eSocialNetwork.Facebook);
            }
            else
            {
                shareMediaElementAsync(i_MediaElement);
            }
        }

        private void shareMediaElementAsync(IMediaElement i_MediaElement)
        {
            m_Actions.RegisterAsyncAction(() =>
            {
                try
                {
                    SCapture capture = i_MediaElement as SCapture;
                    if (capture != null)
                    {
                        uploadPicture(k_ScreenshotsAlbumName, capture.ShareText, capture.JpegRawData);
                    }
                    else
                    {
                        m_FacebookApi.Stream.Publish(i_MediaElement.ShareText, i_MediaElement.PublicUrl);
                    }
                    i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.Facebook, eSharingStatus.SharedSuccessfully);
                    GAnalyticsAuditerHelper.AuditMediaShare(i_MediaElement, eSocialNetwork.Facebook);
                }
                catch (Exception ex) when (ex is FacebookException || ex is WebException)
                {
                    s_Logger.HandleCatch(ex, "Facebook share failed");
                    i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.Facebook, eSharingStatus.LastUploadFailed);
                }
            });
        }

        #endregion
    }
}
