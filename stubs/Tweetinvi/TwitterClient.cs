// Small working replacement of the Twitter client library: the client the code calls, making the
// REST v1.1 calls (OAuth 1.0a, HMAC-SHA1) itself. The base addresses come from the application
// settings "Tweetinvi.ApiBaseAddress" and "Tweetinvi.UploadBaseAddress" (or TwitterEndpoints),
// so a test can point them at a listener on this machine.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Tweetinvi.Events;
using Tweetinvi.Models;
using Tweetinvi.Parameters;
using Tweetinvi.Parameters.Enum;

namespace Tweetinvi
{
    public static class TwitterEndpoints
    {
        public static string ApiBaseAddress { get; set; } = ConfigurationManager.AppSettings["Tweetinvi.ApiBaseAddress"] ?? "https://api.twitter.com";
        public static string UploadBaseAddress { get; set; } = ConfigurationManager.AppSettings["Tweetinvi.UploadBaseAddress"] ?? "https://upload.twitter.com";
    }

    public class TwitterException : Exception
    {
        public TwitterException(int statusCode, string content) : base("Twitter request failed (" + statusCode + "): " + content)
        {
        }
    }

    public class TwitterClient
    {
        private static readonly HttpClient s_Http = new HttpClient();

        public TwitterClient(ITwitterCredentials credentials)
        {
            Credentials = credentials;
            Users = new UsersClient(this);
            Upload = new UploadClient(this);
            Tweets = new TweetsClient(this);
            Auth = new AuthClient(this);
        }

        public ITwitterCredentials Credentials { get; set; }
        public UsersClient Users { get; }
        public UploadClient Upload { get; }
        public TweetsClient Tweets { get; }
        public AuthClient Auth { get; }

