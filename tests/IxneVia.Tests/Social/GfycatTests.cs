using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Video;
using Ixnevia.Social.Gfycat;
using Ixnevia.Social.Gfycat.Api;
using Ixnevia.Social.Gfycat.ShareHandlers;
using Xunit;

namespace IxneVia.Tests.Social
{
    // Gfycat sign-in and a clip shared to the user's page, against a local listener.
    [Collection("Social web APIs")]
    public class GfycatTests
    {
        private class Delegate : IGfycatApiDelegate
        {
            public readonly TaskCompletionSource<GfycatUser> LoggedIn = new TaskCompletionSource<GfycatUser>();
            public void OnLoggedIn(GfycatUser userInfo) { LoggedIn.TrySetResult(userInfo); }
            public void OnLoggedOut() { }
            public void OnLoggingIn() { }
        }

        [Fact]
        public async Task AClipIsCreatedUploadedAndPolledAndARetryForAnotherUserIsRefused()
        {
            string user = "gamer";
            using (var server = new LocalHttpServer(r =>
            {
                if (r.PathAndQuery == "/v1/me") return Tuple.Create(200, "{\"username\":\"" + user + "\",\"canonicalUsername\":\"" + user + "\"}");
                if (r.PathAndQuery == "/v1/gfycats") return Tuple.Create(200, "{\"isOk\":true,\"gfyname\":\"calmfox\"}");
                if (r.PathAndQuery == "/") return Tuple.Create(200, "");
                if (r.PathAndQuery == "/v1/gfycats/fetch/status/calmfox") return Tuple.Create(200, "{\"task\":\"complete\"}");
                return Tuple.Create(404, "");
            }))
            {
                RestApiRequest.BaseAddress = server.BaseAddress;
                string clip = Path.GetTempFileName();
                File.WriteAllBytes(clip, new byte[1024]);
                try
                {
                    var callbacks = new Delegate();
                    var api = new GfycatApi(callbacks);
                    api.SetToken("tok");
                    var signedIn = await callbacks.LoggedIn.Task;
                    Assert.Equal("Bearer tok", server.Requests.First().Authorization);

                    var share = new GfycatShareHandlerUserPage(api, new GfycatShareParams(new FileInfo(clip), new GfycatCreateParams("my clip")), signedIn);
                    Assert.True(await share.Perform());
                    Assert.Equal(new Uri("https://gfycat.com/calmfox"), share.LastSuccessfulGfycatUrl);
                    Assert.Contains("calmfox", server.Requests.Single(r => r.PathAndQuery == "/").Body);

                    user = "someone-else";
                    Assert.False(await share.Perform());
                    Assert.Equal(ApiStatus.Error.InconsistentUser, share.LastError);
                    Assert.Single(server.Requests, r => r.PathAndQuery == "/v1/gfycats");
                }
                finally
                {
                    RestApiRequest.BaseAddress = null;
                    File.Delete(clip);
                }
            }
        }
    }
}
