/*
 * Logs a user in to the MMORPG web service, shares screenshots to it, and picks a random free-game
 * link. MMORPGService owns an ActionQueue, and connect and disconnect requests are queued on it.
 * Blocking HTTP calls are kept apart from state changes, which go through RegisterSyncAction
 * because the state getters and setters run VerifySyncOrDie first. A successful login stores an
 * MMORPGAccount as the model's logged-in user. That account keeps the password, so
 * ShareMediaElement can send it with each upload. Login and upload post form data to the same
 * endpoint with service-level Basic credentials, and each judges success by a marker string in the
 * reply text.
 */
using System.Web;
using System.Xml;
using IxneVia.BL.Interfaces.BaseAdapters;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Linq;

namespace IxneVia.Client.BL.MMORPGAdapters
{
    /// <summary>
    /// Account object for the logged-in user; the username given to the constructor becomes its
    /// account ID and display name. Both getters call CheckSync before reading, so read them on the
    /// service's synchronization context.
    /// </summary>
    public class MMORPGAccount : CSAccountAdapterBase
    {
        public MMORPGAccount(string i_Username, MMORPGService i_Service)
            : base (i_Service)
        {
            m_AccountID = i_Username;
        }

        private void CheckSync()
        {
            (m_CommunityService as MMORPGService).VerifySyncOrDie();
        }

