// Stand-in for the Facebook Developer Toolkit's sessions (Facebook.Session): the members the client
// calls. A desktop session builds the login address from "{FacebookLoginUrl}" (an application
// setting; Facebook's address when unset) and takes its keys from the login redirect. Written from
// the callers; not the real library.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using Facebook.Schema.Enums;

namespace Facebook.Session
{
    public abstract class FacebookSession
    {
        public string ApplicationKey { get; set; }
        public string SessionKey { get; set; }
        public string AccessToken { get; set; }
        public long UserId { get; set; }
        public bool SessionExpires { get; set; }
        public List<ExtendedPermissions> RequiredPermissions { get; set; }

        public virtual void Logout()
        {
            SessionKey = null;
            AccessToken = null;
            UserId = 0;
            SessionExpires = false;
        }
    }

    public class DesktopSession : FacebookSession
    {
        public DesktopSession(string applicationKey, string sessionSecret, string sessionKey)
        {
            ApplicationKey = applicationKey;
            SessionKey = sessionKey;
        }

        public bool UseGraphAuth { get; set; }

        internal static string LoginUrl
        {
            get { return ConfigurationManager.AppSettings["FacebookLoginUrl"] ?? "https://www.facebook.com/login.php"; }
        }

        public string GetLoginUrl()
        {
            var query = HttpUtility.ParseQueryString(string.Empty);
            query["api_key"] = ApplicationKey;
            query["v"] = "1.0";
            query["connect_display"] = "popup";
            query["return_session"] = "1";
            query["session_key_only"] = "1";
            query["next"] = "http://www.facebook.com/connect/login_success.html";
            if (RequiredPermissions != null && RequiredPermissions.Count > 0)
            {
                query["req_perms"] = string.Join(",", RequiredPermissions.Select(p => p.ToString()));
            }
            return LoginUrl + "?" + query;
        }

        public void CompleteLogin(Dictionary<string, string> sessionProperties)
        {
            string value;
            if (sessionProperties.TryGetValue("session_key", out value)) SessionKey = value;
            if (sessionProperties.TryGetValue("access_token", out value)) AccessToken = value;
            if (sessionProperties.TryGetValue("uid", out value)) UserId = long.Parse(value);
            if (sessionProperties.TryGetValue("expires", out value)) SessionExpires = value != "0";
        }
    }
}
