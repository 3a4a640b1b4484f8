using System;
using System.Linq;
using System.Threading.Tasks;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Share;
using Ixnevia.Social.Common.Video;
using Xunit;

namespace IxneVia.Tests.Social
{
    // The share framework: video share pages and the retry rule of share handlers.
    [Collection("Social web APIs")]
    public class SharePagesTests
    {
        [Fact]
        public async Task AVideoSharePageIsCreatedAndAFailureGivesNoUrl()
        {
            bool fail = false;
            using (var server = new LocalHttpServer(r => fail ? Tuple.Create(500, "") : Tuple.Create(200, "{\"url\":\"https://pages.example.test/v/1\"}")))
            {
                RestApiRequest.BaseAddress = server.BaseAddress;
                try
                {
                    var url = await VideoPageApi.GenerateUrl(new GenerateUrlParams { MediaUrl = "https://media.example.test/1.mp4", GameClassId = 5426, Provider = "youtube" });
                    Assert.Equal("https://pages.example.test/v/1", url);
                    var sent = server.Requests.Single();
                    Assert.Equal("POST", sent.Method);
                    Assert.Contains("https://media.example.test/1.mp4", sent.Body);

                    fail = true;
                    Assert.Null(await VideoPageApi.GenerateUrl(new GenerateUrlParams { MediaUrl = "x" }));
                }
                finally
                {
                    RestApiRequest.BaseAddress = null;
                }
            }
        }

        private class Handler : ShareHandlerBase
        {
        }

        [Fact]
        public async Task TheFirstTryIsNotARetryAndFiveRetriesAreTheMost()
        {
            var handler = new Handler();
            await handler.Perform();
            for (int i = 0; i < 4; i++)
            {
                await handler.Perform();
            }
            Assert.False(handler.ReachedMaxRetries);
            await handler.Perform();
            Assert.True(handler.ReachedMaxRetries);
        }
    }
}