        public override string DisplayName
        {
            get
            {
                CheckSync();
                return m_AccountID;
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

        /// <summary>
        /// Set after a successful login and read back by ShareMediaElement, which sends it in the
        /// form data of each upload.
        /// </summary>
        internal string MMORPGPassword { get; set; }
    }

    /// <summary>
    /// The actual service implementation.
    /// </summary>
    public class MMORPGService : AccountServiceBase
    {
        /// <summary>
        /// GetFreeGameURL expects this feed's first node to hold game sections, each with a first
        /// child that carries an id attribute.
        /// </summary>
        private const string k_MMORPGFreeGamesUrl = "http://rss.mmorpg.com/rss/ixnevia_gamelinks.xml";
        /// <summary>
        /// {0} is replaced with the id attribute picked from the feed.
        /// </summary>
        private const string k_MMORPGFreeGameUrlFormat = "http://www.mmorpg.com/gamelist_overview.cfm/game/{0}";

        /// <summary>
        /// One endpoint serves both login lookups and screenshot uploads; the Action form field
        /// tells them apart.
        /// </summary>
        internal const string k_MMORPGServiceUrl = "https://www.mmorpg.com/webservices/ixnevia/index.cfm";
        /// <summary>
        /// Service-level Basic credentials go with every post and upload. They are separate from
        /// the user's own username and password, which travel in the form body.
        /// </summary>
        internal const string k_MMORPGServiceUsername = "Ixnevia";
        internal const string k_MMORPGServicePassword = "<MMORPG_SERVICE_PASSWORD>";

        #region ILogger

        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        #endregion //(ILogger members)

        #region ConnectionStateChanged

        /// <summary>
        /// Raised synchronously on the setter's thread, which VerifySyncOrDie ties to the queue's
        /// context; the null check skips it when there are no handlers.
        /// </summary>
        public event EventHandler ConnectionStateChanged;

        private void onConnectionStateChanged(EventArgs i_Args)
        {
            if (ConnectionStateChanged != null)
            {
                ConnectionStateChanged(this, i_Args);
            }
        }

        #endregion // (ConnectionStateChanged)

        #region Connection

        private eMMORPGConnectionState m_MMORPGConnectionState;
        public eMMORPGConnectionState MMORPGConnectionState
        {
            get
            {
                VerifySyncOrDie();
                return m_MMORPGConnectionState;
            }
            // Raises ConnectionStateChanged only on a real change, so assigning Disconnected twice
            // fires once.
            internal set
            {
                VerifySyncOrDie();

                if (m_MMORPGConnectionState != value)
                {
                    m_MMORPGConnectionState = value;
                    onConnectionStateChanged(EventArgs.Empty);
                }
            }
        }

        #endregion // (Connection)

        #region Constracters

        /// <summary>
        /// Constracter
        /// </summary>
        /// <param name="i_SyncContext">the synchronization context the service actions run on</param>
        public MMORPGService(ISynchronizationContext i_SyncContext)
        {
            Flags = eAccountServiceFlags.PostingAllowed | eAccountServiceFlags.SelfAuthentication;
            // All queued work in this class goes through this queue, and VerifySyncOrDie checks
            // the caller against it.
            m_Actions = new ActionQueue(i_SyncContext, typeof(MMORPGService).Name, false);
            // Written through the field so that construction runs no sync check and raises no
            // event.
            m_MMORPGConnectionState = eMMORPGConnectionState.Initialized;

            Model = new ASBaseModel(this);
        }

        #endregion

        #region Sync Actions

        /// <summary>
        /// Guard used by the connection state getter and setter, by MMORPGLoggedInUser and by
        /// MMORPGAccount; it defers to the queue's CheckSync.
        /// </summary>
        public void VerifySyncOrDie()
        {
            m_Actions.CheckSync();
        }

        #endregion // (Sync Functions)

        #region AccountServiceBase Actions

        protected override void doDisconnect()
        {
            // Queued as a sync action because the state setter checks sync. Status and logged-in
            // user are cleared before the state changes, so ConnectionStateChanged handlers
            // already see them reset.
            m_Actions.RegisterSyncAction(() =>
            {
                Model.ConnectionStatus = eCSConnectionStatus.Disconnected;
                ((ASBaseModel)Model).internalSetLoggedInUser(null);

                MMORPGConnectionState = eMMORPGConnectionState.Disconnected;
            });
        }

        protected override void doConnect(Dictionary<string, string> i_Credentials)
        {
            string username = UsernameFromCredentials(i_Credentials);
            string password = PasswordFromCredentials(i_Credentials);

            // When the extracted password is null or empty, nothing is queued and the connection
            // state stays as it was.
            if (!string.IsNullOrEmpty(password))
            {
                // Runs on the sync context, where AuthorizeMMORPGAccountAsync then queues the
                // actual login steps.
                m_Actions.RegisterSyncAction(() => AuthorizeMMORPGAccountAsync(username, password));
            }
        }

        protected override SettingsProperty<string> getPasswordSettings()
        {
            return Framework.Settings.SettingsBL.StaticAccounts.Credentials_MMORPGEncyptedPassword;
        }

        #endregion // (AccountServiceBase Actions)

        /// <summary>
        /// Queues two steps. The first marks Connecting, which the setter allows only on the sync
        /// context. The second makes the blocking lookup post and routes the outcome back through
        /// RegisterSyncAction: to initAfterSuccessfullyLoggedIn on success, or to Disconnected on
        /// failure.
        /// </summary>
        public void AuthorizeMMORPGAccountAsync(string i_Username, string i_Password)
        {
            // Notify that we start to authorize
            m_Actions.RegisterAction(
                () => { MMORPGConnectionState = eMMORPGConnectionState.Connecting; },
                () =>
                    {
                        // Try to authenticate
                        if (authenticateUser(i_Username, i_Password))
                        {
                            m_Actions.RegisterSyncAction(() => initAfterSuccessfullyLoggedIn(i_Username, i_Password));
                        }
                        else
                        {
                            m_Actions.RegisterSyncAction(() => { MMORPGConnectionState = eMMORPGConnectionState.Disconnected; });
                        }
                    },
                startSyncActionsBlocked: true);
        }
        
        
        /// <summary>
        /// Order matters here. The logged-in user is set first because MMORPGLoggedInUser reads it
        /// back from the model to store the password. Status and state are then set before
        /// successfullConnection is told of the login.
        /// </summary>
        private void initAfterSuccessfullyLoggedIn(string i_Username, string i_Password)
        {
            ((ASBaseModel)Model).internalSetLoggedInUser(new MMORPGAccount(i_Username, this));
            
            MMORPGLoggedInUser.MMORPGPassword = i_Password;

            Model.ConnectionStatus = eCSConnectionStatus.Connected;
            MMORPGConnectionState = eMMORPGConnectionState.Connected;

            successfullConnection(i_Username, i_Password, null);
        }

        /// <summary>
        /// Null when nobody is logged in or the model holds another account type, since it uses an
        /// as cast.
        /// </summary>
        private MMORPGAccount MMORPGLoggedInUser
        {
            get
            {
                VerifySyncOrDie();
                return Model.LoggedInUser as MMORPGAccount;
            }
        }

        #region Login

        /// <summary>
        /// Authenticates the user argasnst MMORPG web service
        /// </summary>
        /// <param name="i_Username">Username to try and logon with.</param>
        /// <param name="i_Password">Password for the user.</param>
        /// <returns>True if the user is authenticated</returns>
        bool authenticateUser(string i_Username, string i_Password)
        {
            bool OK = false;

            var vars = new Dictionary<string, string>()
                           {
                               {"Action", "UserLookup"}, {"Username", i_Username}, {"Password", i_Password}
                           };

            // The whole reply is searched, so any occurrence of 5001 in the text counts as a
            // successful lookup. Any other reply, including an empty one, is a failure.
            string success = postRequestToMMORPG(vars);

            if (success.Contains("5001"))
            {
                OK = true;
            }

            return OK;
        }

        #endregion //(Login)

        /// <summary>
        /// Sends i_Vars as a url-encoded form post and returns the raw reply text. Pairs follow the
        /// dictionary's enumeration order, and keys go in unchanged while values are encoded. For
        /// example, Action=UserLookup and Username=a b give Action=UserLookup&amp;Username=a+b. An
        /// empty dictionary gives an empty body.
        /// </summary>
        string postRequestToMMORPG(Dictionary<string, string> i_Vars)
        {
            string responceFromServer = string.Empty;
            string theQuery = string.Empty;
            string separator = string.Empty;

            foreach (string key in i_Vars.Keys)
            {
                theQuery = theQuery + separator + key + "=" + HttpUtility.UrlEncode(i_Vars[key]);
                separator = "&";
            }

            var mycache = new CredentialCache();
            var godaddyUri = new Uri(k_MMORPGServiceUrl);
            // Basic credentials are registered only for the service URI, through a
            // CredentialCache.
            mycache.Add(godaddyUri, "Basic", new NetworkCredential(k_MMORPGServiceUsername, k_MMORPGServicePassword));

            var request = (HttpWebRequest)WebRequest.Create(k_MMORPGServiceUrl);
            addHeader(ref request, "POST");
            request.Credentials = mycache;
            request.PreAuthenticate = true;

            // A failure while writing the body is logged here, and the method still goes on to
            // request the response. Errors from GetResponse are not caught and reach the caller.
            try
            {
                using (var dataStream_w = new StreamWriter(request.GetRequestStream()))
                {
                    dataStream_w.Write(theQuery);
                }
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex);
            }

            var response = (HttpWebResponse)request.GetResponse();
            using (var dataStream_r = new StreamReader(response.GetResponseStream()))
            {
                responceFromServer = dataStream_r.ReadToEnd();
            }
            return responceFromServer;
        }

        /// <summary>
        /// Sets the form content type that matches the body built in postRequestToMMORPG, the
        /// method passed in, and fixed agent, accept and cache headers.
        /// </summary>
        void addHeader(ref HttpWebRequest p_request, string p_Method)
        {
            p_request.ContentType = "application/x-www-form-urlencoded";
            p_request.Method = p_Method;

            p_request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows CE)";
            p_request.Accept = "*/*";

            p_request.Headers.Add("Accept-Language", "en-us\r\n");
            p_request.Headers.Add("UA-CPU", "x86 \r\n");
            p_request.Headers.Add("Cache-Control", "no-cache\r\n");

            p_request.KeepAlive = true;
        }

