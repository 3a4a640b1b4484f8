using System;
using System.Linq;
using System.Threading.Tasks;
using Ixnevia.Social.Common;
using Ixnevia.Social.Reddit;
using Ixnevia.Social.Reddit.Api;
using Ixnevia.Social.Reddit.ShareHandlers;
using Xunit;

namespace IxneVia.Tests.Social
{
    // Reddit account and posts through RedditApi, against a local listener.
    [Collection("Social web APIs")]
    public class RedditTests
    {
        private class Delegate : IRedditApiDelegate
        {
            public readonly TaskCompletionSource<RedditUser> LoggedIn = new TaskCompletionSource<RedditUser>();
            public void OnLoggedIn(RedditUser userInfo) { LoggedIn.TrySetResult(userInfo); }
            public void OnLoggedOut() { }
            public void OnLoggingIn() { }
        }

        [Fact]
        public async Task ALinkPostGoesToTheSubredditAndARejectedPostFails()
        {
            bool reject = false;
            using (var server = new LocalHttpServer(r =>
            {
                if (r.PathAndQuery == "/api/v1/me")
                    return Tuple.Create(200, "{\"name\":\"gamer\"}");
                if (r.PathAndQuery.StartsWith("/api/submit"))
                    return reject
                        ? Tuple.Create(200, "{\"json\":{\"errors\":[[\"SUBREDDIT_NOTALLOWED\",\"not allowed\",\"sr\"]]}}")
                        : Tuple.Create(200, "{\"json\":{\"errors\":[],\"data\":{\"url\":\"https://reddit.example.test/r/gaming/1\"}}}");
                return Tuple.Create(404, "");
            }))
            {
                RestApiRequest.BaseAddress = server.BaseAddress;
                try
                {
                    var callbacks = new Delegate();
                    var api = new RedditApi(callbacks, null);
                    api.SetToken("tok");
                    var user = await callbacks.LoggedIn.Task;
                    Assert.Equal("u/gamer", user.Info.DisplayName);
                    Assert.Equal("Bearer tok", server.Requests.First().Authorization);

                    var share = new RedditShareHandler(api, new RedditShareParams(null, "gaming", "my clip", "f1") { Content = "https://pages.example.test/v/1" });
                    Assert.True(await share.Perform());
                    Assert.Equal(new Uri("https://reddit.example.test/r/gaming/1"), share.SuccessfulRedditShareUri);
                    var post = server.Requests.Last();
                    Assert.Contains("sr=gaming&", post.Body);
                    Assert.Contains("kind=link&", post.Body);
                    Assert.Contains("url=https%3a%2f%2fpages.example.test%2fv%2f1", post.Body.ToLowerInvariant());

                    reject = true;
                    var second = new RedditShareHandler(api, new RedditShareParams(null, "gaming", "again", "f1") { Content = "hello" });
                    Assert.False(await second.Perform());
                    Assert.NotEqual(ApiStatus.Error.Ok, second.LastError);
                }
                finally
                {
                    RestApiRequest.BaseAddress = null;
                }
            }
        }

        [Fact]
        public async Task ALinkPostTitleWithAnAmpersandReachesTheFormWhole()
        {
            using (var server = new LocalHttpServer(r => r.PathAndQuery.StartsWith("/api/submit")
                ? Tuple.Create(200, "{\"json\":{\"errors\":[],\"data\":{\"url\":\"https://reddit.example.test/r/gaming/2\"}}}")
                : Tuple.Create(404, "")))
            {
                RestApiRequest.BaseAddress = server.BaseAddress;
                try
                {
                    var api = new RedditApi(new Delegate(), null);
                    var share = new RedditShareHandler(api, new RedditShareParams(null, "gaming", "Q&A=50%", "f1") { Content = "https://pages.example.test/v/2" });
                    Assert.True(await share.Perform());
                    Assert.Contains("&title=Q%26A%3d50%25&", server.Requests.Last().Body);
                }
                finally
                {
                    RestApiRequest.BaseAddress = null;
                }
            }
        }

        [Fact]
        public async Task ATextPostBodyWithAnAmpersandReachesTheFormWhole()
        {
            using (var server = new LocalHttpServer(r => r.PathAndQuery.StartsWith("/api/submit")
                ? Tuple.Create(200, "{\"json\":{\"errors\":[],\"data\":{\"url\":\"https://reddit.example.test/r/gaming/3\"}}}")
                : Tuple.Create(404, "")))
            {
                RestApiRequest.BaseAddress = server.BaseAddress;
                try
                {
                    var share = new RedditShareHandler(new RedditApi(new Delegate(), null), new RedditShareParams(null, "gaming", "gg", "f1") { Content = "fish & chips" });
                    Assert.True(await share.Perform());
                    Assert.Contains("&text=fish+%26+chips&", server.Requests.Last().Body);
                }
                finally
                {
                    RestApiRequest.BaseAddress = null;
                }
            }
        }

        [Fact]
        public async Task AnImagePostWhoseSocketCannotConnectFailsInsteadOfWaiting()
        {
            int closedPort = CommonUtils.LocalHttpServer.FreePort();
            using (var server = new LocalHttpServer(r =>
            {
                if (r.PathAndQuery.StartsWith("/api/media/asset.json"))
                    return Tuple.Create(200, "{\"args\":{\"action\":\"//uploads.example.test/up\",\"fields\":[]}}");
                if (r.PathAndQuery == "/up")
                    return Tuple.Create(201, "<PostResponse><Location>https://i.example.test/a.png</Location></PostResponse>");
                if (r.PathAndQuery.StartsWith("/api/submit"))
                    return Tuple.Create(200, "{\"json\":{\"errors\":[],\"data\":{\"url\":\"\",\"websocket_url\":\"wss://127.0.0.1:" + closedPort + "/rte_images/1\"}}}");
                return Tuple.Create(404, "");
            }))
            {
                RestApiRequest.BaseAddress = server.BaseAddress;
                string image = System.IO.Path.GetTempFileName();
                try
                {
                    var share = new RedditShareHandlerImage(new RedditApi(new Delegate(), null), new RedditShareParams(new System.IO.FileInfo(image), "gaming", "gg", "f1"));
                    var perform = share.Perform();
                    Assert.Same(perform, await Task.WhenAny(perform, Task.Delay(10000)));
                    Assert.False(await perform);
                    Assert.Equal(ApiStatus.Error.GenerateShareUrl, share.LastError);
                }
                finally
                {
                    RestApiRequest.BaseAddress = null;
                    System.IO.File.Delete(image);
                }
            }
        }
    }
}
