using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Ixnevia.Social.Common;
using Ixnevia.Social.Twitter;
using Ixnevia.Social.Twitter.Api;
using Ixnevia.Social.Twitter.ShareHandlers;
using Tweetinvi;
using Xunit;

namespace IxneVia.Tests.Social
{
    // Twitter sign-in, posting and sign-out through TwitterApi, against a local listener.
    [Collection("Social web APIs")]
    public class TwitterTests
    {
        private class Delegate : ITwitterApiDelegate
        {
            public readonly TaskCompletionSource<TwitterUser> LoggedIn = new TaskCompletionSource<TwitterUser>();
            public readonly TaskCompletionSource<bool> LoggedOut = new TaskCompletionSource<bool>();
            public void OnLoggedIn(TwitterUser userInfo) { LoggedIn.TrySetResult(userInfo); }
            public void OnLoggedOut() { LoggedOut.TrySetResult(true); }
            public void OnLoggingIn() { }
        }

        private static LocalHttpServer Start(bool credentialsValid, Func<int> postStatusCode = null)
        {
            var server = new LocalHttpServer(r =>
            {
                if (r.PathAndQuery.StartsWith("/1.1/media/upload.json"))
                {
                    return Tuple.Create(200, "{\"media_id\":55,\"media_id_string\":\"55\"}");
                }
                if (r.PathAndQuery == "/1.1/statuses/update.json" && postStatusCode != null && postStatusCode() != 200)
                {
                    return Tuple.Create(503, "");
                }
                if (r.PathAndQuery.StartsWith("/1.1/account/verify_credentials.json"))
                {
                    return credentialsValid
                        ? Tuple.Create(200, "{\"id\":77,\"screen_name\":\"gamer\",\"name\":\"A Gamer\",\"email\":\"g@example.test\",\"profile_image_url_https\":\"https://img.example.test/a.png\"}")
                        : Tuple.Create(401, "{\"errors\":[{\"code\":89}]}");
                }
                if (r.PathAndQuery == "/1.1/statuses/update.json")
                {
                    return Tuple.Create(200, "{\"id\":1234,\"text\":\"hello\",\"user\":{\"id\":77}}");
                }
                if (r.PathAndQuery == "/1.1/oauth/invalidate_token")
                {
                    return Tuple.Create(200, "{}");
                }
                return Tuple.Create(404, "");
            });
            TwitterEndpoints.ApiBaseAddress = server.BaseAddress;
            TwitterEndpoints.UploadBaseAddress = server.BaseAddress;
            return server;
        }

        [Fact]
        public async Task SignInPostAndSignOutMakeTheSignedCalls()
        {
            using (var server = Start(true))
            {
                var callbacks = new Delegate();
                var api = new TwitterApi(callbacks);
                await api.SetToken("tok", "secret");

                var user = await callbacks.LoggedIn.Task;
                Assert.Equal("77", user.Id);
                Assert.Equal("gamer", user.ScreenName);
                Assert.Equal("tok&secret", api.CurrentToken);

                var posted = await api.PostStatus("hello");
                Assert.True(posted.Key.Success);
                Assert.Equal("https://twitter.com/77/status/1234", posted.Value);
                var update = server.Requests.Single(r => r.PathAndQuery == "/1.1/statuses/update.json");
                Assert.Equal("status=hello", update.Body);
                Assert.Contains("oauth_token=\"tok\"", update.Authorization);
                Assert.Contains("oauth_signature=", update.Authorization);

                await api.SetToken(null, null);
                Assert.Contains(server.Requests, r => r.PathAndQuery == "/1.1/oauth/invalidate_token");
                Assert.False((await api.GetUserInfoAsync()).Key.Success);
            }
        }

        [Fact]
        public async Task RefusedCredentialsSignTheAccountOut()
        {
            using (Start(false))
            {
                var callbacks = new Delegate();
                await new TwitterApi(callbacks).SetToken("tok", "secret");
                Assert.True(await callbacks.LoggedOut.Task);
                Assert.False(callbacks.LoggedIn.Task.IsCompleted);
            }
        }
    
        [Fact]
        public async Task ImageShareUploadsOnceAndARetryRepeatsOnlyThePost()
        {
            int posts = 0;
            using (var server = Start(true, () => ++posts == 1 ? 503 : 200))
            {
                var callbacks = new Delegate();
                var api = new TwitterApi(callbacks);
                await api.SetToken("tok", "secret");
                await callbacks.LoggedIn.Task;

                string image = Path.GetTempFileName();
                File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
                var handler = new TwitterShareHandlerImage(api, new TwitterShareParams(new FileInfo(image), "my clip"));

                Assert.False(await handler.Perform());
                Assert.Equal(ApiStatus.Error.UnknownError, handler.LastError);
                Assert.True(await handler.Perform());
                Assert.Equal(new Uri("https://twitter.com/77/status/1234"), handler.SuccessfulTwitterShareUri);

                Assert.Single(server.Requests, r => r.PathAndQuery.StartsWith("/1.1/media/upload.json"));
                Assert.Equal("status=my+clip&media_ids=55", server.Requests.Last(r => r.PathAndQuery == "/1.1/statuses/update.json").Body);
                File.Delete(image);
            }
        }
    }
}
