/*
 * Connects a user's YouTube account through GData ClientLogin and uploads videos to YouTube.
 * Public calls register sync actions on an ActionQueue. Login and upload work runs off that
 * context, and results come back as new sync actions that update GoogleModel.State, the connection
 * status and each video's sharing status. The user's id, password and token are written only
 * inside sync actions. Uploads read the token through uploadVideo and then receive it as a
 * parameter, so the worker thread does not read the fields. The upload is a multipart request: an
 * Atom entry, then the file bytes, then a closing boundary, posted through the session's
 * UploadManager.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Google.GData.Client;
using Google.GData.Extensions.MediaRss;
using Google.GData.YouTube;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.CommonUtils.GAuditing;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.GoogleAdapters
{

	/// <summary>
	/// Account service whose flags, set in the constructor, enable the share and backup queues.
	/// </summary>
	public class GoogleService : AccountServiceBase
	{

        #region Members

		private const string k_APIKey = "<YOUTUBE_API_KEY>";
        private const string k_ConsumerSecret = "<YOUTUBE_CONSUMER_SECRET>";
		private const string k_ApplicationName = "Ixnevia";
        /// <summary>
        /// Three shared upload accounts, each a login name, the YouTube user name used in the
        /// upload URL, and a password. doUploadVideoAsync tries them in order when no user token is
        /// given.
        /// </summary>
        private const string k_IxneviaAccountUsername = "uploader@mail.example";
        private const string k_IxneviaAccountUser = "SharedVideos";
        private const string k_IxneviaAccountPassword = "<PASSWORD>";
        private const string k_IxneviaAccountUsername1 = "uploader1@mail.example";
        private const string k_IxneviaAccountUser1 = "SharedMovies";
        private const string k_IxneviaAccountPassword1 = "<PASSWORD>";
        private const string k_IxneviaAccountUsername2 = "uploader2@mail.example";
        private const string k_IxneviaAccountUser2 = "SharedMovies2";
        private const string k_IxneviaAccountPassword2 = "<PASSWORD>";

		/// <summary>
		/// Set together only after a successful login and cleared to empty on disconnect.
		/// m_UserAuthToken is later sent as the Authorization header of uploads.
		/// </summary>
		private string m_UserId;
		private string m_UserPassword;
		private string m_UserAuthToken; 
       
		/// <summary>
		/// Used for the user's own login. The shared-account path in doUploadVideoAsync builds its
		/// own YouTubeService instance.
		/// </summary>
		private Google.GData.YouTube.YouTubeService m_Service;

        #endregion

        #region Constants

        /// <summary>
        /// {0} is the YouTube user name: "default" when the user's own token is sent, or a shared
        /// account's user name.
        /// </summary>
        private const string k_YouTubeVideoUploadUrl = "https://uploads.gdata.youtube.com/feeds/api/users/{0}/uploads";

		/// <summary>
		/// Multipart delimiter prefix. The boundary is PREFIX plus hex ticks, and the closing line
		/// is NEWLINE + boundary + PREFIX. For a tick value of 255, the boundary is "--ff" and the
		/// closing line is "\r\n--ff--".
		/// </summary>
		public const string PREFIX = @"--";

		public const string NEWLINE = "\r\n";
        
		/// <summary>
		/// Template whose angle-bracket placeholders are filled by
		/// createResumableVideoUploadHeader. The request line's user path is fixed text and is not
		/// substituted.
		/// </summary>
		private const string k_YouTubeResumableVideoUploadHeader =

			"POST /resumable/feeds/api/users/sampleuser/uploads HTTP/1.1" + NEWLINE +
			"Host: uploads.gdata.youtube.com" + NEWLINE +
			"Authorization: GoogleLogin auth=\"<authentication_token>\"" + NEWLINE +
			"GData-Version: 2" + NEWLINE +
			"X-GData-Key: key=<developer_key>" + NEWLINE +
			"Content-Length: <content_length>" + NEWLINE +
			"Slug: <video_filename>" + NEWLINE +
			"Content-Type: application/atom+xml; charset=UTF-8" + NEWLINE;

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        
        #endregion
        
        #region Logging

        /// <summary>
        /// Static so that the static upload and callback methods can log without an instance.
        /// </summary>
        public static void LogInfo(string i_Message, params object[] i_Args)
		{
			s_Logger.LogInfo(i_Message, i_Args);
		}

        #endregion

        /// <summary>
        /// Delegates to the queue's sync check. Methods that touch service state call it before
        /// doing so.
        /// </summary>
        public void CheckSync()
        {
            m_Actions.CheckSync();
        }

        /// <summary>
        /// Handler for exceptions that escape the queue's dispatcher. It logs the full exception
        /// text and moves the model to NetworkError.
        /// </summary>
        private void errorOccurred(Exception e)
        {
            GoogleService.LogInfo("Error occured: " + e.ToLongString());
            GoogleModel.State = eGoogleServiceState.NetworkError;

        }

		public GoogleService(ISynchronizationContext i_SyncContext) : base()
		{
            base.Flags = eAccountServiceFlags.IsUsingShareQueue | eAccountServiceFlags.IsUsingBackupQueue;

            // The queue must exist before the handler below is attached and before any method
            // registers actions on it.
            m_Actions = new ActionQueue(i_SyncContext, typeof (GoogleService).Name, false);

            m_Actions.ThreadDispatcherUnhandledException += (sender, args) => errorOccurred(args.Exception);

            // The model is created with this service. The GoogleModel property casts it back, so
            // it must be a GoogleModel for the state updates elsewhere to work.
            Model = new GoogleModel(this);
            m_Service = new YouTubeService(k_ApplicationName, k_APIKey);

		}

        /// <summary>
        /// Typed view of the base Model via an "as" cast, so it returns null if Model is any other
        /// type.
        /// </summary>
        public GoogleModel GoogleModel
		{
			get { return Model as GoogleModel; }
		}

        /// <summary>
        /// Raised by AuthorizeAccount. Handlers run synchronously on the caller's thread.
        /// </summary>
        public event EventHandler<EventArgs> GoogleAuthorizationRequest;
		private void onGoogleAuthorizationRequest(EventArgs i_Args)
		{
            if (GoogleAuthorizationRequest != null)
            {
                GoogleAuthorizationRequest(this, i_Args);
            }
        }

		#region AccountServiceWrapper Overriden Methods

		/// <summary>
		/// Tells the base class which settings entry holds the encrypted password.
		/// </summary>
		protected override SettingsProperty<string> getPasswordSettings()
		{
		    return SettingsBL.StaticAccounts.Credentials_GoogleEncryptedPassword;
		}

		/// <summary>
		/// Queues a login only when both the user name and the password are non-empty. Otherwise
		/// nothing happens and the state is left unchanged.
		/// </summary>
		protected override void doConnect(System.Collections.Generic.Dictionary<string, string> i_Credentials)
		{
			string password = PasswordFromCredentials(i_Credentials);
			string username = UsernameFromCredentials(i_Credentials);


			if (!string.IsNullOrEmpty(password) && !(string.IsNullOrEmpty(username)))
			{
			    m_Actions.RegisterSyncAction(() => AuthorizeClientLogin(username, password));
			}
		}

		/// <summary>
		/// Everything runs in one sync action, so observers see Disconnecting, then the cleared
		/// credentials, connection status and user, then Disconnected, in that order.
		/// </summary>
		protected override void doDisconnect()
		{
            CheckSync();

			m_Actions.RegisterSyncAction(() =>
			{

                 GoogleModel.State = eGoogleServiceState.Disconnecting;
                 m_UserId = string.Empty;
                 m_UserPassword = string.Empty;
                 m_UserAuthToken = string.Empty;
                Model.ConnectionStatus = eCSConnectionStatus.Disconnected;
                 GoogleModel.internalSetLoggedInUser(null);
                  GoogleModel.State = eGoogleServiceState.Disconnected;
             });
		}

		#endregion

		#region Main

        public string AuthorizationRequestUrl { get; set; }

		/// <summary>
		/// Runs on the async side, which CheckAsync checks. It has three outcomes: invalid
		/// credentials set InvalidCreditianls and return early; any other exception is logged and
		/// leaves the token empty, which leads to ConnectionFailed; a token leads to the success
		/// action.
		/// </summary>
		private void doAuthorizeClientLogin(string i_UserName, string i_Password)
		{

            m_Actions.CheckAsync();
			m_Service.setUserCredentials(i_UserName, i_Password);

			// Starting empty means every failure except invalid credentials falls through to the
			// ConnectionFailed branch below.
			string token = "";
			try
			{
				token = m_Service.QueryClientLoginToken();
			}
            catch (Google.GData.Client.InvalidCredentialsException invalidCredentialsException)
            {
                s_Logger.HandleCatch(invalidCredentialsException, "Unable to verify google account - Invalid credentials");

                m_Actions.RegisterSyncAction(() =>
                {
                    GoogleModel.State = eGoogleServiceState.InvalidCreditianls;
                }
                );

                return;
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "Unable to verify google account");
            }
            
			if (!string.IsNullOrEmpty(token))
			{
			    m_Actions.RegisterSyncAction(() =>
			    {
			        // In this action, the fields must be assigned before initAfterConnection,
			        // because it builds the logged-in account from m_UserId.
			        successfullConnection(i_UserName, i_Password, null);

			        Model.ConnectionStatus = eCSConnectionStatus.Connected;

			        m_UserAuthToken = token;
			        m_UserId = i_UserName;
			        m_UserPassword = i_Password;

			        initAfterConnection();

			        GoogleModel.State = eGoogleServiceState.ConnectionEstablished;
			    });
			}
			else
			{
			    m_Actions.RegisterSyncAction(() =>
			    {
			        GoogleModel.State = eGoogleServiceState.ConnectionFailed;
			    });
			}
		}

		/// <summary>
		/// Connecting is set inside the sync action before the async login is queued, so the model
		/// shows Connecting before any network call starts.
		/// </summary>
		public void AuthorizeClientLogin(string i_UserName, string i_Password)
		{
			CheckSync();
            m_Actions.RegisterSyncAction(() =>
            {

                GoogleModel.State = eGoogleServiceState.Connecting;

                m_Actions.RegisterAsyncAction(() => doAuthorizeClientLogin(i_UserName, i_Password), true);
            }
            );
		
		}

		/// <summary>
		/// Builds the logged-in GoogleAccount from m_UserId, so it depends on that field already
		/// holding the new user name.
		/// </summary>
		private void initAfterConnection()
		{
			CheckSync();
			GoogleModel.internalSetLoggedInUser(new GoogleAccount(this, m_UserId));
		}

		/// <summary>
		/// Only raises GoogleAuthorizationRequest. It does not log in by itself.
		/// </summary>
		public void AuthorizeAccount()
		{
			onGoogleAuthorizationRequest(EventArgs.Empty);
		}

		#endregion

		#region Sharing

		/// <summary>
		/// These overloads fill in defaults: no callback, no shared-account credentials, and
		/// eSocialNetwork.None, which the full overload turns into YouTube.
		/// </summary>
		public void ShareMediaElement(IMediaElement i_MediaElement, bool i_UserIxneviaAccountCredentials, eSocialNetwork i_TargetNetwork)
		{
			ShareMediaElement(i_MediaElement, null, i_UserIxneviaAccountCredentials, i_TargetNetwork);
		}

		public void ShareMediaElement(IMediaElement i_MediaElement, MediaElementPublishedCallBack i_CallBack)
		{
			ShareMediaElement(i_MediaElement, i_CallBack, false, eSocialNetwork.None);
		}
        
		public void ShareMediaElement(IMediaElement i_MediaElement)
		{
			ShareMediaElement(i_MediaElement, null, false, eSocialNetwork.None);
		}
        
		/// <summary>
		/// The checks run when the sync action executes, not when this is called. Uploading needs
		/// either a connection or shared-account credentials, plus a non-empty path to an existing
		/// file.
		/// </summary>
		public void ShareMediaElement(IMediaElement i_MediaElement, MediaElementPublishedCallBack i_CallBack, bool i_UserIxneviaAccountCredentials, eSocialNetwork i_TargetNetwork)
		{


		    m_Actions.RegisterSyncAction(() =>
		    {
                 
                if ((Model.IsConnected || i_UserIxneviaAccountCredentials) && !string.IsNullOrEmpty(i_MediaElement.FileUri) && File.Exists(i_MediaElement.FileUri)) 
                {
                    if (i_MediaElement is Video) 
                    {
                        // None maps to YouTube, so the default overloads record their status under
                        // YouTube.
                        eSocialNetwork socialNetwork = eSocialNetwork.YouTube;
                        if (i_TargetNetwork != eSocialNetwork.None)
                        {
                            socialNetwork = i_TargetNetwork;
                        }
                        
                        i_MediaElement.SetSocialNetworkStatus(socialNetwork, eSharingStatus.Uploading);
                        
                        Video video = i_MediaElement as Video;
                        GAnalyticsAuditerHelper.AuditMediaUpload(video, socialNetwork);
						
						uploadVideo(video, socialNetwork, i_CallBack);
                            
                    }
                    else if (i_MediaElement is SCapture) 
                    {
                        LogInfo("Unable to upload Screen Capture media element type to Youtube");                          
						
                    }
                }
                else
                {
                    i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.GoogleVideo, eSharingStatus.Failed);
                }
            });
		}

        #endregion

	    #region Sharing - Backend

		/// <summary>
		/// Fills the template by plain string replacement, using the current m_UserAuthToken. For
		/// example, a length of "1024" yields the line "Content-Length: 1024".
		/// </summary>
		private string createResumableVideoUploadHeader(string i_ContentLength, string i_VideoFileName)
		{
			string videoUploadHeader = k_YouTubeResumableVideoUploadHeader;

			videoUploadHeader = videoUploadHeader.Replace("<authentication_token>", m_UserAuthToken);
			videoUploadHeader = videoUploadHeader.Replace("<developer_key>", k_APIKey);
			videoUploadHeader = videoUploadHeader.Replace("<content_length>", i_ContentLength);
			videoUploadHeader = videoUploadHeader.Replace("<video_filename>", i_VideoFileName);

			return videoUploadHeader;
		}

		/// <summary>
		/// Static, so it reads no instance fields. The queue and the token arrive as parameters
		/// captured before the work leaves the sync context.
		/// </summary>
		private static void doUploadVideoAsync(Video i_Video, eSocialNetwork i_SocialNetwork, MediaElementPublishedCallBack i_CallBack, ActionQueue i_Actions, string i_UserAuth)
		{
            // The work runs on a thread-pool thread through BeginInvoke. Any exception here is
            // logged, then the media element is marked Failed and the caller's callback is invoked.
            new Action(() =>
            {
                try
                {
                    //truncating the strings as YouTube doesnt allow characters over a specific amount
                    string title = i_Video.GameName != null ? i_Video.GameName : i_Video.Name;
                        title = title.Substring(0, title.Length > 50 ? 50 : title.Length);
                        
                    string description = i_Video.ShareText;
                    // An empty share text falls back to the title. The general post postfix is
                    // then appended after a space in every case.
                    if (string.IsNullOrEmpty(description))
                    {
                        description = title;
                    }

                    //in description we append the ixnevia link, as we dont neceseraly have a ixnevia link
                    description = description + " " + SettingsBL.StaticGeneral.GeneralPostsIxneviaPostFix;

                    // Kept to 40 characters and passed to createYouTubeVideo, where its null check
                    // decides whether the game joins the keywords.
                    string gameName = i_Video.GameName;
                    if (gameName != null && gameName.Length > 40)
                    {
                        gameName = gameName.Substring(0, 40);
                    }

                    // user carries the token for the Authorization header, and defUser the user
                    // segment of the upload URL. With a user token the segment stays "default".
                    string user = i_UserAuth;
                    string defUser = "default";

                    //Falling back to the shared accounts when no user token is given
                    if (string.IsNullOrEmpty(i_UserAuth))
                    {
                        var youTubeService = new YouTubeService(k_ApplicationName, k_APIKey);

                        try
                        {

                            youTubeService.setUserCredentials(k_IxneviaAccountUsername, k_IxneviaAccountPassword);
                            user = youTubeService.QueryClientLoginToken();
                            defUser = k_IxneviaAccountUser;

                        }
                        catch (Exception e1)
                        {
                            LogInfo("Unable to login to google using this username: uploader@mail.example, Exception: ", e1);
                            try
                            {
                                youTubeService.setUserCredentials(k_IxneviaAccountUsername1, k_IxneviaAccountPassword1);
                                user = youTubeService.QueryClientLoginToken();
                                defUser = k_IxneviaAccountUser1;

                            }
                            catch (Exception e2)
                            {
                                LogInfo("Unable to login to google using this username: uploader1@mail.example, Exception: " + e2);
                                try
                                {
                                    youTubeService.setUserCredentials(k_IxneviaAccountUsername2, k_IxneviaAccountPassword2);
                                    user = youTubeService.QueryClientLoginToken();
                                    defUser = k_IxneviaAccountUser2;

                                }
                                catch (Exception e)
                                {

                                    LogInfo("Unable to login to google using this username: uploader2@mail.example, Exception: " + e);
                                }


                            }

                        }

                    }

                    // The boundary comes from the current ticks in lowercase hex, so two uploads
                    // started at the same tick would share the same text.
                    string boundary = PREFIX + DateTime.Now.Ticks.ToString("x", CultureInfo.InvariantCulture);

                    var video = createYouTubeVideo(i_Video, title, description, gameName);
                    byte[] postHeader = generatePostHeader(boundary, video);
                    byte[] endPostHeader = Encoding.UTF8.GetBytes(NEWLINE + boundary + PREFIX);

                    // Substring(2) strips the leading "--", so the boundary "--ff" gives
                    // "multipart/related; boundary=ff;".
                    string contentType = string.Format("multipart/related; boundary={0};", boundary.Substring(2, boundary.Length - 2));

                    // UploadManager is given the header bytes to send before the file and the
                    // closing bytes to send after it, with the URL built from defUser.
                    var owWebRequest = UploadManager.CreateOWWebRequest(string.Format(k_YouTubeVideoUploadUrl, defUser), contentType, postHeader,
                        endPostHeader, i_Video.FileUri);
                    owWebRequest.HttpWebRequest.Headers.Add("Authorization", "GoogleLogin auth=" + user);
                    owWebRequest.HttpWebRequest.Headers.Add("X-GData-Key",
                        "key=" + k_APIKey);

                    owWebRequest.HttpWebRequest.Headers.Add("Slug", Path.GetFileName(i_Video.FileUri));

                    // The Video is passed as the upload state, and the callback receives it back.
                    // The lambda adds the queue and the caller's callback that the static
                    // uploadCallback needs.
                    LoginSession.Instance.UploadManager.UploadAsync(owWebRequest, i_Video,
                        (response, state, socialNetwork) => uploadCallback(response, state, socialNetwork, i_CallBack, i_Actions), i_SocialNetwork, null);
                }
                catch (Exception e)
                {
                    // Failure path for anything thrown while preparing the request. The status
                    // change and the callback are marshalled back through the queue.
                    s_Logger.HandleCatch(e, "");
                    i_Actions.RegisterSyncAction(() =>
                    {
                        i_Video.SetSocialNetworkStatus(i_SocialNetwork, eSharingStatus.Failed);
                        if (i_CallBack != null)
                        {
                            i_CallBack(i_Video);
                        }
                    });
                }
            }).BeginInvoke(null, null);             
        }

        /// <summary>
        /// Passes the user's token only while connected. An empty token makes doUploadVideoAsync
        /// fall back to the shared accounts.
        /// </summary>
        private void uploadVideo(Video i_Video, eSocialNetwork i_SocialNetwork, MediaElementPublishedCallBack i_CallBack)
        {
            CheckSync();
            if (Model.IsConnected)
            {
                doUploadVideoAsync(i_Video, i_SocialNetwork, i_CallBack, m_Actions, m_UserAuthToken);
            }
            else
            {
                doUploadVideoAsync(i_Video, i_SocialNetwork, i_CallBack, m_Actions, string.Empty);
            }
			 
		}

		/// <summary>
		/// Handles the upload result on the sync queue. If the state is not a Video, nothing
		/// happens, and the callback is not invoked either.
		/// </summary>
		private static void uploadCallback(string i_Response, object i_State, eSocialNetwork i_SocialNetwork, MediaElementPublishedCallBack i_VideoFinishedUploadWaitingCallback, ActionQueue i_Actions)
		{
            i_Actions.RegisterSyncAction(() =>
            {
                
                var uploadedVideo = i_State as Video;

                

                if (uploadedVideo != null)
                {
                    // Takes the text between the first "<id>" and the first "</id>". The second
                    // check keeps the substring length from going negative.
                    if (!string.IsNullOrEmpty(i_Response) && i_Response.IndexOf("<id>") >= 0 &&
                        i_Response.IndexOf("</id>") >= i_Response.IndexOf("<id>") + 4)
                    {
                        string srcUrl = i_Response.Substring(i_Response.IndexOf("<id>") + 4,
                            i_Response.IndexOf("</id>") - (i_Response.IndexOf("<id>") + 4));

                        // The last path segment is the movie id. For ".../videos/abc123" the id is
                        // "abc123".
                        string[] tokens = srcUrl.Split('/');
                        string movieId = tokens[tokens.Length - 1];

                        Uri uploadMovieUrl = new Uri(srcUrl);

                        LogInfo("Sharing video on " + i_SocialNetwork + " completed: " + movieId);

                        // The stored link format depends on the network; see generateSmallUrl.
                        uploadedVideo.YouTubeFeedUrl = generateSmallUrl(movieId, i_SocialNetwork);

                        // The Completed status and the analytics are sent only for YouTube. For
                        // other networks the link is stored, but the status is not changed here.
                        if (i_SocialNetwork == eSocialNetwork.YouTube)
                        {
                            uploadedVideo.SetSocialNetworkStatus(i_SocialNetwork, eSharingStatus.Completed);
                            GAnalyticsAuditerHelper.AuditMediaShare(uploadedVideo, i_SocialNetwork);

                            GameInfo gameInfo = null;
                            LoginSession session = LoginSession.Instance;
                            // Game info is looked up only when the video has a GameId. Otherwise
                            // null is passed with the analytics link.
                            if (uploadedVideo.GameId.HasValue)
                            {
                                gameInfo = session.GamesManager.GetGameInfoByID(uploadedVideo.GameId.Value);
                            }
                            session.IxneviaService.SendAnalyticsCounterWithLinkAsync(eIxneviaAnalytics.YT_Video_Upload_SUCCESS,
                                uploadedVideo.YouTubeFeedUrl, gameInfo, 1d);

                            session.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.Video_Upload_SUCCESS, 1d, null);

                            session.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.Unique_Video_Upload_SUCCESS_Daily,
                                 eIxneviaAnalytics.Unique_Video_Upload_SUCCESS_Weekly,
                                 eIxneviaAnalytics.Unique_Video_Upload_SUCCESS_Monthly, 
                                 SettingsBL.StaticStats.UniqueVideoShared, null);

                            SettingsBL.StaticStats.SaveAsync();

                        }


                    }
                    else
                    {

                        // An empty response, or one without an id element, is treated as a failed
                        // upload, and the stored link is cleared.
                        uploadedVideo.YouTubeFeedUrl = "";
                        uploadedVideo.SetSocialNetworkStatus(i_SocialNetwork, eSharingStatus.Failed);

                        GAnalyticsAuditerHelper.AuditEvent("Upload to youtube failed", i_Response ?? string.Empty,
                            eEventCategories.FacebookShareVideo);

                    }

                    // Runs after both success and failure. The callback is queued as a separate
                    // sync action, so it runs after this one finishes, with the status already
                    // set.
                    if (i_VideoFinishedUploadWaitingCallback != null)
                    {

                        var tempAcllback = i_VideoFinishedUploadWaitingCallback;
                        i_Actions.RegisterSyncAction(() => tempAcllback(uploadedVideo));

                        i_VideoFinishedUploadWaitingCallback = null;
                    }

                    
                    
                }

            });
		}

		

		/// <summary>
		/// Builds the upload entry. The title is set on both the entry and the media group, the
		/// category is Games, the entry is public, and the file source uses the "video/wmv" type.
		/// </summary>
		private static Google.YouTube.Video createYouTubeVideo(Video i_Video, string i_Title, string i_Description, string i_GameName)
		{
			Google.YouTube.Video movie = new Google.YouTube.Video();

			movie.Title = i_Title;

			movie.Media = new Google.GData.YouTube.MediaGroup();
			movie.Media.Title = new MediaTitle(i_Title);

			movie.Tags.Add(new Google.GData.Extensions.MediaRss.MediaCategory("Games", "http://gdata.youtube.com/schemas/2007/categories.cat"));

			// With a game named "Chess", the keywords become "Ixnevia, Chess". With a null
			// i_GameName, they are just the application name.
			movie.Keywords = k_ApplicationName + (i_GameName != null ? ", " + i_Video.GameName : string.Empty);
            movie.Description = i_Description;

			movie.YouTubeEntry.Private = false;
			movie.YouTubeEntry.MediaSource = new MediaFileSource(i_Video.FileUri, "video/wmv");

			return movie;
		}

		/// <summary>
		/// Produces every byte sent before the file: the boundary, the Atom XML part, then the
		/// second part's headers up to the blank line that precedes the binary data. ToArray
		/// returns the whole buffer whatever the stream position.
		/// </summary>
		private static byte[] generatePostHeader(string boundary, Google.YouTube.Video video)
		{
			MemoryStream dataStream = new MemoryStream();
			video.YouTubeEntry.AtomEntry.SaveToXml(dataStream);

			byte[] data = new byte[dataStream.Length];
			dataStream.Read(data, 0, (int) dataStream.Length);
			string xmlString = Encoding.UTF8.GetString(dataStream.ToArray());

			dataStream.Close();

			StringBuilder responseHeader = new StringBuilder();
			responseHeader.Append(boundary).Append(NEWLINE);
			responseHeader.Append("Content-Type: application/atom+xml; charset=UTF-8").Append(NEWLINE).Append(NEWLINE);
			responseHeader.Append(xmlString);
			responseHeader.Append(NEWLINE);

			responseHeader.Append(boundary).Append(NEWLINE);
			responseHeader.Append("Content-Type: ").Append("video/wmv").Append(NEWLINE);
			responseHeader.Append("Content-Transfer-Encoding: binary").Append(NEWLINE).Append(NEWLINE);

			return Encoding.UTF8.GetBytes(responseHeader.ToString());
		}

		private static string generateSmallUrl(string i_MovieId, eSocialNetwork i_TargetNetwork)
		{
			if (i_TargetNetwork == eSocialNetwork.GoogleVideo)
			{
				return "http://www.youtube.com/watch?v=" + i_MovieId;
			}
			else
			{
			    return "http://youtu.be/" + i_MovieId;
			}

		}

		#endregion

        #region Debug

        /// <summary>
        /// Reads location and rating, and for drafts also status, read-only flag, average rating,
        /// view count, thumbnails and contents, into locals. Nothing is returned or stored.
        /// </summary>
        private static void printVideoEntry(Google.YouTube.Video video)
		{
			var location = video.YouTubeEntry.Location;
			var mediaRating = video.Media != null ? video.Media.Rating : null;
			if (video.IsDraft)
			{
				var status = video.Status.Name;
				switch (status)
				{
					case "processing":
					case "rejected":
					case "failed":
						break;
				}
				var isReadOnly = video.ReadOnly;
				var avgRation = video.RatingAverage;
				var viewCount = video.ViewCount;

				foreach (var thumbnail in video.Thumbnails)
				{
				}
				foreach (var mediaContent in video.Contents)
				{
				}
			}
		}

        #endregion

    }
}
