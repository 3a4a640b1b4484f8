/*
 * Calls an external video page service to create share pages and Gfycat shares for clips.
 * GenerateUrl and GfycatShare serialize their parameter objects to JSON, post them through
 * SendPostAsync and read a single field from the JSON reply. Any failure along the way is logged
 * and becomes a null result. Requests pass through RestApiRequest.ApplyBaseAddress, so the
 * base-address override that redirects the social REST API redirects these fixed URLs too.
 */
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Ixnevia.Social.Common.Video
{
    [Serializable]
    public class GenerateUrlParams
    {
        /// <summary>
        /// The JsonProperty names are the keys sent in the request body.
        /// </summary>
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

        /// <summary>
        /// Excluded from serialization, so it stays local and is never posted.
        /// </summary>
        [JsonIgnore]
        public string Provider { get; set; }

        /// <summary>
        /// Logging or displaying the object shows only its media URL.
        /// </summary>
        public override string ToString()
        {
            return MediaUrl;
        }
    }

    /// <summary>
    /// Both constructors fix the cut at start 0 and duration 60; Cut has a private setter, so
    /// callers can change the range only through the CutParams object itself.
    /// </summary>
    public class GfycatCreateParams
    {
        public GfycatCreateParams(string title, bool privateMode = false, string[] tags = null)
        {
            Title = title;
            PrivateMode = privateMode;
            Tags = RemoveNullTags(tags);
            MediaUrl = null;
            Cut = new CutParams { Start = 0, Duration = 60 };
        }

        /// <summary>
        /// Copies another instance's title, privacy flag and tags, and sets the given media URL;
        /// the source's MediaUrl and Cut are not copied.
        /// </summary>
        public GfycatCreateParams(GfycatCreateParams paramters, string mediaUrl = null)
        {
            Title = paramters.Title;
            PrivateMode = paramters.PrivateMode;
            Tags = RemoveNullTags(paramters.Tags);
            MediaUrl = mediaUrl;
            Cut = new CutParams { Start = 0, Duration = 60 };
        }

        /// <summary>
        /// Drops null and empty tags but keeps a null array null. For example, {"a", null, ""}
        /// becomes {"a"}, and an array holding only empty tags becomes an empty array.
        /// </summary>
        private string[] RemoveNullTags(string[] tags)
        {
            if (tags == null)
            {
                return null;
            }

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

        public class CutParams
        {
            [JsonProperty("start")]
            public int Start { get; set; }

            [JsonProperty("duration")]
            public int Duration { get; set; }
        }
    }

    class GfycatShareResponse
    {
        [JsonProperty("gfyname")]
        public string Gfyname { get; set; }
    }

    class Response
    {
        [JsonProperty("url")]
        public string SharePageUrl { get; set; }
    }

    public class VideoPageApi
    {
        #region Logger

        private static readonly ILogger _logger = LogHelper.GetLogger();

        #endregion

        #region Constants

        private const string kContentType = "application/json";
        private const string kVideoPageApiUrl = "https://api.video-pages.example/";
        private const string kGfycatShareUrl = "https://api.video-pages.example/gfycat/share";

        /// <summary>
        /// 100 * 1024 * 1024 = 104,857,600 bytes.
        /// </summary>
        public const long kMaxVideoFileBytes = 100 * 1024 * 1024;

        #endregion

        #region API

        /// <summary>
        /// Returns the share page URL from the reply's "url" field, or null when the post fails or
        /// the body is empty.
        /// </summary>
        public static async Task<string> GenerateUrl(GenerateUrlParams parameters)
        {
            try
            {
                string response = await SendPostAsync(kVideoPageApiUrl, parameters);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                Response responseMessage = JsonUtils.Deserialize<Response>(response);

                return responseMessage.SharePageUrl;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a VideoPage API request (GenerateUrl)", ex);

                return null;
            }
        }

        /// <summary>
        /// Follows the same flow as GenerateUrl, returning the reply's "gfyname" field.
        /// </summary>
        public static async Task<string> GfycatShare(GfycatCreateParams parameters)
        {
            try
            {
                string response = await SendPostAsync(kGfycatShareUrl, parameters);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                GfycatShareResponse responseMessage = JsonUtils.Deserialize<GfycatShareResponse>(response);

                return responseMessage.Gfyname;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a VideoPage API request (GfycatShare)", ex);

                return null;
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Returns the raw body only for statuses 200 to 399. Any other status, an absent response
        /// or an exception gives null, so callers can't tell these cases apart.
        /// </summary>
        private static async Task<string> SendPostAsync(string url, object parameters)
        {
            try
            {
                HttpWebRequest request = CreateWebRequest(url, "POST");

                string content = JsonUtils.Serialize(parameters);

                using (StreamWriter writer = new StreamWriter(await request.GetRequestStreamAsync()))
                {
                    writer.Write(content);
                    writer.Flush();
                    writer.Close();
                }

                // When PerformRequest returns null, reading StatusCode throws, and the outer catch
                // turns that into a null result.
                using (HttpWebResponse response = await PerformRequest(request))
                {
                    HttpStatusCode method_result = response.StatusCode;

                    if ((int)method_result < 200 || (int)method_result >= 400)
                    {
                        _logger.LogError($"Received bad status code ({method_result.ToString()}) from VideoPage API");

                        return null;
                    }

                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        return await reader.ReadToEndAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a VideoPage API request", ex);

                return null;
            }
        }

        /// <summary>
        /// Maps responses the same way as RestApiRequest.PerformRequest: an error status carried by
        /// a WebException comes back as a normal response so its code can be checked.
        /// </summary>
        private static async Task<HttpWebResponse> PerformRequest(HttpWebRequest request)
        {
            try
            {
                HttpWebResponse response = await Task<WebResponse>.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, request) as HttpWebResponse;

                return response;
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    _logger.LogErrorEx("Failed to send a HTTP request", ex);

                    return null;
                }

                return ex.Response as HttpWebResponse;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a HTTP request", ex);

                return null;
            }
        }

        private static HttpWebRequest CreateWebRequest(string url, string method)
        {
            // Unlike RestApiRequest, this sets no Authorization or User-Agent header.
            HttpWebRequest request = WebRequest.Create(new Uri(RestApiRequest.ApplyBaseAddress(url))) as HttpWebRequest;

            request.Method = method;
            request.ContentType = kContentType;
            request.Accept = kContentType;

            return request;
        }

        #endregion
    }
}
