/*
 * Wraps the Reddit OAuth REST endpoints for one signed-in account. A token given to SetToken
 * starts an asynchronous login that fetches the user and reports progress to the
 * IRedditApiDelegate, and Disconnect reports logout. The _disconnected flag gates the user, flair
 * and subreddit queries, which share one RestApiRequest whose user agent is built from the client
 * id and version. Link, text and image posts all end in SubmitPost, which form-encodes a body from
 * one template and reads the post address or Reddit's error list from the JSON reply. Each API
 * response is checked against the rate-limit headers before its status, and results come back as
 * an ApiStatus paired with a value, null on most failures.
 */
namespace Ixnevia.Social.Reddit.Api;

using Ixnevia.Social.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

public class RedditApi : IRedditApi, IRestApiRequestDelegate
{
    private const string kRedditBaseApiUrl = "https://oauth.reddit.com/api/";
    private const string kRedditUserUrl = kRedditBaseApiUrl + "v1/me";
    private const string kRedditSubmitUrl = kRedditBaseApiUrl + "submit?raw_json=1";
    /// <summary>
    /// Positional slots: {0} subreddit, {1} title, {2} kind ("link", "self" or "image"), {3} the
    /// url or text value, {4} flair id; callers encode values before they fill it.
    /// </summary>
    private const string kRedditSubmitContent = "api_type=json&sr={0}&submit_type=subreddit&title={1}&spoiler=false&nsfw=false&original_content=false&post_category&post_to_twitter=false&kind={2}&sendreplies=true&url={3}&flair_id={4}&validate_on_submit=true";

    private const string kRedditImageInitUrl = kRedditBaseApiUrl + "media/asset.json?raw_json=1";
    /// <summary>
    /// Asset registration body for image posts: {0} file name and {1} URL-encoded MIME type.
    /// </summary>
    private const string kRedditImageInitContent = "filepath={0}&mimetype={1}";

    private const string kRedditSearchUrl = kRedditBaseApiUrl + "subreddit_autocomplete.json?query={0}&raw_json=1";
    private const string kRedditSubredditFlairsUrl = "https://oauth.reddit.com/r/{0}/api/link_flair_v2";

    /// <summary>
    /// Filled once in the constructor with the client id and the client version number.
    /// </summary>
    private const string kHeaderUserAgent = "Windows NT 10.0:{0}:{1} (by /u/ixnevia_team)";

    /// <summary>
    /// Header names read by QuotaExceeded; only Remaining decides the result, while Reset's value
    /// is logged and forwarded with the analytics counter.
    /// </summary>
    private const string kHeaderRatelimitUsed = "X-Ratelimit-Used";
    private const string kHeaderRatelimitRemaining = "X-Ratelimit-Remaining";
    private const string kHeaderRatelimitReset = "X-Ratelimit-Reset";

    private static readonly ILogger _logger = LogHelper.GetLogger();

    private readonly IxneVia.BL.Interfaces.Services.IIxneviaServerService _ixneviaService;

    /// <summary>
    /// Receives the OnLoggingIn, OnLoggedIn and OnLoggedOut callbacks.
    /// </summary>
    private IRedditApiDelegate _delegate;
    /// <summary>
    /// Shared by the GET queries and the multipart upload; form POSTs build their own request so
    /// this one's content type stays unchanged.
    /// </summary>
    private RestApiRequest _apiRequest;

    /// <summary>
    /// Holds the bare token; GetToken adds the "Bearer " prefix.
    /// </summary>
    public string CurrentToken { get; private set; }

    /// <summary>
    /// Starts true, so every gated query answers Disconnected until a login begins.
    /// </summary>
    private bool _disconnected = true;

    public RedditApi(IRedditApiDelegate apiDelegate, IxneVia.BL.Interfaces.Services.IIxneviaServerService ixneviaService)
    {
        _delegate = apiDelegate;
        _ixneviaService = ixneviaService;
        // This object is passed as the request delegate.
        _apiRequest = new RestApiRequest(this, new RestApiRequestConfig());
        _apiRequest.SetUserAgent(string.Format(kHeaderUserAgent, RedditService.GetClientId(), Ixnevia.Client.VersionNumber.VERSION_NUMBER));
    }

    public void SetToken(string token)
    {
        // Clearing first sets _disconnected without calling OnLoggedOut, so replacing one token
        // with another fires no logout; an empty or null token leaves the object cleared with no
        // callbacks at all.
        Clear();
        if (string.IsNullOrEmpty(token))
        {
            return;
        }

        CurrentToken = token;
        // Not awaited: SetToken returns before the login finishes, and the delegate learns the
        // outcome through its callbacks.
        StartLoginAsync();
    }

