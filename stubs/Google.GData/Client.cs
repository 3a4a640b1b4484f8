// Stand-in for the Google GData client library (Google.GData.Client, Google.GData.YouTube,
// Google.GData.Extensions.MediaRss, Google.YouTube): the members the client calls. ClientLogin is
// a form POST to "{GDataClientLoginUrl}" (an application setting; Google's address when unset)
// answered by "Auth=<token>" lines; the video entry writes itself as Atom XML. Written from the
// callers; not the real library.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml;

namespace Google.GData.Client
{
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message) : base(message) { }
    }

    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message) : base(message) { }
    }

    public class MediaFileSource
    {
        public MediaFileSource(string fileName, string contentType)
        {
        }
    }

    public class AtomEntry
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Keywords { get; set; }
        public List<Extensions.MediaRss.MediaCategory> Categories { get; } = new List<Extensions.MediaRss.MediaCategory>();
        public bool Private { get; set; }

        /// <summary>Writes the entry as an Atom entry with its media group.</summary>
        public void SaveToXml(Stream stream)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                const string atom = "http://www.w3.org/2005/Atom";
                const string media = "http://search.yahoo.com/mrss/";
                const string yt = "http://gdata.youtube.com/schemas/2007";
                writer.WriteStartElement("entry", atom);
                writer.WriteAttributeString("xmlns", "media", null, media);
                writer.WriteAttributeString("xmlns", "yt", null, yt);
                writer.WriteStartElement("group", media);
                writer.WriteElementString("title", media, Title ?? string.Empty);
                writer.WriteElementString("description", media, Description ?? string.Empty);
                writer.WriteElementString("keywords", media, Keywords ?? string.Empty);
                foreach (var category in Categories)
                {
                    writer.WriteStartElement("category", media);
                    writer.WriteAttributeString("scheme", category.Scheme);
                    writer.WriteString(category.Value);
                    writer.WriteEndElement();
                }
                if (Private)
                {
                    writer.WriteElementString("private", yt, string.Empty);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            stream.Position = 0;
        }
    }

    public abstract class Service
    {
        private static readonly HttpClient s_Client = new HttpClient();
        private readonly string m_ServiceName;
        private readonly string m_ApplicationName;
        private string m_UserName;
        private string m_Password;

        protected Service(string serviceName, string applicationName)
        {
            m_ServiceName = serviceName;
            m_ApplicationName = applicationName;
        }

        public static string ClientLoginUrl { get; set; } = ConfigurationManager.AppSettings["GDataClientLoginUrl"] ?? "https://www.google.com/accounts/ClientLogin";

        public void setUserCredentials(string username, string password)
        {
            m_UserName = username;
            m_Password = password;
        }

        /// <summary>Signs in with the credentials and returns the "Auth" token.</summary>
        public string QueryClientLoginToken()
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "accountType", "HOSTED_OR_GOOGLE" },
                { "Email", m_UserName ?? string.Empty },
                { "Passwd", m_Password ?? string.Empty },
                { "service", m_ServiceName },
                { "source", m_ApplicationName ?? string.Empty }
            });
            using (HttpResponseMessage response = s_Client.PostAsync(ClientLoginUrl, form).Result)
            {
                string body = response.Content.ReadAsStringAsync().Result;
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new InvalidCredentialsException("Invalid credentials");
                }
                if (!response.IsSuccessStatusCode)
                {
                    throw new GDataRequestException("ClientLogin failed: " + (int)response.StatusCode);
                }
                foreach (string line in body.Split('\n'))
                {
                    if (line.StartsWith("Auth=", StringComparison.Ordinal))
                    {
                        return line.Substring("Auth=".Length).Trim();
                    }
                }
                throw new GDataRequestException("ClientLogin answer holds no token");
            }
        }
    }
}

namespace Google.GData.Extensions.MediaRss
{
    public class MediaTitle
    {
        public MediaTitle(string value)
        {
        }
    }

    public class MediaCategory
    {
        public MediaCategory(string value, string scheme)
        {
            Value = value;
            Scheme = scheme;
        }

        public string Value { get; private set; }
        public string Scheme { get; private set; }
    }

    public class MediaContent
    {
    }

    public class MediaThumbnail
    {
    }
}

namespace Google.GData.YouTube
{
    using Google.GData.Client;
    using Google.GData.Extensions.MediaRss;

    public class YouTubeService : Service
    {
        public YouTubeService(string applicationName, string developerKey) : base("youtube", applicationName)
        {
        }
    }

    public class Rating
    {
    }

    public class MediaGroup
    {
        public MediaTitle Title { get; set; }
        public Rating Rating { get; set; }
    }

    public class YouTubeEntry : AtomEntry
    {
        public MediaFileSource MediaSource { get; set; }
        public string Location { get; set; }

        public AtomEntry AtomEntry
        {
            get { return this; }
        }
    }
}

namespace Google.YouTube
{
    using Google.GData.Extensions.MediaRss;
    using Google.GData.YouTube;

    public class VideoStatus
    {
        public string Name { get; set; }
    }

    public class Video
    {
        public YouTubeEntry YouTubeEntry { get; } = new YouTubeEntry();

        public string Title
        {
            get { return YouTubeEntry.Title; }
            set { YouTubeEntry.Title = value; }
        }

        public string Description
        {
            get { return YouTubeEntry.Description; }
            set { YouTubeEntry.Description = value; }
        }

        public string Keywords
        {
            get { return YouTubeEntry.Keywords; }
            set { YouTubeEntry.Keywords = value; }
        }

        public List<MediaCategory> Tags
        {
            get { return YouTubeEntry.Categories; }
        }

        public MediaGroup Media { get; set; }
        public bool IsDraft { get; set; }
        public VideoStatus Status { get; set; }
        public bool ReadOnly { get; set; }
        public double RatingAverage { get; set; }
        public int ViewCount { get; set; }
        public List<MediaThumbnail> Thumbnails { get; } = new List<MediaThumbnail>();
        public List<MediaContent> Contents { get; } = new List<MediaContent>();
    }
}