        #region Post to wall

        public void ShareMediaElement(IMediaElement i_MediaElement)
        {
            // Only a connected model with an SCapture element leads to an upload; anything else is
            // marked Failed at once without touching the network.
            if (Model.IsConnected && i_MediaElement is SCapture)
            {
                var picture = i_MediaElement as SCapture;

                // Username and password are read here on the calling thread, because
                // MMORPGLoggedInUser checks sync; the queued upload step then works from these
                // copies.
                string username = MMORPGLoggedInUser.AccountID;
                string password = MMORPGLoggedInUser.MMORPGPassword;

                // The first step marks sharing as Started; the second hands the upload to
                // UploadPicture.
                m_Actions.RegisterAction(
                        () => picture.SetSocialNetworkStatus(eSocialNetwork.MMORPG, eSharingStatus.Started),
                        () => UploadPicture(i_MediaElement, username, password),
                        startSyncActionsBlocked: true);
            }
            else
            {
                i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.MMORPG, eSharingStatus.Failed);
            }
        }
        
        void UploadPicture(IMediaElement i_MediaElement, string i_Username, string i_Password)
        {
            // The user's own credentials go in the form fields with the image, while the service
            // credentials are passed separately to UploadImageAsync.
            Dictionary<string, string> collection = new Dictionary<string, string>();

            collection.Add("method", "POST");
            collection.Add("Action", "UploadScreen");
            collection.Add("Username", i_Username);
            collection.Add("Password", i_Password);
            collection.Add("Game", i_MediaElement.GameName);
            collection.Add("Caption", i_MediaElement.ShareText);

            // The upload is audited before it starts, whatever its outcome.
            GAnalyticsAuditerHelper.AuditMediaUpload(i_MediaElement, eSocialNetwork.MMORPG);

            LoginSession.Instance.UploadManager.UploadImageAsync(i_MediaElement, k_MMORPGServiceUrl, collection,
                                                   uploadCallback, eSocialNetwork.MMORPG, "Screenshot", k_MMORPGServiceUsername, k_MMORPGServicePassword, null);
        }

