using System;
using System.Linq;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Tests.Social;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The client's self-update asks the web service for the current client version, and tells once that an update completed.</summary>
    [Collection("Social web APIs")]
    public class ClientUpdateTests
    {
        [Fact]
        public void UpdateCheck_OffersTheServersVersionWhenItDiffers_AndAMissingAnswerFailsTheCheck()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var updates = LoginSession.Instance.UpdatesServiceManager;
            var service = LoginSession.Instance.IxneviaService;
            var api = service.API;
            string offered = "0.305.0.2";
            using (var server = new LocalHttpServer(r => r.PathAndQuery == "/updates/info" ? Tuple.Create(200, "{\"CurrentVersion\":\"" + offered + "\"}") : Tuple.Create(404, "")))
            {
                // The web service's address setting, pointed at this machine.
                service.API = new IxneVia.Client.API.IxneviaAPI(server.BaseAddress);
                try
                {
                    Assert.True(updates.TestUpdateVersion(out Version newVersion, true));
                    Assert.Equal(new Version(offered), newVersion);
                    Assert.Equal("0.304.0.11", (string)JObject.Parse(server.Requests.First().Body)["installed"][0]);

                    offered = "0.304.0.11";
                    Assert.False(updates.TestUpdateVersion(out newVersion, true));
                }
                finally
                {
                    service.API = api;
                }
            }
            Assert.ThrowsAny<Exception>(() => updates.TestUpdateVersion(out Version none, true));
        }

        [Fact]
        public void UpdateCheck_ASecondCheckWithinTheCacheTimeOffersTheSameVersion()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var updates = LoginSession.Instance.UpdatesServiceManager;
            var service = LoginSession.Instance.IxneviaService;
            var api = service.API;
            using (var server = new LocalHttpServer(r => r.PathAndQuery == "/updates/info" ? Tuple.Create(200, "{\"CurrentVersion\":\"0.305.0.2\"}") : Tuple.Create(404, "")))
            {
                service.API = new IxneVia.Client.API.IxneviaAPI(server.BaseAddress);
                try
                {
                    Assert.True(updates.TestUpdateVersion(out Version newVersion, true));

                    Assert.True(updates.TestUpdateVersion(out newVersion));
                    Assert.Equal(new Version("0.305.0.2"), newVersion);
                    Assert.Single(server.Requests, r => r.PathAndQuery == "/updates/info");
                }
                finally
                {
                    service.API = api;
                }
            }
        }

        [Fact]
        public void UpdateCompleted_IsRaisedOnceForTheFirstStartOfANewVersion()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var updates = LoginSession.Instance.UpdatesServiceManager;
            int completed = 0;
            updates.IxneviaUpdateCompleted += (s, e) => completed++;
            SettingsBL.StaticGeneral.VersionBeforeUpdate.Value = "0.1.0.0";

            updates.CompleteUpdateProcessIfNeeded();
            updates.CompleteUpdateProcessIfNeeded();
            SessionQueues.Drain();

            Assert.Equal(1, completed);
            Assert.Equal(LoginSession.CurrentVersion, SettingsBL.StaticGeneral.VersionBeforeUpdate.Value);
        }
    }
}
