/*
 * Posts JSON to a share-page service, either to get a share page URL for a media file or to create
 * a clip, and returns one field from the JSON reply. GenerateUrl and GfycatShare serialize their
 * parameter objects and go through SendPostAsync. SendPostAsync writes the body, sends it with
 * PerformRequest and reads the reply only on a 200-399 status. Every failure along this path, from
 * a bad status to an exception, ends as null rather than an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Http;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Profile;
using IxneVia.Client.BL.Framework.Tracing.Session;
using Ow.Api.Contracts.VideoPage;
using IxneVia.Client.BL.Framework.Common;
using Newtonsoft.Json;

namespace IxneVia.Client.BL.SocialAdapters.Common.VideoPage
{
    /// <summary>
    /// Body of the GenerateUrl request, serialized under the JSON names below; Provider is left out
    /// of the JSON.
    /// </summary>
    [System.Serializable]
    public class GenerateUrlParams
    {
        [JsonProperty("url")]
        public string MediaUrl { get; set; }
        [JsonProperty("gameId")]
        public int GameClassId { get; set; }
        [JsonProperty("gameTitle")]
        public string GameTitle { get; set; }
        [JsonProperty("events")]
        public string[] Events { get; set; }
        [JsonProperty("metadata")]
        public object Metadata { get; set; }
        [JsonIgnore]
        public string Provider{ get; set; }

        public override string ToString()
        {
            return MediaUrl;
        }
    }

    /// <summary>
    /// Body of the clip-share request; the cut is always Start 0 with Duration 60, and the title,
    /// privacy flag and tags are fixed once the object is built.
    /// </summary>
    public class GfycatCreateParams
    {
        public class CutParams
        {
            [JsonProperty("start")]
            public int Start { get; set; }
            [JsonProperty("duration")]
            public int Duration { get; set; }
        }

        public GfycatCreateParams(string title, bool privateMode = false, string[] tags = null)
        {
            Title = title;
            PrivateMode = privateMode;
            Tags = RemoveNullTags(tags);
            MediaUrl = null;
            Cut = new CutParams()
            {
                Start = 0,
                Duration = 60
            };
        }
        /// <summary>
        /// Copies the title, privacy flag and tags from another instance and sets a new media URL,
        /// which is null when omitted; the cut is rebuilt, not copied.
        /// </summary>
        public GfycatCreateParams(GfycatCreateParams paramters, string mediaUrl = null)
        {
            Title = paramters.Title;
            PrivateMode = paramters.PrivateMode;
            Tags = RemoveNullTags(paramters.Tags);
            MediaUrl = mediaUrl;
            Cut = new CutParams()
            {
                Start = 0,
                Duration = 60
            };
        }

        /// <summary>
        /// Drops null and empty tags while keeping their order, so {"a", null, "", "b"} becomes
        /// {"a", "b"}; a null array stays null.
        /// </summary>
        private string[] RemoveNullTags(string[] tags)
        {
            if (tags == null)
                return null;
            return tags.Where(tag => !string.IsNullOrEmpty(tag)).ToArray();
        }

        [JsonProperty("title")]
        public string Title { get; private set; }
        [JsonProperty("private")]
        public bool PrivateMode { get; private set; }
        [JsonProperty("tags")]
        public string[] Tags { get; private set; }
        [JsonProperty("mediaUrl")]
        public string MediaUrl { get; private set; }
        [JsonProperty("cut")]
        public CutParams Cut { get; private set; }
    }

    /// <summary>
    /// Reply shape of the clip-share call; only gfyname is read.
    /// </summary>
    class GfycatShareResponse
    {
        [JsonProperty("gfyname")]
        public string Gfyname { get; set; }
    }

    /// <summary>
    /// Reply shape of GenerateUrl; only url is read.
    /// </summary>
    class Response
    {
        [JsonProperty("url")]
        public string SharePageUrl { get; set; }
    }

    public class VideoPageApi
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(enableNetLogging: false);

        private const string kContentType = "application/json";
        /// <summary>
        /// GenerateUrl posts to the service root, and GfycatShare posts to its gfycat/share path.
        /// </summary>
        private const string kVideoPageApiUrl = "https://api.sharepage.example/";
        private const string kGfycatShareUrl = "https://api.sharepage.example/gfycat/share";

        /// <summary>
        /// 100 * 1024 * 1024 = 104,857,600 bytes.
        /// </summary>
        public const long kMaxVideoFileBytes = 100L * 1024L * 1024L; // 100MB

        /// <summary>
        /// Returns the share page URL, or null when the request fails, the body is empty or parsing
        /// throws.
        /// </summary>
        public static async Task<string> GenerateUrl(GenerateUrlParams parameters)
        {
            try
            {
                var res = await SendPostAsync(kVideoPageApiUrl, parameters);
                if (string.IsNullOrEmpty(res))
                    return null;

                var response = JsonUtils.Deserialize<Response>(res);
                return response.SharePageUrl;
            }
            catch (Exception exp)
            {
                _logger.LogErrorEx("Failed to send a VideoPage API request (GenerateUrl)", exp);
                return null;
            }
        }

        /// <summary>
        /// Returns the created clip's name, under the same null rules as GenerateUrl.
        /// </summary>
        public static async Task<string> GfycatShare(GfycatCreateParams parameters)
        {
            try
            {
                var res = await SendPostAsync(kGfycatShareUrl, parameters);
                if (string.IsNullOrEmpty(res))
                    return null;

                var response = JsonUtils.Deserialize<GfycatShareResponse>(res);
                return response.Gfyname;
            }
            catch (Exception exp)
            {
                _logger.LogErrorEx("Failed to send a VideoPage API request (GfycatShare)", exp);
                return null;
            }
        }

        /// <summary>
        /// Returns the raw reply body or null. A null from PerformRequest makes reading StatusCode
        /// throw, and the catch turns that into null as well.
        /// </summary>
        private static async Task<string> SendPostAsync(string url, object parameters)
        {
            try
            {
                var request = CreateWebRequest(url, "POST");
                var content = JsonUtils.Serialize(parameters);
                // Disposing the writer closes the request stream before the response is requested,
                // as HttpWebRequest expects.
                using (var writer = new StreamWriter(await request.GetRequestStreamAsync()))
                {
                    writer.Write(content);
                    writer.Flush();
                    writer.Close();
                }
                // Disposing the response releases its connection once the body has been read.
                using (var responseParameters = await PerformRequest(request))
                {
                    var status = responseParameters.StatusCode;
                    if (((int)status) < 200 || ((int)status) >= 400)
                    {
                        _logger.LogError(string.Format("Received bad status code ({0}) from VideoPage API", status.ToString()));
                        return null;
                    }
                    using (var reader = new StreamReader(responseParameters.GetResponseStream()))
                    {
                        var responseBody = await reader.ReadToEndAsync();
                        return responseBody;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to send a VideoPage API request", e);
                return null;
            }
        }

        /// <summary>
        /// Works like RestApiRequest's version: error statuses come back as the response carried by
        /// the WebException, and only failures with no response return null.
        /// </summary>
        private static async Task<HttpWebResponse> PerformRequest(HttpWebRequest request)
        {
            try
            {
                var methodParam = (await Task<WebResponse>.Factory.FromAsync(
                    request.BeginGetResponse,
                    request.EndGetResponse, request)) as HttpWebResponse;
                return methodParam;
            }
            catch (WebException webEx)
            {
                if (webEx.Response == null)
                {
                    _logger.LogErrorEx("Failed to send a HTTP request", webEx);
                    return null;
                }
                var resp = webEx.Response as HttpWebResponse;
                return resp;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to send a HTTP request", e);
                return null;
            }
        }

        /// <summary>
        /// Sets only the method plus the JSON content type and Accept; no token, user agent or
        /// extra headers are sent.
        /// </summary>
        private static HttpWebRequest CreateWebRequest(string url, string method)
        {
            var request = System.Net.WebRequest.Create(new Uri(url)) as HttpWebRequest;
            request.Method = method;
            request.ContentType = kContentType;
            request.Accept = kContentType;
            return request;
        }

    }
}
