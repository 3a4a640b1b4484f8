// Stand-in for the Facebook Developer Toolkit's data types (Facebook.Schema): the fields the client
// reads from users, stream posts, comments, media, albums and photos. Written from the callers; not the real library.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;

namespace Facebook.Schema
{
    public enum FacebookStreamType
    {
        MediaUpload = 247
    }

    public class user_status
    {
        public string message { get; set; }
    }

    public class user
    {
        private Image m_PictureSmall;

        public long uid { get; set; }
        public string name { get; set; }
        public string pic_small { get; set; }
        public user_status status { get; set; } = new user_status();

        /// <summary>The small picture, downloaded from pic_small on first read.</summary>
        public Image picture_small
        {
            get
            {
                if (m_PictureSmall == null && !string.IsNullOrEmpty(pic_small))
                {
                    using (var client = new WebClient())
                    {
                        m_PictureSmall = Image.FromStream(new MemoryStream(client.DownloadData(pic_small)));
                    }
                }
                return m_PictureSmall;
            }
        }
    }

    public class comment
    {
        public string id { get; set; }
        public long fromid { get; set; }
        public string text { get; set; }
        public long time { get; set; }
    }

    public class comment_list
    {
        public List<comment> comment { get; set; } = new List<comment>();
    }

    public class comments
    {
        public int count { get; set; }
        public comment_list comment_list { get; set; } = new comment_list();
    }

    public class uid_list
    {
        public List<long> uid { get; set; } = new List<long>();
    }

    public class likes
    {
        public string href { get; set; }
        public int count { get; set; }
        public bool user_likes { get; set; }
        public uid_list sample { get; set; } = new uid_list();
        public uid_list friends { get; set; } = new uid_list();
    }

    public class stream_photo
    {
    }

    public class stream_media
    {
        public string href { get; set; }
        public string src { get; set; }
        public string type { get; set; }
        public stream_photo photo { get; set; }
    }

    public class attachment_media
    {
        public List<stream_media> stream_media { get; set; } = new List<stream_media>();
    }

    public class attachment
    {
        public string icon { get; set; }
        public attachment_media media { get; set; }
    }

    public class album
    {
        public string aid { get; set; }
        public string name { get; set; }
    }

    public class photo
    {
    }

    public class stream_post
    {
        public string post_id { get; set; }
        public long actor_id { get; set; }
        public string message { get; set; }
        public string type { get; set; }
        public long created_time { get; set; }
        public attachment attachment { get; set; }
        public comments comments { get; set; } = new comments();
        public likes likes { get; set; } = new likes();
    }
}

namespace Facebook.Schema.Enums
{
    public enum ExtendedPermissions
    {
        offline_access = 1,
        publish_stream,
        read_stream,
        status_update,
        photo_upload
    }
}
