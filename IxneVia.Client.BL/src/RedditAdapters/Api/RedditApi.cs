/*
 * Wraps Reddit's OAuth REST endpoints for one signed-in account. Setting a token checks it against
 * the user-info endpoint and reports logging in, logged in or logged out to the delegate. The user
 * query, subreddit search and both post kinds report failures as an ApiStatus paired with the
 * result. Each checks the rate-limit headers before the transport status and only then parses the
 * body. An image post runs three steps in order: request an upload lease, send the file as
 * multipart form data to the leased URL, then submit a post that points at the uploaded location.
 * The _disconnected flag is shared state that gates the user query and the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.Client.BL.RedditAdapters.Api
{
    /// <summary>
    /// Implementing IRestApiRequestDelegate lets the class pass itself to every RestApiRequest it
    /// creates.
    /// </summary>
    public class RedditApi : IRedditApi, IRestApiRequestDelegate
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        private const string kRedditBaseApiUrl          = "https://oauth.reddit.com/api/";
        private const string kRedditUserUrl             = kRedditBaseApiUrl + "v1/me";
        private const string kRedditSubmitUrl           = kRedditBaseApiUrl + "submit?raw_json=1";
        /// <summary>
        /// The four placeholders are subreddit, title, kind and url, in that order, and every other
        /// form field is fixed. Callers fill kind with "link" or "image".
        /// </summary>
        private const string kRedditSubmitContent       = "api_type=json&sr={0}&submit_type=subreddit&title={1}&spoiler=false&nsfw=false&original_content=false&post_category&post_to_twitter=false&kind={2}&sendreplies=true&url={3}&validate_on_submit=true";

        private const string kRedditImageInitUrl        = kRedditBaseApiUrl + "media/asset.json?raw_json=1";
        /// <summary>
        /// The placeholders are the asset's file name and its URL-encoded MIME type.
        /// </summary>
        private const string kRedditImageInitContent    = "filepath={0}&mimetype={1}";
        
        /// <summary>
        /// {0} receives the search text exactly as SearchSubreddits is given it.
        /// </summary>
        private const string kRedditSearchUrl           = kRedditBaseApiUrl + "subreddit_autocomplete.json?query={0}&raw_json=1";

        /// <summary>
        /// Formatted once in the constructor with the client id and the current app version.
        /// </summary>
        private const string kHeaderUserAgent           = "Windows NT 10.0:{0}:{1} (by /u/ixnevia_team)";
        /// <summary>
        /// QuotaExceeded reads these response headers. Only Remaining decides the result, and Reset
        /// is logged and sent with the analytics event.
        /// </summary>
        private const string kHeaderRatelimitUsed       = "X-Ratelimit-Used";
        private const string kHeaderRatelimitRemaining  = "X-Ratelimit-Remaining";
        private const string kHeaderRatelimitReset      = "X-Ratelimit-Reset";

        private IRedditApiDelegate _delegate = null;
        /// <summary>
        /// Shared request used for the GET calls and the image upload. Form posts build their own
        /// request instead.
        /// </summary>
        private RestApiRequest _apiRequest = null;

        public string CurrentToken { get; private set; }

        /// <summary>
        /// Starts true, so the user query and the search return Disconnected until a non-empty
        /// token has started a login.
        /// </summary>
        private bool _disconnected = true;

        public RedditApi(IRedditApiDelegate apiDelegate)
        {
            _delegate = apiDelegate;
            _apiRequest = new RestApiRequest(this, new RestApiRequestConfig());
            _apiRequest.SetUserAgent(string.Format(kHeaderUserAgent, RedditService.GetClientId(), LoginSession.CurrentVersion));
        }

        public void SetToken(string token)
        {
            // Clearing first means a null or empty token leaves the object with no token and
            // marked disconnected. Unlike Disconnect, Clear does not call OnLoggedOut.
            Clear();

            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            CurrentToken = token;
            // StartLoginAsync is async void, so SetToken returns before validation finishes. The
            // outcome arrives only through the delegate callbacks.
            StartLoginAsync();
        }

        public string GetToken()
        {
            // With no token this returns an empty string rather than a bare "Bearer ". A token
            // "abc" becomes "Bearer abc".
            if (string.IsNullOrEmpty(CurrentToken))
            {
                return string.Empty;
            }

            return $"Bearer {CurrentToken}";
        }

        private void Clear()
        {
            CurrentToken = string.Empty;
            _disconnected = true;
        }

        private async void StartLoginAsync()
        {
            _delegate.OnLoggingIn();

            // The flag must be cleared before GetUserInfoAsync runs, because that method returns
            // Disconnected while the flag is set.
            _disconnected = false;

            var userInfoRes = await GetUserInfoAsync();
            if (!userInfoRes.Key.Success)
            {
                // _disconnected is false at this point, so Disconnect clears the token and calls
                // OnLoggedOut.
                Disconnect();
                return;
            }
            
            _delegate.OnLoggedIn(userInfoRes.Value);
        }

        public void Disconnect()
        {
            // The guard makes repeated calls, or a call made before any login, do nothing. As a
            // result OnLoggedOut fires at most once after each successful start of a login.
            if (_disconnected)
            {
                return;
            }

            Clear();
            _delegate.OnLoggedOut();
        }

        public async Task<KeyValuePair<ApiStatus, RedditUser>> GetUserInfoAsync()
        {
            if (_disconnected)
            {
                return new KeyValuePair<ApiStatus, RedditUser>(ApiStatus.Create(false, ApiStatus.Error.Disconnected), null);
            }

            var response = await _apiRequest.GetAsync(kRedditUserUrl);
            // The quota is checked before the success flag, so a response reporting zero remaining
            // requests yields QuotaReached whatever its status.
            if (QuotaExceeded(response.Value))
            {
                return new KeyValuePair<ApiStatus, RedditUser>(ApiStatus.Create(false, ApiStatus.Error.QuotaReached), null);
            }

            if (!response.Key.Success)
            {
                return new KeyValuePair<ApiStatus, RedditUser>(ApiStatus.Create(false, response.Key.ErrorCode), null);
            }

            var user = JsonUtils.Deserialize<RedditUser>(response.Value.Body);
            if (user == null)
            {
                return new KeyValuePair<ApiStatus, RedditUser>(ApiStatus.Create(false, ApiStatus.Error.ResponseParseFailure), null);
            }
            else if (user.Info == null)
            {
                // in case there is no r/u, set the info manually
                user.Info = new UserSubreddit
                {
                    Avatar      = null,
                    DisplayName = "u/" + user.Name
                };
            }

            return new KeyValuePair<ApiStatus, RedditUser>(ApiStatus.Create(true, ApiStatus.Error.Ok), user);
        }

        public async Task<KeyValuePair<ApiStatus, List<Subreddit>>> SearchSubreddits(string query)
        {
            if (_disconnected)
            {
                return new KeyValuePair<ApiStatus, List<Subreddit>>(ApiStatus.Create(false, ApiStatus.Error.Disconnected), null);
            }

            string url = String.Format(kRedditSearchUrl, query);
            var response = await _apiRequest.GetAsync(url);
            if (QuotaExceeded(response.Value))
            {
                return new KeyValuePair<ApiStatus, List<Subreddit>>(ApiStatus.Create(false, ApiStatus.Error.QuotaReached), null);
            }

            if (!response.Key.Success)
            {
                return new KeyValuePair<ApiStatus, List<Subreddit>>(ApiStatus.Create(false, response.Key.ErrorCode), null);
            }

            var subredditContainer = JsonUtils.Deserialize<SubredditContainer>(response.Value.Body);
            if (subredditContainer == null)
            {
                return new KeyValuePair<ApiStatus, List<Subreddit>>(ApiStatus.Create(false, ApiStatus.Error.ResponseParseFailure), null);
            }

            // Sorts the list in place, largest first, because b is compared to a. Subscriber
            // counts 10, 500 and 50 come out as 500, 50, 10.
            subredditContainer.Subreddits.Sort((Subreddit a, Subreddit b) =>
            {
                return b.NumSubscribers.CompareTo(a.NumSubscribers);
            });

            return new KeyValuePair<ApiStatus, List<Subreddit>>(ApiStatus.Create(true, ApiStatus.Error.Ok), subredditContainer.Subreddits);
        }

        public async Task<KeyValuePair<ApiStatus, string>> SubmitLinkPost(RedditShareParams shareParams, string sharePageUrl)
        {
            // The subreddit goes into the form body as given. The title and the shared page URL
            // are URL-encoded.
            var content = string.Format(kRedditSubmitContent, 
                shareParams.Subreddit,
                HttpUtility.UrlEncode(shareParams.Title),
                "link",
                HttpUtility.UrlEncode(sharePageUrl));

            // Link posts skip any upload and go straight to SubmitPost, which returns the post URL
            // or an error.
            return await this.SubmitPost(content);
        }

        public async Task<KeyValuePair<ApiStatus, string>> SubmitImagePost(RedditShareParams shareParams)
        {
            //where the magic happens

            //Step 1: Init the upload. send an API request with the required params.
            string imageFilename = shareParams.Asset.Name;
            // The MIME type is derived from the file extension, so "photo.png" gives "image/png".
            string imageMimeType = MimeMapping.GetMimeMapping(imageFilename);

            var content = String.Format(kRedditImageInitContent, imageFilename, HttpUtility.UrlEncode(imageMimeType));

            // This fresh request carries the form content type. _apiRequest is not given one here.
            RestApiRequest tempApiRequest = new RestApiRequest(this, new RestApiRequestConfig());
            tempApiRequest.SetContentType("application/x-www-form-urlencoded");

            var response = await tempApiRequest.PostAsync(kRedditImageInitUrl, content);
            if (QuotaExceeded(response.Value))
            {
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.QuotaReached), null);
            }

            if (!response.Key.Success)
            {
                _logger.LogError("Failed to initiate image upload");
                // This returns the transport status unchanged, whereas most other paths rebuild a
                // status from its ErrorCode.
                return new KeyValuePair<ApiStatus, string>(response.Key, null);
            }

            dynamic responseData = JsonConvert.DeserializeObject(response.Value.Body);

            if (responseData["args"] == null || responseData["args"]["action"] == null || responseData["args"]["fields"] == null)
            {
                _logger.LogError("Failed to parse upload initialization response");
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            }

            //NOTE: here we are reading values from the json without serialization since we hit a case where reddit sent
            // the fields as numbers as apposed to their usual strings in which case the serialization code failed
            string uploadUrl = "https:" + (string)responseData["args"]["action"];


            JArray fields = responseData["args"]["fields"];
            if (string.IsNullOrEmpty(uploadUrl) || fields == null)
            {
                _logger.LogError("Failed to extract upload URL or fields");
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            }


            //Step 2: Upload the image with a new request, this time as a multipart/form-data request.
            KeyValuePair<ApiStatus, string> uploadResponse;
            try
            {
                // FileShare.ReadWrite lets the file open even while another handle has it open for
                // writing.
                using (var source = new System.IO.FileStream(shareParams.Asset.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    byte[] imageBytes = new byte[source.Length];
                    // The whole file is read into memory before the form is built.
                    source.Read(imageBytes, 0, (int)(source.Length));
                    
                    MultipartFormDataContent form = new MultipartFormDataContent();
                    // Every lease field is added as a string part, in the order received, ahead of
                    // the file part.
                    foreach (var field in fields)
                    {
                        //some reddit post fields are sent as numbers...
                        //using Value<string> caused a JsonReaderException: Could not cast
                        form.Add(new StringContent((string)field["value"]), (string)field["name"]);
                    }

                    // The file part comes last, under the form name "file", with the asset's own
                    // name as its file name.
                    form.Add(new ByteArrayContent(imageBytes, 0, (int)(source.Length)), "file", shareParams.Asset.Name);
                    // The upload goes through the shared _apiRequest. The value of the returned
                    // pair is the response body, which is parsed as XML below.
                    uploadResponse = await _apiRequest.SubmitFormAsync(uploadUrl, form);
                }
            }

            catch(Exception e)
            {
                _logger.LogErrorEx("Failed to upload image", e);
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            }
            

            // A failed upload returns the upload's status as it came back.
            if (!uploadResponse.Key.Success)
            {
                _logger.LogError("Failed to uploaded image");
                return new KeyValuePair<ApiStatus, string>(uploadResponse.Key, null);
            }


            //Step3: Extract the image location from the response and post it to r/
            try
            {
                XmlDocument xml = new XmlDocument();
                // With no resolver, loading the XML fetches no external DTDs or entities.
                xml.XmlResolver = null;
                xml.LoadXml(uploadResponse.Value);
                //there is a cleaner way to do this in System.Linq.XML but I didn't want to create a
                //dependency on a DLL that wasn't included from the start.
                var imageUrl = xml["PostResponse"]["Location"].InnerText;
                // Reuses the submit template with kind "image" and the URL-encoded uploaded
                // location as url. If the PostResponse/Location element is missing, the indexer
                // throws and the catch below reports UnknownError.
                content = String.Format(kRedditSubmitContent, 
                    shareParams.Subreddit,
                    HttpUtility.UrlEncode(shareParams.Title),
                    "image",
                    HttpUtility.UrlEncode(imageUrl));

            }

            catch(Exception e)
            {
                _logger.LogErrorEx("Failed to extract image location from response", e);
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            }

            // isImagePost lets SubmitPost accept a websocket URL when Reddit returns no post URL.
            return await this.SubmitPost(content, isImagePost: true);
        }
        
        /// <summary>
        /// Posts the form to the submit endpoint and reads a body shaped as
        /// {"json":{"errors":[...],"data":{...}}}. The returned string is the post URL, a websocket
        /// URL for image posts, or Reddit's error message.
        /// </summary>
        private async Task<KeyValuePair<ApiStatus, string>> SubmitPost(string content, bool isImagePost = false)
        {
            RestApiRequest tempApiRequest = new RestApiRequest(this, new RestApiRequestConfig());
            tempApiRequest.SetContentType("application/x-www-form-urlencoded");

            var REST_response = await tempApiRequest.PostAsync(RedditApi.kRedditSubmitUrl, content);
            if (QuotaExceeded(REST_response.Value))
            {
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.QuotaReached), null);
            }
            
            if(!REST_response.Key.Success)
            {
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, REST_response.Key.ErrorCode), null);
            }
            
            //Step1
            dynamic responseData = JsonConvert.DeserializeObject(REST_response.Value.Body);

            // A body without json.errors counts as a parse failure. An empty errors array is the
            // normal success case.
            if(responseData["json"] == null || responseData["json"]["errors"] == null)
            {
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.ResponseParseFailure), null);
            }

            JArray apiErrors = null;
            // If errors cannot be cast to a JArray, the failure is logged and treated as no
            // errors, and parsing moves on to data.
            try
            {
                apiErrors = responseData["json"]["errors"];
            }
            catch(Exception e)
            {
                _logger.LogErrorEx("Failed to parse reddit post errors", e);
            }

            // Any entry in errors takes the detailed path. The string returned there is Reddit's
            // message text, not a URL.
            if (apiErrors != null && apiErrors.Children().Count() > 0)
            {
                // parse detailed error
                _logger.LogError($"Error when trying to post to Reddit: {apiErrors}");
                return CreateDetailedApiStatusError(responseData);
            }

            string postLocation = null;

            try
            {
                // A missing data object makes the dynamic access throw, which is reported as
                // ResponseParseFailure.
                postLocation = (string)responseData["json"]["data"]["url"];
            }
            catch(Exception e)
            {
                _logger.LogErrorEx("Failed to parse post data", e);
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.ResponseParseFailure), null);
            }
            

            // A null or empty url ends as an UnknownError for link posts. For image posts it falls
            // back to the websocket URL.
            if (string.IsNullOrEmpty(postLocation))
            {
                //NOTE: for media posts (video, gifs, images), Reddit returns a websocket URL
                //we need to parse and listen to in order to get the post URL
                if (isImagePost)
                {
                    try
                    {
                        // The websocket URL is returned as the location. Turning it into the final
                        // post URL is left to the caller.
                        postLocation = (string)responseData["json"]["data"]["websocket_url"];
                    }
                    catch(Exception e)
                    {
                        _logger.LogErrorEx("Failed to parse Websocket url", e);
                        return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.ResponseParseFailure), null);
                    }
                }
                
                else
                {
                    _logger.LogError("Failed to get get url");
                    return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
                }
            }

            // Success carries either the post URL or, for an image post with no url, the websocket
            // URL.
            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(true, ApiStatus.Error.Ok), postLocation);
        }
        
        /// <summary>
        /// Reads only the first error entry, an array whose element 0 is the code and element 1 the
        /// message. ["RATELIMIT", "text", ...] gives RateLimit with message "text", and
        /// "SUBREDDIT_NOEXIST" gives NotFound. Any other code keeps UnknownError.
        /// </summary>
        private static KeyValuePair<ApiStatus, string> CreateDetailedApiStatusError(dynamic response)
        {
            var retval = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
            var message = string.Empty;

            dynamic json = response["json"];

            // https://www.reddit.com/dev/api/
            // ERROR_TYPE equals an error code - https://github.com/reddit-archive/reddit/blob/master/r2/r2/lib/errors.py
            // Note, This list is not complete, but providing a hint that it contains detail information
            try
            {
                dynamic error_item = json["errors"][0];
                string error_code = (string)error_item[0];
                if (error_code == "SUBREDDIT_NOEXIST")
                {
                    retval.ErrorCode = ApiStatus.Error.NotFound;
                }
                else if (error_code == "RATELIMIT")
                {
                    retval.ErrorCode = ApiStatus.Error.RateLimit;
                }
                message = (string)error_item[1];
            }
            catch (Exception e)
            {
                // If the entry has a different shape, the status stays UnknownError and the
                // message stays empty, unless the code was already read and mapped before the
                // exception.
                _logger.LogErrorEx("Failed to create detailed api status error", e);
            }

            return new KeyValuePair<ApiStatus, string>(retval, message);
        }

        /// <summary>
        /// Returns true only when X-Ratelimit-Remaining is present and parses to zero: "0.0" gives
        /// true, "12.0" gives false. A missing header gives false, and any exception while reading
        /// or parsing is logged and also gives false.
        /// </summary>
        private bool QuotaExceeded(ApiResponse response)
        {
            try
            {
                var remaining = response.Headers[kHeaderRatelimitRemaining];
                var used      = response.Headers[kHeaderRatelimitUsed];
                var reset     = response.Headers[kHeaderRatelimitReset];

                if (remaining != null && float.Parse(remaining) == 0)
                {
                    _logger.LogInfo("Request limit reached. Period resets in " + int.Parse(reset));
                    // The analytics call is not awaited. It sends the raw reset header value as
                    // time_remaining.
                    LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.GeneralEvent_Reddit_RateLimitReached, 8.0, new Dictionary<string, string>() { { "time_remaining", reset } });

                    return true;
                }
            }
            catch(Exception e)
            {
                _logger.LogErrorEx("Failed to parse rate limit headers", e);
            }

            return false;
        }

    }
}
