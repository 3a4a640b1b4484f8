using System;
using System.Net;
using IxneVia.Client.API;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    // The web API client's calls to a server on this machine.
    public class WebApiTests
    {
        [Fact]
        public void TheApiClientSendsJsonAndCountersAndReportsFailures()
        {
            using (var server = new LocalHttpServer())
            {
                server.Answers["/profile"] = Tuple.Create(200, "{\"name\":\"a\"}");
                server.Answers["/analytics/counter"] = Tuple.Create(200, "");
                var api = new IxneviaAPI(server.BaseUrl) { SessionToken = "t" };

                JObject answer = api.ActualSend(server.BaseUrl + "profile", new JObject { ["x"] = 1 }, APIMethod.Post, 5000, true, null, true);
                Assert.Equal("a", (string)answer["name"]);
                Assert.Equal("Bearer t", server.LastAuthorization);

                Assert.Null(api.ActualSend(server.BaseUrl + "missing", null, APIMethod.Get, 5000, false, null, false));
                Assert.Throws<WebException>(() => api.ActualSend(server.BaseUrl + "missing", null, APIMethod.Get, 5000, false, null, true));

                Assert.True(api.AddCounterSync("1.0", "user", 1, "opened", "s", 0, 1, null, true));
                Assert.False(new IxneviaAPI(null).AddCounterSync("1.0", "user", 1, "opened", "s", 0, 1, null, true));
            }
        }
    }
}
