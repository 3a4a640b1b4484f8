// Stand-in for the Facebook Developer Toolkit's REST client (Facebook.Rest): the Api object with its
// sub-APIs and session, and the calls the client makes (users.getInfo, stream.get/addLike/removeLike/
// addComment/getComments/publish, status.set, photos.getAlbums/createAlbum/upload, fql.query), posted to
// "{FacebookRestUrl}" (an application setting; Facebook's REST server when unset). Written from the
// callers; not the real library.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using Facebook.Schema;
using Facebook.Schema.Enums;
using Facebook.Session;
using Facebook.Utility;

namespace Facebook.Rest
{
    public class RestBase
    {
        public RestBase(FacebookSession session)
        {
            Session = session;
        }

        public FacebookSession Session { get; private set; }

        internal static string RestUrl
        {
            get { return ConfigurationManager.AppSettings["FacebookRestUrl"] ?? "https://api.facebook.com/restserver.php"; }
        }

        /// <summary>Posts one REST method call and returns the JSON answer; an error_code answer throws.</summary>
        protected string CallMethod(string method, NameValueCollection parameters)
        {
            parameters["method"] = method;
            parameters["format"] = "json";
            parameters["api_key"] = Session.ApplicationKey;
            if (!string.IsNullOrEmpty(Session.AccessToken)) parameters["access_token"] = Session.AccessToken;
            if (!string.IsNullOrEmpty(Session.SessionKey)) parameters["session_key"] = Session.SessionKey;

            string json;
            using (var client = new WebClient())
            {
                json = Encoding.UTF8.GetString(client.UploadValues(RestUrl, parameters));
            }

            var error = new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>;
            if (error != null && error.ContainsKey("error_code"))
            {
                throw new FacebookException(Convert.ToString(error["error_msg"]), Convert.ToInt32(error["error_code"]));
            }
            return json;
        }

        /// <summary>Like CallMethod, with one file sent as multipart form data.</summary>
        protected string CallMethodWithFile(string method, NameValueCollection parameters, string fileName, byte[] data)
        {
            parameters["method"] = method;
            parameters["format"] = "json";
            parameters["api_key"] = Session.ApplicationKey;
            if (!string.IsNullOrEmpty(Session.AccessToken)) parameters["access_token"] = Session.AccessToken;
            if (!string.IsNullOrEmpty(Session.SessionKey)) parameters["session_key"] = Session.SessionKey;

            string boundary = "----" + Guid.NewGuid().ToString("N");
            var body = new System.IO.MemoryStream();
            Action<string> write = text => { byte[] bytes = Encoding.UTF8.GetBytes(text); body.Write(bytes, 0, bytes.Length); };
            foreach (string key in parameters)
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + key + "\"\r\n\r\n" + parameters[key] + "\r\n");
            }
            write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: image/jpeg\r\n\r\n");
            body.Write(data, 0, data.Length);
            write("\r\n--" + boundary + "--\r\n");

