using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Video;
using Ixnevia.Social.Gfycat;
using Ixnevia.Social.Twitter;
using Ixnevia.Social.Twitter.Api;
using IxneVia.Client.BL;
using Tweetinvi;
using Xunit;

namespace IxneVia.Tests.Social
{
    // The session's share services cut a text longer than the network takes, as they log.
    [Collection("Social web APIs")]
    public class ShareTextLimitTests
    {
        private static string TempFile(string extension)
        {
            string path = Path.ChangeExtension(Path.GetTempFileName(), extension);
            File.WriteAllBytes(path, new byte[1024]);
            return path;
        }

        [Fact]
        public async Task ATweetIsCutTo280Characters()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var twitter = (TwitterService)LoginSession.Instance.AccountServiceManager["TwitterService"];
            using (var server = new LocalHttpServer(r =>
                r.PathAndQuery.StartsWith("/1.1/media/upload.json") ? Tuple.Create(200, "{\"media_id\":55,\"media_id_string\":\"55\"}")
                : r.PathAndQuery.StartsWith("/1.1/account/verify_credentials.json") ? Tuple.Create(200, "{\"id\":77,\"screen_name\":\"gamer\"}")
                : r.PathAndQuery == "/1.1/statuses/update.json" ? Tuple.Create(200, "{\"id\":1234,\"user\":{\"id\":77}}")
                : Tuple.Create(404, "")))
            {
                TwitterEndpoints.ApiBaseAddress = server.BaseAddress;
                TwitterEndpoints.UploadBaseAddress = server.BaseAddress;
                await ((TwitterApi)twitter.API).SetToken("tok", "secret");
                for (int i = 0; i < 500 && !twitter.Model.IsConnected; i++)
                    await Task.Delay(10);

                var result = await twitter.Share(new TwitterShareParams(new FileInfo(TempFile(".png")), new string('a', 300)) { WaitForFinish = true }, CancellationToken.None);

                Assert.True(result.Status.Success);
                Assert.Equal("status=" + new string('a', 280) + "&media_ids=55", server.Requests.Last(r => r.PathAndQuery == "/1.1/statuses/update.json").Body);
            }
        }

        [Fact]
        public async Task AGfycatTitleIsCutTo140Characters()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var gfycat = (GfycatService)LoginSession.Instance.AccountServiceManager["GfycatService"];
            using (var server = new LocalHttpServer(r =>
                r.PathAndQuery == "/v1/me" ? Tuple.Create(200, "{\"username\":\"gamer\",\"canonicalUsername\":\"gamer\"}")
                : r.PathAndQuery == "/v1/gfycats" ? Tuple.Create(200, "{\"isOk\":true,\"gfyname\":\"calmfox\"}")
                : r.PathAndQuery == "/" ? Tuple.Create(200, "")
                : r.PathAndQuery == "/v1/gfycats/fetch/status/calmfox" ? Tuple.Create(200, "{\"task\":\"complete\"}")
                : Tuple.Create(404, "")))
            {
                RestApiRequest.BaseAddress = server.BaseAddress;
                try
                {
                    var result = await gfycat.Share(new GfycatShareParams(new FileInfo(TempFile(".mp4")), new GfycatCreateParams(new string('a', 150))) { WaitForFinish = true }, CancellationToken.None);

                    Assert.True(result.Status.Success);
                    Assert.Contains("\"title\":\"" + new string('a', 140) + "\"", server.Requests.Single(r => r.PathAndQuery == "/v1/gfycats").Body);
                }
                finally
                {
                    RestApiRequest.BaseAddress = null;
                }
            }
        }
    }
}