    public string GetToken()
    {
        // For example, a stored token "abc" yields "Bearer abc"; with no token the result is an
        // empty string rather than a bare prefix.
        if (string.IsNullOrEmpty(CurrentToken)) return string.Empty;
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
        // Must be cleared before GetUserInfoAsync, which otherwise returns Disconnected without
        // any request.
        _disconnected = false;
        var status = await GetUserInfoAsync();
        if (!status.Key.Success)
        {
            // Because _disconnected is false at this point, Disconnect clears the token and fires
            // OnLoggedOut, so a failed login ends in a logout callback.
            Disconnect();
            return;
        }
        _delegate.OnLoggedIn(status.Value);
    }

    public void Disconnect()
    {
        // Makes repeated calls harmless: OnLoggedOut fires once until a new login starts.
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
        // The quota check runs before the success check, so a depleted limit reports QuotaReached
        // even on an otherwise failed request.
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

        // For example, a user named "example" with no Info gets DisplayName "u/example" and a
        // default avatar, so callers can use Info without a null check.
        if (user.Info == null)
        {
            // Some 'users' might not have an associated subreddit
            user.Info = new UserSubreddit()
            {
                Avatar = default,
                DisplayName = $"u/{user.Name}"
            };
        }

        return new KeyValuePair<ApiStatus, RedditUser>(ApiStatus.Create(true, ApiStatus.Error.Ok), user);
    }

    public async Task<KeyValuePair<ApiStatus, List<Flair>>> GetSubredditFlairs(string subreddit)
    {
        if (_disconnected)
        {
            return new KeyValuePair<ApiStatus, List<Flair>>(ApiStatus.Create(false, ApiStatus.Error.Disconnected), null);
        }

        // The subreddit name fills the {0} path segment as given.
        string url = string.Format(kRedditSubredditFlairsUrl, subreddit);
        var response = await _apiRequest.GetAsync(url);
        if (QuotaExceeded(response.Value))
        {
            return new KeyValuePair<ApiStatus, List<Flair>>(ApiStatus.Create(false, ApiStatus.Error.QuotaReached), null);
        }

        if (!response.Key.Success)
        {
            return new KeyValuePair<ApiStatus, List<Flair>>(ApiStatus.Create(false, response.Key.ErrorCode), null);
        }

        var flairs = JsonUtils.Deserialize<List<Flair>>(response.Value.Body);
        // Comparing with default(List<Flair>) is the same as a null check; an empty JSON array
        // still counts as success with an empty list.
        if (flairs == default(List<Flair>))
        {
            return new KeyValuePair<ApiStatus, List<Flair>>(ApiStatus.Create(false, ApiStatus.Error.ResponseParseFailure), null);
        }

        return new KeyValuePair<ApiStatus, List<Flair>>(ApiStatus.Create(true, ApiStatus.Error.Ok), flairs);
    }

    public async Task<KeyValuePair<ApiStatus, List<Subreddit>>> SearchSubreddits(string query)
    {
        if (_disconnected)
        {
            return new KeyValuePair<ApiStatus, List<Subreddit>>(ApiStatus.Create(false, ApiStatus.Error.Disconnected), null);
        }

        // The query text is inserted into the address as given.
        string searchUrl = string.Format(kRedditSearchUrl, query);
        var response = await _apiRequest.GetAsync(searchUrl);
        if (QuotaExceeded(response.Value))
        {
            return new KeyValuePair<ApiStatus, List<Subreddit>>(ApiStatus.Create(false, ApiStatus.Error.QuotaReached), null);
        }

        if (!response.Key.Success)
        {
            return new KeyValuePair<ApiStatus, List<Subreddit>>(ApiStatus.Create(false, response.Key.ErrorCode), null);
        }

        var subreddits = JsonUtils.Deserialize<SubredditContainer>(response.Value.Body);

        if (subreddits == null)
        {
            return new KeyValuePair<ApiStatus, List<Subreddit>>(ApiStatus.Create(false, ApiStatus.Error.ResponseParseFailure), null);
        }

        // Order by most subscribers
        subreddits.Subreddits.Sort((Subreddit a, Subreddit b) => b.NumSubscribers.CompareTo(a.NumSubscribers));

        // The list is sorted in place in descending order, e.g. subscriber counts 500, 20, 9000
        // come back as 9000, 500, 20.
        return new KeyValuePair<ApiStatus, List<Subreddit>>(ApiStatus.Create(true, ApiStatus.Error.Ok), subreddits.Subreddits);
    }

    public async Task<KeyValuePair<ApiStatus, string>> SubmitLinkPost(RedditShareParams shareParams, string sharePageUrl)
    {
        // Subreddit, title and the shared page address are URL-encoded; the flair id goes into
        // the form body as given.
        string content = string.Format(kRedditSubmitContent, HttpUtility.UrlEncode(shareParams.Subreddit), HttpUtility.UrlEncode(shareParams.Title), "link", HttpUtility.UrlEncode(sharePageUrl), shareParams.FlairId);
        return await SubmitPost(content);
    }