            string json;
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
                json = Encoding.UTF8.GetString(client.UploadData(RestUrl, body.ToArray()));
            }
            var error = new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>;
            if (error != null && error.ContainsKey("error_code"))
            {
                throw new FacebookException(Convert.ToString(error["error_msg"]), Convert.ToInt32(error["error_code"]));
            }
            return json;
        }

        private static readonly DateTime s_UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        protected static string ToUnixTime(DateTime time)
        {
            return ((long)(time.ToUniversalTime() - s_UnixEpoch).TotalSeconds).ToString();
        }
    }

    public class Users : RestBase
    {
        public delegate void GetInfoCallback(IList<user> users, object state, FacebookException e);

        public Users(FacebookSession session) : base(session) { }

        public void GetInfoAsync(long uid, GetInfoCallback callback, object state)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var parameters = new NameValueCollection { { "uids", uid.ToString() }, { "fields", "uid,name,pic_small,status" } };
                    var users = new JavaScriptSerializer().Deserialize<List<user>>(CallMethod("users.getInfo", parameters));
                    callback(users, state, null);
                }
                catch (FacebookException e)
                {
                    callback(null, state, e);
                }
                catch (WebException e)
                {
                    callback(null, state, new FacebookException(e.Message, 0));
                }
            });
        }
    }

    public class Marketplace : RestBase
    {
        public Marketplace(FacebookSession session) : base(session) { }
    }

    public class Video : RestBase
    {
        public Video(FacebookSession session) : base(session) { }
    }

    public class Stream : RestBase
    {
        public Stream(FacebookSession session) : base(session) { }

        private class stream_data
        {
            public List<stream_post> posts { get; set; }
        }

        /// <summary>The posts of the viewer's stream, newest first, optionally within a time window.</summary>
        public IList<stream_post> Get(long viewerId, DateTime? startTime, DateTime? endTime, int limit)
        {
            var parameters = new NameValueCollection { { "viewer_id", viewerId.ToString() }, { "limit", limit.ToString() } };
            if (startTime.HasValue) parameters["start_time"] = ToUnixTime(startTime.Value);
            if (endTime.HasValue) parameters["end_time"] = ToUnixTime(endTime.Value);
            var data = new JavaScriptSerializer().Deserialize<stream_data>(CallMethod("stream.get", parameters));
            return (data != null ? data.posts : null) ?? new List<stream_post>();
        }

        public IList<comment> GetComments(string postId)
        {
            return new JavaScriptSerializer().Deserialize<List<comment>>(CallMethod("stream.getComments", new NameValueCollection { { "post_id", postId } })) ?? new List<comment>();
        }

        public void AddLike(string postId)
        {
            CallMethod("stream.addLike", new NameValueCollection { { "post_id", postId } });
        }

        public void RemoveLike(string postId)
        {
            CallMethod("stream.removeLike", new NameValueCollection { { "post_id", postId } });
        }

        public void AddComment(string postId, string comment)
        {
            CallMethod("stream.addComment", new NameValueCollection { { "post_id", postId }, { "comment", comment } });
        }

        /// <summary>Posts a message with a link attached to the user's wall.</summary>
        public void Publish(string message, string link)
        {
            var attachment = new JavaScriptSerializer().Serialize(new Dictionary<string, string> { { "href", link } });
            CallMethod("stream.publish", new NameValueCollection { { "message", message ?? string.Empty }, { "attachment", attachment } });
        }
    }

    public class Photos : RestBase
    {
        public Photos(FacebookSession session) : base(session) { }

        public IList<album> GetAlbums(long uid)
        {
            return new JavaScriptSerializer().Deserialize<List<album>>(CallMethod("photos.getAlbums", new NameValueCollection { { "uid", uid.ToString() } })) ?? new List<album>();
        }

        public album CreateAlbum(string name)
        {
            return new JavaScriptSerializer().Deserialize<album>(CallMethod("photos.createAlbum", new NameValueCollection { { "name", name } }));
        }

        public photo Upload(string aid, string caption, byte[] data)
        {
            var parameters = new NameValueCollection { { "aid", aid }, { "caption", caption ?? string.Empty } };
            return new JavaScriptSerializer().Deserialize<photo>(CallMethodWithFile("photos.upload", parameters, "photo.jpg", data));
        }
    }

    public class Comments : RestBase
    {
        public Comments(FacebookSession session) : base(session) { }
    }

    public class Data : RestBase
    {
        public Data(FacebookSession session) : base(session) { }
    }

    public class Status : RestBase
    {
        public Status(FacebookSession session) : base(session) { }

        public void Set(string status)
        {
            CallMethod("status.set", new NameValueCollection { { "status", status } });
        }
    }

    public class Links : RestBase
    {
        public Links(FacebookSession session) : base(session) { }
    }

    public class Friends : RestBase
    {
        public Friends(FacebookSession session) : base(session) { }
    }

    public class Events : RestBase
    {
        public Events(FacebookSession session) : base(session) { }
    }

    public class Groups : RestBase
    {
        public Groups(FacebookSession session) : base(session) { }
    }

    public class Admin : RestBase
    {
        public Admin(FacebookSession session) : base(session) { }
    }

    public class Profile : RestBase
    {
        public Profile(FacebookSession session) : base(session) { }
    }

    public class Permissions : RestBase
    {
        public Permissions(FacebookSession session) : base(session) { }
    }

    public class Notifications : RestBase
    {
        public Notifications(FacebookSession session) : base(session) { }
    }

    public class Fbml : RestBase
    {
        public Fbml(FacebookSession session) : base(session) { }
    }

    public class Message : RestBase
    {
        public Message(FacebookSession session) : base(session) { }
    }

    public class Intl : RestBase
    {
        public Intl(FacebookSession session) : base(session) { }
    }

    public class Feed : RestBase
    {
        public Feed(FacebookSession session) : base(session) { }
    }

    public class Fql : RestBase
    {
        public Fql(FacebookSession session) : base(session) { }

        /// <summary>Runs one FQL query and returns the JSON answer as it came.</summary>
        public string Query(string query)
        {
            return CallMethod("fql.query", new NameValueCollection { { "query", query } });
        }
    }

    public class LiveMessage : RestBase
    {
        public LiveMessage(FacebookSession session) : base(session) { }
    }

    public class Batch : RestBase
    {
        public Batch(FacebookSession session) : base(session) { }
    }

    public class Pages : RestBase
    {
        public Pages(FacebookSession session) : base(session) { }
    }

    public class Application : RestBase
    {
        public Application(FacebookSession session) : base(session) { }
    }

    public class Api : RestBase
    {
        public Api(FacebookSession session) : base(session)
        {
            Users = new Users(session);
            Marketplace = new Marketplace(session);
            Video = new Video(session);
            Stream = new Stream(session);
            Photos = new Photos(session);
            Comments = new Comments(session);
            Data = new Data(session);
            Status = new Status(session);
            Links = new Links(session);
            Friends = new Friends(session);
            Events = new Events(session);
            Groups = new Groups(session);
            Admin = new Admin(session);
            Profile = new Profile(session);
            Permissions = new Permissions(session);
            Notifications = new Notifications(session);
            Fbml = new Fbml(session);
            Message = new Message(session);
            Intl = new Intl(session);
            Feed = new Feed(session);
            Fql = new Fql(session);
            LiveMessage = new LiveMessage(session);
            Batch = new Batch(session);
            Pages = new Pages(session);
            Application = new Application(session);
        }

        public Users Users { get; private set; }
        public Marketplace Marketplace { get; private set; }
        public Video Video { get; private set; }
        public Stream Stream { get; private set; }
        public Photos Photos { get; private set; }
        public Comments Comments { get; private set; }
        public Data Data { get; private set; }
        public Status Status { get; private set; }
        public Links Links { get; private set; }
        public Friends Friends { get; private set; }
        public Events Events { get; private set; }
        public Groups Groups { get; private set; }
        public Admin Admin { get; private set; }
        public Profile Profile { get; private set; }
        public Permissions Permissions { get; private set; }
        public Notifications Notifications { get; private set; }
        public Fbml Fbml { get; private set; }
        public Message Message { get; private set; }
        public Intl Intl { get; private set; }
        public Feed Feed { get; private set; }
        public Fql Fql { get; private set; }
        public LiveMessage LiveMessage { get; private set; }
        public Batch Batch { get; private set; }
        public Pages Pages { get; private set; }
        public Application Application { get; private set; }

        public string LoginUrl
        {
            get { return ((DesktopSession)Session).GetLoginUrl(); }
        }

        public string LogOffUrl
        {
            get { return "https://www.facebook.com/logout.php?api_key=" + Session.ApplicationKey + "&session_key=" + Session.SessionKey; }
        }

        public string ExtendedPermissionUrl(ExtendedPermissions permission)
        {
            return "https://www.facebook.com/authorize.php?api_key=" + Session.ApplicationKey + "&v=1.0&ext_perm=" + permission;
        }
    }
}
