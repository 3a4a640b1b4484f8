using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.CommonUtils.Web.Pinning;
using IxneVia.Client.CommonUtils.Web.RestApi;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    [Collection("CommonUtils threads")]
    public class WebTests
    {
        private sealed class Session : IRestApiRequestDelegate
        {
            public int Disconnects;
            public string GetToken() => "Bearer session";
            public void Disconnect() => Disconnects++;
        }

        private sealed class EchoServer : IxneviaWebServerBase
        {
            public string LastQuery;

            public override string Prefix => "echo";

            protected override string SendResponse(HttpListenerContext i_Request)
            {
                LastQuery = i_Request.Request.QueryString["q"];
                return "text/plain";
            }
        }

        [Fact]
        public void TheSignInCallbackUrlGivesItsQueryParameters()
        {
            var query = IxneVia.Client.CommonUtils.Helper.HttpUtility.ParseQueryString("https://cb.example/done?oauth_token=a%20b&oauth_verifier=v#top");
            Assert.Equal("a b", query.Get("oauth_token"));
            Assert.Equal("v", query.Get("oauth_verifier"));
        }

        [Fact]
        public void APinnedFetchReturnsTheBodyOrWhyThereIsNone()
        {
            using (var server = new LocalHttpServer())
            {
                server.Answers["/data"] = Tuple.Create(200, "0123456789");
                server.Answers["/gone"] = Tuple.Create(410, "");
                PinnedDeliveryStats.Reset();

                PinnedFetchResult ok = new PinnedHttpFetcher().FetchAsync(server.BaseUrl + "data", new[] { new KeyValuePair<string, string>("X-A", "1") }, CancellationToken.None).Result;
                Assert.True(ok.IsSuccess);
                Assert.Equal("0123456789", Encoding.UTF8.GetString(ok.Body));

                Assert.Equal(ePinnedFetchOutcome.TooLarge, new PinnedHttpFetcher(maxBytes: 9).FetchAsync(server.BaseUrl + "data", null, CancellationToken.None).Result.Outcome);
                PinnedFetchResult gone = new PinnedHttpFetcher().FetchAsync(server.BaseUrl + "gone", null, CancellationToken.None).Result;
                Assert.Equal(ePinnedFetchOutcome.HttpError, gone.Outcome);
                Assert.Equal("410", gone.ToAnalyticsExtras(null)["status"]);
                Assert.Equal(ePinnedFetchOutcome.ConnectionFailed, new PinnedHttpFetcher().FetchAsync("http://localhost:" + LocalHttpServer.FreePort() + "/", null, CancellationToken.None).Result.Outcome);

                PinnedDeliveryStats.Record(ok.Outcome);
                PinnedDeliveryStats.Record(gone.Outcome);
                PinnedDeliveryStats.Record((ePinnedFetchOutcome)99);
                Assert.Equal(new Dictionary<string, string> { { "Success", "1" }, { "HttpError", "1" } }, PinnedDeliveryStats.Snapshot());
            }
        }

        [Fact]
        public void RestCallsCarryTheSessionTokenAndARefusedTokenDisconnects()
        {
            using (var server = new LocalHttpServer())
            {
                server.Answers["/me"] = Tuple.Create(200, "{\"name\":\"a\"}");
                server.Answers["/denied"] = Tuple.Create(401, "no");
                server.Answers["/bad"] = Tuple.Create(400, "bad");
                server.Answers["/fail"] = Tuple.Create(500, "oops");
                var session = new Session();
                var api = new RestApiRequest(session);

                KeyValuePair<RestApiStatus, string> me = api.GetAsync(server.BaseUrl + "me").Result;
                Assert.True(me.Key.Success);
                Assert.Equal("{\"name\":\"a\"}", me.Value);
                Assert.Equal("Bearer session", server.LastAuthorization);
                api.GetAsync(server.BaseUrl + "me", token: "t").Wait();
                Assert.Equal("Bearer t", server.LastAuthorization);

                Assert.Equal(RestApiError.Disconnected, api.GetAsync(server.BaseUrl + "denied", reportDisconnect: false).Result.Key.ErrorCode);
                Assert.Equal(1, session.Disconnects);
                Assert.Equal(RestApiError.Disconnected, api.GetAsync(server.BaseUrl + "bad", reportDisconnect: false).Result.Key.ErrorCode);
                Assert.Equal(1, session.Disconnects);
                Assert.Equal(RestApiError.NotFound, api.GetAsync(server.BaseUrl + "none").Result.Key.ErrorCode);
                KeyValuePair<RestApiStatus, string> fail = api.GetAsync(server.BaseUrl + "fail").Result;
                Assert.Equal(RestApiError.NetworkError, fail.Key.ErrorCode);
                Assert.Equal("oops", fail.Value);
            }
        }

        [Fact]
        public void TheLocalWebServerAnswersThroughItsHandler()
        {
            using (var server = new EchoServer())
            {
                Assert.False(server.Init(0, out string error));
                Assert.Equal("Port must be positive.", error);

                Assert.True(server.Init(LocalHttpServer.FreePort(), out error), error);
                var request = (HttpWebRequest)WebRequest.Create(server.ServerPath + "?q=hi");
                request.Timeout = 10000;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal("text/plain", response.ContentType);
                    Assert.Equal("*", response.Headers["Access-Control-Allow-Origin"]);
                }
                Assert.Equal("hi", server.LastQuery);
            }
            Assert.Empty(WebHelper.DownloadData("http://localhost:" + LocalHttpServer.FreePort() + "/"));
        }

        [Fact]
        public void UrlSchemesAndUriComparison()
        {
            Assert.Equal("ixnevia-extension", URLUtils.TryGetUrlScheme("Ixnevia-Extension://app/index.html"));
            Assert.Null(URLUtils.TryGetUrlScheme("c:\\x"));
            Assert.Null(URLUtils.TryGetUrlScheme("1ab://x"));
            Assert.True(URLUtils.HasScheme("HTTPS://x", "https"));
            Assert.False(URLUtils.HasScheme("x", ""));
            Assert.True(WebHelper.Compare2Uri(new Uri("http://www.a.com/p?q#f"), new Uri("https://a.com/p?q#f")));
            Assert.False(WebHelper.Compare2Uri(new Uri("http://a.com/p"), new Uri("http://a.com/P")));
        }
    }
}
