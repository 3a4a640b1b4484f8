/*
 * Wraps the Facebook REST Api object around a desktop session that uses Graph authentication,
 * forwarding its sections and session values through properties. Login is split in two:
 * ConnectToFacebook returns a login URL only while the session has no key, and CompleteLogin later
 * passes the parsed session properties back into the same desktop session. DisconnectFromFacebook
 * opens the logout page in the application's Facebook browser window with the current access
 * token, whereas LogOff acts on the local session. Every session property reaches the one session
 * created in the constructor through a RestBase cast.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Facebook;
using Facebook.Rest;
using Facebook.Schema;
using Facebook.Schema.Enums;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.FacebookAdapters
{
    public class FacebookApi : IDisposable
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor; every section property and session value is read from
        /// it.
        /// </summary>
        private readonly Api api;

        #endregion Fields

        #region Properties

        #region From Api - don't change order since this simulates the API object

        public Marketplace Marketplace
        {
            get { return api.Marketplace; }
        }

        public Video Video
        {
            get { return api.Video; }
        }

        public Stream Stream
        {
            get { return api.Stream; }
        }

        public Photos Photos
        {
            get { return api.Photos; }
        }

        public Users Users
        {
            get { return api.Users; }
        }

        public Comments Comments
        {
            get { return api.Comments; }
        }

        public Data Data
        {
            get { return api.Data; }
        }

        public Status Status
        {
            get { return api.Status; }
        }

        public Links Links
        {
            get { return api.Links; }
        }

        public Friends Friends
        {
            get { return api.Friends; }
        }

        public Events Events
        {
            get { return api.Events; }
        }

        public Groups Groups
        {
            get { return api.Groups; }
        }

        public Admin Admin
        {
            get { return api.Admin; }
        }

        public Profile Profile
        {
            get { return api.Profile; }
        }

        public Permissions Permissions
        {
            get { return api.Permissions; }
        }

        public Notifications Notifications
        {
            get { return api.Notifications; }
        }

        public Fbml Fbml
        {
            get { return api.Fbml; }
        }

        public Message Message
        {
            get { return api.Message; }
        }

        public Intl Intl
        {
            get { return api.Intl; }
        }

        public Feed Feed
        {
            get { return api.Feed; }
        }

        public Fql Fql
        {
            get { return api.Fql; }
        }

        public LiveMessage LiveMessage
        {
            get { return api.LiveMessage; }
        }

        public Batch Batch
        {
            get { return api.Batch; }
        }

        public Pages Pages
        {
            get { return api.Pages; }
        }

        public Application Application
        {
            get { return api.Application; }
        }

        [Description("Access Key required to use the API")]
        [Category("Facebook")]
        public string ApplicationKey
        {
            get
            {
                // Stored on the session rather than on this wrapper.
                return ((RestBase)api).Session.ApplicationKey;
            }
            set
            {
                ((RestBase)api).Session.ApplicationKey = value;
            }
        }

        #endregion From Api - don't change order since this simulates the API object

        public Api Api
        {
            get { return api; }
        }

        [Browsable(false)]
        public long uid
        {
            get
            {
                return ((RestBase)api).Session.UserId;
            }

            set
            {
                ((RestBase)api).Session.UserId = value;
            }
        }

        [Browsable(false)]
        public string SessionKey
        {
            get
            {
                return ((RestBase)api).Session.SessionKey;
            }
            set
            {
                ((RestBase)api).Session.SessionKey = value;
            }
        }

        [Browsable(false)]
        public string AccessToken
        {
            get
            {
                return ((RestBase)api).Session.AccessToken;
            }
            set
            {
                ((RestBase)api).Session.AccessToken = value;
            }
        }

        [Browsable(false)]
        public bool SessionExpires
        {
            get
            {
                return ((RestBase)api).Session.SessionExpires;
            }
        }

        [Browsable(false)]
        private string LoginUrl
        {
            get { return api.LoginUrl; }
        }

        [Browsable(false)]
        private string LogOffUrl
        {
            get { return api.LogOffUrl; }
        }

        #endregion Properties

        #region Ctor

        public FacebookApi()
        {
            // All three constructor arguments are null; ApplicationKey can be assigned later
            // through its setter.
            var session =
            new Facebook.Session.DesktopSession(
                null,
                null,
                null);

            // Enabled before the Api wraps the session.
            session.UseGraphAuth = true;

            api = new Api(session);
        }

        #endregion Ctor

        #region internal const fields
        /// <summary>
        /// FacebookAccount compares a failed fetch's error code against these two values to decide
        /// whether to sign out.
        /// </summary>
        internal const int API_EC_PARAM_SESSION_KEY = 102;
        internal const int API_EC_PARAM_ACCESS_TOKEN = 190; 
        #endregion

        #region Methods

        [Browsable(false)]
        private string ExtendedPermissionUrl(ExtendedPermissions permission)
        {
            return api.ExtendedPermissionUrl(permission);
        }

        public void ConnectToFacebook()
        {
            // Passes null permissions and drops the returned URL.
            ConnectToFacebook(null);
        }

        /// <summary>
        /// Returns an empty string when the session already holds a key, and the permissions are
        /// then ignored. Otherwise the permissions (null from the parameterless overload) are
        /// stored on the desktop session before its login URL is built, so they are in place when
        /// the URL is produced.
        /// </summary>
        public string ConnectToFacebook(List<ExtendedPermissions> permissions)
        {
            var url = string.Empty;

            if (string.IsNullOrEmpty(((RestBase)api).Session.SessionKey))
            {
                ((Facebook.Session.DesktopSession)((RestBase)api).Session).RequiredPermissions = permissions;
                url = ((Facebook.Session.DesktopSession)((RestBase)api).Session).GetLoginUrl();
            }

            return url;
        }

        public void DisconnectFromFacebook()
        {
            // The access token fills the single {0} placeholder; the local session is left as is,
            // and LogOff handles it separately.
            string logoutUrl = string.Format(FacebookLogoutUrl, AccessToken);
            // The window id is the FacebookBrowser enum name as text.
            LoginSession.Instance.WindowsManagerBL.OpenAuthWindow(logoutUrl, null, null, false, eWindowID.FacebookBrowser.ToString());
        }

        public void LogOff()
        {
            ((RestBase)api).Session.Logout();
        }

        /// <summary>
        /// Releases nothing; the wrapped Api is left as is.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion Methods

        /// <summary>
        /// Expects the properties parsed from the session value of the login-success URL.
        /// </summary>
        internal void CompleteLogin(Dictionary<string, string> sessionProperties)
        {
            ((Facebook.Session.DesktopSession)((RestBase)api).Session).CompleteLogin(sessionProperties);
        }

        /// <summary>
        /// Format template with one placeholder for the access token, used by
        /// DisconnectFromFacebook.
        /// </summary>
        internal static string FacebookLogoutUrl = "https://www.facebook.com/logout.php?access_token={0}&confirm=1&next=http://www.ixnevia.com/facebookLogout.html#FacebookLogout";
    }
}
