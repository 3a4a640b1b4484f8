using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.IxneviaAdapter;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Tests.Social;
using Xunit;

namespace IxneVia.Tests.BL.Social
{
    public class IxneviaServiceTests
    {
        [Fact]
        public void AUniqueUserCounterIsSentOnceForTheDayTheTotalAndTheMonthThenNotAgain()
        {
            using (var server = new LocalHttpServer(request => Tuple.Create(200, "")))
            {
                var service = new IxneviaService { ServerUrl = server.BaseAddress };
                var marker = SettingsBL.StaticStats.UniqueChatSessionFacebook;
                marker.Value = new UniqueStatsInfo();

                service.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.chat_session_facebook_unique_first_stage,
                    eIxneviaAnalytics.chat_session_facebook_unique_second_stage, eIxneviaAnalytics.chat_session_facebook_unique_third_stage, marker);
                var clock = Stopwatch.StartNew();
                while (server.Requests.Count < 3 && clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(20);
                }

                Assert.Equal(new[] { "chat_session_facebook_unique_first_stage", "chat_session_facebook_unique_second_stage", "chat_session_facebook_unique_third_stage" },
                    server.Requests.Select(r => (string)JObject.Parse(r.Body)["counter"]).OrderBy(name => name).ToArray());
                Assert.All(server.Requests, r => Assert.Equal("/analytics/counter", r.PathAndQuery));

                service.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.chat_session_facebook_unique_first_stage,
                    eIxneviaAnalytics.chat_session_facebook_unique_second_stage, eIxneviaAnalytics.chat_session_facebook_unique_third_stage, marker);
                Thread.Sleep(300);
                Assert.Equal(3, server.Requests.Count);
            }
        }
    }
}