    public async Task<KeyValuePair<ApiStatus, string>> SubmitTextPost(RedditShareParams shareParams)
    {
        // Swaps every "url" in the template for "text", turning "url={3}" into "text={3}" so the
        // fourth argument becomes the body of a self post. As on the link path, subreddit, title
        // and content are URL-encoded here.
        string content = string.Format(kRedditSubmitContent.Replace("url", "text"), HttpUtility.UrlEncode(shareParams.Subreddit), HttpUtility.UrlEncode(shareParams.Title), "self", HttpUtility.UrlEncode(shareParams.Content), shareParams.FlairId);
        return await SubmitPost(content);
    }

    public async Task<KeyValuePair<ApiStatus, string>> SubmitImagePost(RedditShareParams shareParams)
    {
        // The MIME type comes from the file extension, e.g. "shot.png" gives "image/png", sent as
        // "image%2Fpng".
        string initUploadContent = string.Format(kRedditImageInitContent, shareParams.Asset.Name, HttpUtility.UrlEncode(MimeMapping.GetMimeMapping(shareParams.Asset.Name)));
        var apiRequest = new RestApiRequest(this, new RestApiRequestConfig());
        // A separate request object takes the form content type, leaving _apiRequest unchanged.
        apiRequest.SetContentType("application/x-www-form-urlencoded");
        var initResponse = await apiRequest.PostAsync(kRedditImageInitUrl, initUploadContent);
        if (QuotaExceeded(initResponse.Value))
        {
            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.QuotaReached), null);
        }
        if (!initResponse.Key.Success)
        {
            _logger.LogError("Failed to initiate image upload");
            return new KeyValuePair<ApiStatus, string>(initResponse.Key, null);
        }

        dynamic parsed = JsonConvert.DeserializeObject(initResponse.Value.Body);
        // The reply must hold args.action, the upload target, and args.fields, the name/value
        // pairs the upload form has to echo back.
        if (parsed["args"] == null || parsed["args"]["action"] == null || parsed["args"]["fields"] == null)
        {
            _logger.LogError("Failed to parse upload initialization response");
            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
        }

        // The action value is treated as lacking a scheme, so a value starting with "//" becomes a
        // full https address.
        string uploadUrl = "https:" + (string)parsed["args"]["action"];
        JArray uploadFields = parsed["args"]["fields"];
        if (string.IsNullOrEmpty(uploadUrl) || uploadFields == null)
        {
            _logger.LogError("Failed to extract upload URL or fields");
            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
        }

        // upload screenshot to reddit platform:
        KeyValuePair<ApiStatus, string> uploadResponse;
        try
        {
            // FileShare.ReadWrite lets the file open while another process still has it open for
            // writing.
            using (var fs = new FileStream(shareParams.Asset.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The whole file is buffered in memory, sized from the stream length.
                byte[] data = new byte[fs.Length];
                fs.Read(data, 0, (int)fs.Length);

                var formContent = new MultipartFormDataContent();
                // Each field from the init reply becomes a text part named by its "name" with its
                // "value", added before the file part.
                foreach (var field in uploadFields)
                {
                    formContent.Add(new StringContent((string)field["value"]), (string)field["name"]);
                }
                // The file part is named "file" and carries the asset's file name.
                formContent.Add(new ByteArrayContent(data, 0, (int)fs.Length), "file", shareParams.Asset.Name);

                // Any exception from opening, reading or sending is logged and reported as
                // UnknownError.
                uploadResponse = await _apiRequest.SubmitFormAsync(uploadUrl, formContent);
            }
        }
        catch (Exception ex)
        {
            _logger.LogErrorEx("Failed to upload image", ex);
            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
        }
        if (!uploadResponse.Key.Success)
        {
            _logger.LogError("Failed to uploaded image");
            return new KeyValuePair<ApiStatus, string>(uploadResponse.Key, null);
        }

        // parse response and send post
        try
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The upload target answers with XML; the PostResponse root's Location element holds
            // the address used as the image url, and a missing element throws and lands in the
            // catch as UnknownError.
            xmlDoc.LoadXml(uploadResponse.Value);
            string imageLocation = xmlDoc["PostResponse"]["Location"].InnerText;
            // Reuses initUploadContent to hold the final submit body, with kind "image" and the
            // uploaded location in the url slot.
            initUploadContent = string.Format(kRedditSubmitContent, HttpUtility.UrlEncode(shareParams.Subreddit), HttpUtility.UrlEncode(shareParams.Title), "image", HttpUtility.UrlEncode(imageLocation), shareParams.FlairId);
        }
        catch (Exception ex)
        {
            _logger.LogErrorEx("Failed to extract image location from response", ex);
            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
        }

        // The flag lets SubmitPost fall back to websocket_url when the reply's url is empty.
        return await SubmitPost(initUploadContent, true);
    }

    private async Task<KeyValuePair<ApiStatus, string>> SubmitPost(string content, bool isImagePost = false)
    {
        // Fresh request per post so the form content type stays off the shared request.
        var request = new RestApiRequest(this, new RestApiRequestConfig());
        request.SetContentType("application/x-www-form-urlencoded");
        var response = await request.PostAsync(kRedditSubmitUrl, content);
        if (QuotaExceeded(response.Value))
        {
            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.QuotaReached), null);
        }
        if (!response.Key.Success)
        {
            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, response.Key.ErrorCode), null);
        }

        dynamic parsed = JsonConvert.DeserializeObject(response.Value.Body);
        // An "errors" entry must be present even on success, where it is an empty array; a reply
        // without it counts as a parse failure.
        if (parsed["json"] == null || parsed["json"]["errors"] == null)
        {
            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.ResponseParseFailure), null);
        }

        // Check for api errors
        JArray errors = null;
        try
        {
            errors = (JArray)parsed["json"]["errors"];
        }
        catch (Exception ex)
        {
            _logger.LogErrorEx("Failed to parse reddit post errors", ex);
        }

        // A non-empty error array sends the reply to CreateDetailedApiStatusError, whose result
        // carries Reddit's message instead of a url.
        if (errors != null && errors.Children().Count() > 0)
        {
            _logger.LogError("Error when trying to post to Reddit: " + errors?.ToString());
            return CreateDetailedApiStatusError(parsed);
        }

        // Extract post url
        string url = null;
        try
        {
            // If "data" is missing, indexing into it throws and the reply is reported as
            // ResponseParseFailure.
            url = (string)parsed["json"]["data"]["url"];
        }
        catch (Exception ex)
        {
            _logger.LogErrorEx("Failed to parse post data", ex);
            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.ResponseParseFailure), null);
        }

        if (string.IsNullOrEmpty(url))
        {
            if (isImagePost)
            {
                // Some gallery posts return an empty url using a different property
                try
                {
                    url = (string)parsed["json"]["data"]["websocket_url"];
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx("Failed to parse Websocket url", ex);
                    return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.ResponseParseFailure), null);
                }
            }
            else
            {
                // Text and link posts have no fallback address, so an empty url is reported as
                // UnknownError.
                _logger.LogError("Failed to get get url");
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            }
        }

        return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(true, ApiStatus.Error.Ok), url);
    }

    private static KeyValuePair<ApiStatus, string> CreateDetailedApiStatusError(dynamic response)
    {
        // Starts as UnknownError, which stays in place for unrecognised codes or a reply that
        // cannot be read.
        var status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
        var result = string.Empty;

        var json = response["json"];

        try
        {
            // Only the first error is read; each error is an array with the code at index 0 and
            // the message at index 1.
            var error = json["errors"][0];
            var code = (string)error[0];

            if (code == "SUBREDDIT_NOEXIST")
            {
                // For example, [["SUBREDDIT_NOEXIST", msg, …]] becomes NotFound with msg as the
                // result, and "RATELIMIT" becomes RateLimit.
                status.ErrorCode = ApiStatus.Error.NotFound;
            }
            else if (code == "RATELIMIT")
            {
                status.ErrorCode = ApiStatus.Error.RateLimit;
            }

            // Any other code keeps UnknownError but still returns the message.
            result = (string)error[1];
        }
        catch (Exception ex)
        {
            // On failure the status stays UnknownError and the result stays an empty string.
            _logger.LogErrorEx("Failed to create detailed api status error", ex);
        }

        return new KeyValuePair<ApiStatus, string>(status, result);
    }

    private bool QuotaExceeded(ApiResponse response)
    {
        try
        {
            string remaining = response.Headers[kHeaderRatelimitRemaining];
            string used = response.Headers[kHeaderRatelimitUsed];
            string reset = response.Headers[kHeaderRatelimitReset];
            // For example, a Remaining of "0" or "0.0" parses to zero and reports the quota as
            // reached; a missing header means not exceeded.
            if (remaining != null && float.Parse(remaining) == 0)
            {
                _logger.LogInfo("Request limit reached. Period resets in " + int.Parse(reset));
                // The analytics call is not awaited, so the check returns without waiting on it;
                // the reset header is sent as time_remaining.
                _ixneviaService?.SendAnalyticsCounterAsync(eIxneviaAnalytics.RateLimitReached, 8, new Dictionary<string, string>() { { "time_remaining", reset } });
                return true;
            }
        }
        catch (Exception ex)
        {
            // Parse errors are logged and treated as quota not exceeded, so the caller goes on to
            // check the response status.
            _logger.LogErrorEx("Failed to parse rate limit headers", ex);
        }
        return false;
    }
}
