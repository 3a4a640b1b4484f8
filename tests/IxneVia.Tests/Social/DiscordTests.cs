using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixnevia.Social.Common;
using Ixnevia.Social.Discord;
using Ixnevia.Social.Discord.Api;
using Ixnevia.Social.Discord.ShareHandlers;
using Xunit;

namespace IxneVia.Tests.Social
{
    // A video posted to a Discord channel as its video page, against a local listener.
    [Collection("Social web APIs")]
    public class DiscordTests
    {
        private class Delegate : IDiscordApiDelegate
        {
            public void OnLoggedIn(DiscordUser userInfo) { }
            public void OnLoggedOut() { }
            public void OnLoggingIn() { }
        }

        [Fact]
        public async Task AVideoIsUploadedGetsItsPageAndThePageIsPostedOnce()
        {
            bool pageFails = true;
            using (var server = new LocalHttpServer(r =>
            {
                if (r.PathAndQuery == "/upload/init") return Tuple.Create(200, "{\"uploadId\":\"u7\"}");
                if (r.PathAndQuery.StartsWith("/upload/u7/complete")) return Tuple.Create(200, "{\"url\":\"https://media.example.test/u7.mp4\"}");
                if (r.PathAndQuery.StartsWith("/upload/u7/")) return Tuple.Create(200, "");
                if (r.PathAndQuery == "/") return pageFails ? Tuple.Create(500, "") : Tuple.Create(200, "{\"url\":\"https://pages.example.test/v/7\"}");
                if (r.PathAndQuery == "/api/v6/channels/c1/messages") return Tuple.Create(200, "{\"id\":\"m1\",\"channel_id\":\"c1\"}");
                if (r.PathAndQuery == "/api/v6/channels/c1") return Tuple.Create(200, "{\"id\":\"c1\",\"guild_id\":\"g1\"}");
                return Tuple.Create(404, "");
            }))
            {
                RestApiRequest.BaseAddress = server.BaseAddress;
                string video = Path.GetTempFileName();
                File.WriteAllBytes(video, new byte[3 * 1024 * 1024 / 2]);
                try
                {
                    var api = new DiscordApi(new Delegate());
                    var share = new DiscordShareHandlerVideo(api, new DiscordShareParams(new FileInfo(video), "c1", "gg"), null);

                    Assert.False(await share.Perform());
                    Assert.Equal(ApiStatus.Error.GenerateShareUrl, share.LastError);

                    pageFails = false;
                    Assert.True(await share.Perform());
                    Assert.Equal(new Uri("https://discordapp.com/channels/g1/c1/m1"), share.SuccessfulDiscordShareUri);

                    Assert.Single(server.Requests, r => r.PathAndQuery == "/upload/init");
                    Assert.Equal(2, server.Requests.Count(r => r.Method == "PUT"));
                    var message = server.Requests.Single(r => r.PathAndQuery == "/api/v6/channels/c1/messages");
                    Assert.Contains("gg\\nhttps://pages.example.test/v/7", message.Body);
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