        internal async Task<JToken> SendAsync(HttpMethod method, string baseAddress, string path,
            IDictionary<string, string> query, IDictionary<string, string> form, byte[] media = null)
        {
            var creds = Credentials ?? throw new InvalidOperationException("No credentials");
            string url = baseAddress.TrimEnd('/') + path;
            var signed = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var p in (query ?? new Dictionary<string, string>()).Concat(form ?? new Dictionary<string, string>()))
            {
                signed[p.Key] = p.Value;
            }
            var oauth = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["oauth_consumer_key"] = creds.ConsumerKey,
                ["oauth_nonce"] = Guid.NewGuid().ToString("N"),
                ["oauth_signature_method"] = "HMAC-SHA1",
                ["oauth_timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture),
                ["oauth_token"] = creds.AccessToken,
                ["oauth_version"] = "1.0"
            };
            foreach (var p in oauth)
            {
                signed[p.Key] = p.Value;
            }
            string paramString = string.Join("&", signed.Select(p => Encode(p.Key) + "=" + Encode(p.Value)));
            string baseString = method.Method.ToUpperInvariant() + "&" + Encode(url) + "&" + Encode(paramString);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(creds.ConsumerSecret) + "&" + Encode(creds.AccessTokenSecret))))
            {
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            }

            if (query != null && query.Count > 0)
            {
                url += "?" + string.Join("&", query.Select(p => Encode(p.Key) + "=" + Encode(p.Value)));
            }
            var request = new HttpRequestMessage(method, url);
            request.Headers.TryAddWithoutValidation("Authorization",
                "OAuth " + string.Join(", ", oauth.Select(p => Encode(p.Key) + "=\"" + Encode(p.Value) + "\"")));
            if (media != null)
            {
                var multipart = new MultipartFormDataContent();
                multipart.Add(new ByteArrayContent(media), "media", "media");
                request.Content = multipart;
            }
            else if (form != null)
            {
                request.Content = new FormUrlEncodedContent(form);
            }

            using (var response = await s_Http.SendAsync(request).ConfigureAwait(false))
            {
                string content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new TwitterException((int)response.StatusCode, content);
                }
                return string.IsNullOrWhiteSpace(content) ? null : JToken.Parse(content);
            }
        }

        private static string Encode(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }

    public class UsersClient
    {
        private readonly TwitterClient m_Client;

        internal UsersClient(TwitterClient client)
        {
            m_Client = client;
        }

        public async Task<IAuthenticatedUser> GetAuthenticatedUserAsync()
        {
            var json = await m_Client.SendAsync(HttpMethod.Get, TwitterEndpoints.ApiBaseAddress, "/1.1/account/verify_credentials.json",
                new Dictionary<string, string> { ["include_email"] = "true" }, null).ConfigureAwait(false);
            return new User
            {
                Id = (long)json["id"],
                ScreenName = (string)json["screen_name"],
                Name = (string)json["name"],
                Email = (string)json["email"],
                ProfileImageUrl = (string)json["profile_image_url_https"] ?? (string)json["profile_image_url"]
            };
        }
    }

    public class UploadClient
    {
        private const string kUploadPath = "/1.1/media/upload.json";
        private readonly TwitterClient m_Client;

        internal UploadClient(TwitterClient client)
        {
            m_Client = client;
        }

        public async Task<IMedia> UploadMessageImageAsync(UploadMessageImageParameters parameters)
        {
            var json = await m_Client.SendAsync(HttpMethod.Post, TwitterEndpoints.UploadBaseAddress, kUploadPath,
                new Dictionary<string, string> { ["media_category"] = "dm_image" }, null, parameters.Binary).ConfigureAwait(false);
            return ReadMedia(json);
        }

        /// <summary>
        /// Chunked upload: INIT, one APPEND per chunk of MaxChunkSize bytes, FINALIZE.
        /// </summary>
        public async Task<IMedia> UploadMessageVideoAsync(UploadMessageVideoParameters parameters)
        {
            byte[] bytes = parameters.Binary;
            var init = await m_Client.SendAsync(HttpMethod.Post, TwitterEndpoints.UploadBaseAddress, kUploadPath, null,
                new Dictionary<string, string>
                {
                    ["command"] = "INIT",
                    ["total_bytes"] = bytes.Length.ToString(CultureInfo.InvariantCulture),
                    ["media_type"] = "video/mp4",
                    ["media_category"] = "dm_video"
                }).ConfigureAwait(false);
            string mediaId = (string)init["media_id_string"] ?? (string)init["media_id"];
            parameters.UploadStateChanged?.Invoke(new MediaUploadProgressChangedEventArgs(UploadProgressState.Initialized, 0, bytes.Length));

            int chunkSize = parameters.MaxChunkSize > 0 ? parameters.MaxChunkSize : bytes.Length;
            for (int offset = 0, index = 0; offset < bytes.Length; offset += chunkSize, index++)
            {
                int length = Math.Min(chunkSize, bytes.Length - offset);
                var chunk = new byte[length];
                Buffer.BlockCopy(bytes, offset, chunk, 0, length);
                await m_Client.SendAsync(HttpMethod.Post, TwitterEndpoints.UploadBaseAddress, kUploadPath,
                    new Dictionary<string, string>
                    {
                        ["command"] = "APPEND",
                        ["media_id"] = mediaId,
                        ["segment_index"] = index.ToString(CultureInfo.InvariantCulture)
                    }, null, chunk).ConfigureAwait(false);
                parameters.UploadStateChanged?.Invoke(new MediaUploadProgressChangedEventArgs(UploadProgressState.Working, offset + length, bytes.Length));
            }

            var finalize = await m_Client.SendAsync(HttpMethod.Post, TwitterEndpoints.UploadBaseAddress, kUploadPath, null,
                new Dictionary<string, string> { ["command"] = "FINALIZE", ["media_id"] = mediaId }).ConfigureAwait(false);
            parameters.UploadStateChanged?.Invoke(new MediaUploadProgressChangedEventArgs(UploadProgressState.Completed, bytes.Length, bytes.Length));
            return ReadMedia(finalize);
        }

        /// <summary>
        /// Polls STATUS until the processing state is no longer pending or in progress.
        /// </summary>
        public async Task<IMedia> WaitForMediaProcessingToGetAllMetadataAsync(IMedia media)
        {
            var current = (Media)media;
            while (current.ProcessingState == "pending" || current.ProcessingState == "in_progress")
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(current.CheckAfterSecs, 0))).ConfigureAwait(false);
                var json = await m_Client.SendAsync(HttpMethod.Get, TwitterEndpoints.UploadBaseAddress, kUploadPath,
                    new Dictionary<string, string> { ["command"] = "STATUS", ["media_id"] = current.Id.ToString() }, null).ConfigureAwait(false);
                var status = ReadMedia(json);
                current.ProcessingState = status.ProcessingState;
                current.CheckAfterSecs = status.CheckAfterSecs;
            }
            if (current.ProcessingState == "failed")
            {
                throw new TwitterException(0, "media processing failed");
            }
            return current;
        }

        private static Media ReadMedia(JToken json)
        {
            var info = json["processing_info"];
            return new Media
            {
                Id = (long?)json["media_id"],
                HasBeenUploaded = true,
                ProcessingState = info == null ? null : (string)info["state"],
                CheckAfterSecs = info == null ? 0 : ((int?)info["check_after_secs"] ?? 0)
            };
        }
    }

    public class TweetsClient
    {
        private readonly TwitterClient m_Client;

        internal TweetsClient(TwitterClient client)
        {
            m_Client = client;
        }

        public async Task<ITweet> PublishTweetAsync(PublishTweetParameters parameters)
        {
            var form = new Dictionary<string, string> { ["status"] = parameters.Text ?? string.Empty };
            var ids = (parameters.Medias ?? new List<IMedia>()).Where(m => m?.Id != null).Select(m => m.Id.Value.ToString(CultureInfo.InvariantCulture)).ToList();
            if (ids.Count > 0)
            {
                form["media_ids"] = string.Join(",", ids);
            }
            var json = await m_Client.SendAsync(HttpMethod.Post, TwitterEndpoints.ApiBaseAddress, "/1.1/statuses/update.json", null, form).ConfigureAwait(false);
            var user = json["user"];
            return new Tweet
            {
                Id = (long)json["id"],
                Text = (string)json["text"],
                CreatedBy = user == null ? null : new User { Id = (long)user["id"], ScreenName = (string)user["screen_name"], Name = (string)user["name"] }
            };
        }
    }

    public class AuthClient
    {
        private readonly TwitterClient m_Client;

        internal AuthClient(TwitterClient client)
        {
            m_Client = client;
        }

        public Task InvalidateAccessTokenAsync()
        {
            return m_Client.SendAsync(HttpMethod.Post, TwitterEndpoints.ApiBaseAddress, "/1.1/oauth/invalidate_token", null, new Dictionary<string, string>());
        }
    }
}