        /// <summary>
        /// Results whose state is not an SCapture are ignored. Otherwise a reply containing 5002
        /// anywhere marks the share successful and audits it, and any other reply marks it Failed.
        /// </summary>
        void uploadCallback(string i_Responce, object i_State, eSocialNetwork i_SocialNetwork)
        {
            var model = i_State as SCapture;

            if (model != null)
            {
                if (i_Responce.Contains("5002"))
                {
                    model.SetSocialNetworkStatus(eSocialNetwork.MMORPG, eSharingStatus.Succesfull);

                    GAnalyticsAuditerHelper.AuditMediaShare(model, eSocialNetwork.MMORPG);
                }
                else
                {
                    model.SetSocialNetworkStatus(eSocialNetwork.MMORPG, eSharingStatus.Failed);
                }
            }
        }

        #endregion

        #region Free game url

        /// <summary>
        /// Returns 1 while the ViewedMMORPGFreeGames setting is false, and 0 once
        /// ViewedMMORPGFreeGames below has set it.
        /// </summary>
        public static int FreeGamesBubliconCount()
        {
            return !Framework.Settings.SettingsBL.StaticGeneral.ViewedMMORPGFreeGames ? 1 : 0;
        }

        public static void ViewedMMORPGFreeGames()
        {
            // The value changes before the save starts, so FreeGamesBubliconCount returns 0 right
            // after this call.
            Framework.Settings.SettingsBL.StaticGeneral.ViewedMMORPGFreeGames.Value = true;
            Framework.Settings.SettingsBL.StaticGeneral.SaveAsync();
        }

        /// <summary>
        /// Downloads the feed on each call and builds a game page URL from it. Any failure, from
        /// the network to an empty list or a missing id attribute, is logged and yields an empty
        /// string.
        /// </summary>
        public static string GetFreeGameURL()
        {
            try
            {
                using (var reader = XmlReader.Create(k_MMORPGFreeGamesUrl))
                {
                    var document = new XmlDocument();
                    document.Load(reader);

                    // The document's first child is taken as the list of game sections.
                    var gamesNode = document.FirstChild;

                    if (gamesNode.ChildNodes.Count == 0)
                    {
                        throw new Exception("There are no games in the url");
                    }

                    // The seed is the current millisecond, 0 to 999. Next(count) returns an index
                    // from 0 to count minus 1, so with 3 sections it picks 0, 1 or 2.
                    int randomChildNode = (new Random(DateTime.Now.Millisecond)).Next(gamesNode.ChildNodes.Count);
                    gamesNode = gamesNode.ChildNodes[randomChildNode];

                    if (gamesNode.ChildNodes.Count == 0)
                    {
                        throw new Exception("There are no games in the sub section");
                    }                    
                    
                    // Only the first entry of the chosen section is used; an id of 42 makes the
                    // URL path end in /game/42.
                    return string.Format(k_MMORPGFreeGameUrlFormat, gamesNode.ChildNodes[0].Attributes["id"].Value);
                }
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "Failed to get free game url", false);
                return "";
            }
        }

        #endregion // (Free game url)
    }
}
