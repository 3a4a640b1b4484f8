using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixnevia.Social.Common;
using Ixnevia.Social.YouTube;
using Ixnevia.Social.YouTube.Api;
using Ixnevia.Social.YouTube.ShareHandlers;
using IxneVia.Client.BL.YouTubeAdapters.Api;
using Xunit;

namespace IxneVia.Tests.Social
{
    // YouTube sign-in and a resumable video upload, against a local listener.
    [Collection("Social web APIs")]
    public class YouTubeTests
    {
        private class Delegate : IYouTubeApiDelegate
        {
            public readonly TaskCompletionSource<YouTubeUser> LoggedIn = new TaskCompletionSource<YouTubeUser>();
            public void OnLoggedIn(YouTubeUser userInfo) { LoggedIn.TrySetResult(userInfo); }
            public void OnLoggedOut() { }
            public void OnLoggingIn() { }
        }

        /// <summary>Signs in through the local listener's user info and makes a share of the video.</summary>
        private static async Task<YouTubeShareHandlerVideo> signedInShare(string i_Video)
        {
            var callbacks = new Delegate();
            var api = new YouTubeApi(callbacks, null);
            api.SetToken("tok");
            Assert.Equal("gamer", (await callbacks.LoggedIn.Task).Name);
            return new YouTubeShareHandlerVideo(api, new YouTubeShareParams(new FileInfo(i_Video), "my clip", "gg", Privacy.Unlisted));
        }

        [Fact]
        public async Task AVideoGoesUpThroughItsUploadSessionAndARefusedSessionFailsTheShare()
        {
            bool refuseSession = false;
            using (var server = new LocalHttpServer(r =>
            {
                if (r.PathAndQuery == "/oauth2/v1/userinfo?alt=json") return Tuple.Create(200, "{\"name\":\"gamer\",\"id\":\"42\"}");
                if (r.PathAndQuery.StartsWith("/upload/youtube/v3/videos?uploadType=resumable")) return Tuple.Create(refuseSession ? 500 : 200, "");
                if (r.PathAndQuery == "/upload/session/1" && r.Method == "PUT") return Tuple.Create(200, "{\"id\":\"vid1\"}");
                return Tuple.Create(404, "");
            }))
            {
                server.Location = r => r.PathAndQuery.StartsWith("/upload/youtube/") ? "https://www.googleapis.com/upload/session/1" : null;
                RestApiRequest.BaseAddress = server.BaseAddress;
                string video = Path.GetTempFileName();
                File.WriteAllBytes(video, new byte[2048]);
                try
                {
                    var share = await signedInShare(video);
                    Assert.True(await share.Perform());
                    Assert.Equal(new Uri("https://youtube.com/watch?v=vid1"), share.SuccessfulYouTubeShareUri);
                    var init = server.Requests.Single(r => r.Method == "POST");
                    Assert.Contains("my clip", init.Body);
                    Assert.Contains("unlisted", init.Body.ToLowerInvariant());
                    Assert.Equal(2048, server.Requests.Single(r => r.Method == "PUT").Body.Length);

                    refuseSession = true;
                    Assert.False(await share.Perform());
                    Assert.Single(server.Requests, r => r.Method == "PUT");
                }
                finally
                {
                    RestApiRequest.BaseAddress = null;
                    File.Delete(video);
                }
            }
        }

        [Fact]
        public async Task AnInterruptedUploadResumesAfterTheLastByteTheServerHas()
        {
            int puts = 0;
            using (var server = new LocalHttpServer(r =>
            {
                if (r.PathAndQuery == "/oauth2/v1/userinfo?alt=json") return Tuple.Create(200, "{\"name\":\"gamer\",\"id\":\"42\"}");
                if (r.PathAndQuery.StartsWith("/upload/youtube/v3/videos?uploadType=resumable")) return Tuple.Create(200, "");
                if (r.PathAndQuery == "/upload/session/2" && r.Method == "PUT") return ++puts < 3 ? Tuple.Create(503, "") : Tuple.Create(200, "{\"id\":\"vid2\"}");
                return Tuple.Create(404, "");
            }))
            {
                server.Location = r => r.PathAndQuery.StartsWith("/upload/youtube/") ? "https://www.googleapis.com/upload/session/2" : null;
                server.Range = r => r.Method == "PUT" && r.Body.Length == 0 ? "bytes=0-1023" : null;
                RestApiRequest.BaseAddress = server.BaseAddress;
                string video = Path.GetTempFileName();
                File.WriteAllBytes(video, new byte[2048]);
                try
                {
                    var share = await signedInShare(video);
                    Assert.True(await share.Perform());
                    Assert.Equal(new Uri("https://youtube.com/watch?v=vid2"), share.SuccessfulYouTubeShareUri);
                    Assert.Equal(1024, server.Requests.Last(r => r.Method == "PUT").Body.Length);
                }
                finally
                {
                    RestApiRequest.BaseAddress = null;
                    File.Delete(video);
                }
            }
        }

        [Fact]
        public async Task AnUploadThatKeepsFailingWaitsTheServersRetryAfterAndThenFails()
        {
            using (var server = new LocalHttpServer(r =>
            {
                if (r.PathAndQuery == "/oauth2/v1/userinfo?alt=json") return Tuple.Create(200, "{\"name\":\"gamer\",\"id\":\"42\"}");
                if (r.PathAndQuery.StartsWith("/upload/youtube/v3/videos?uploadType=resumable")) return Tuple.Create(200, "");
                return Tuple.Create(503, "");
            }))
            {
                server.Location = r => r.PathAndQuery.StartsWith("/upload/youtube/") ? "https://www.googleapis.com/upload/session/3" : null;
                server.Range = r => r.Method == "PUT" && r.Body.Length == 0 ? "bytes=0-1023" : null;
                server.RetryAfter = r => r.Method == "PUT" && r.Body.Length == 0 ? "1" : null;
                RestApiRequest.BaseAddress = server.BaseAddress;
                string video = Path.GetTempFileName();
                File.WriteAllBytes(video, new byte[2048]);
                try
                {
                    var share = await signedInShare(video);
                    var watch = System.Diagnostics.Stopwatch.StartNew();
                    Task<bool> perform = share.Perform();
                    Assert.Same(perform, await Task.WhenAny(perform, Task.Delay(20000)));
                    Assert.False(await perform);
                    Assert.True(watch.ElapsedMilliseconds >= 2000);
                    Assert.Equal(2, server.Requests.Count(r => r.Method == "PUT" && r.Body.Length > 0));
                }
                finally
                {
                    RestApiRequest.BaseAddress = null;
                    File.Delete(video);
                }
            }
        }
    }
}
