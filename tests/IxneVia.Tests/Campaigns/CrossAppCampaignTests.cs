using System;
using System.Collections.Generic;
using System.Linq;
using Ixnevia.Campaigns;
using Ixnevia.Campaigns.CrossApp;
using IxneVia.BL.Interfaces;
using Xunit;

namespace IxneVia.Tests.Campaigns
{
    // Cross-app campaigns kept as JSON under one settings key; a conversion counts only for
    // a live campaign that targets the app reporting it.
    public class CrossAppCampaignTests
    {
        private class MemorySettings : IGenericSettingManager
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public IEnumerable<string> GetKeys() => Values.Keys;
            public string Get(string key) => Values.TryGetValue(key, out var v) ? v : null;
            public bool Put(string key, string data) { Values[key] = data; return true; }
            public bool Delete(string key) => Values.Remove(key);
            public T Get<T>(string key) where T : class => throw new NotSupportedException();
        }

        private static long InMs(TimeSpan fromNow) => (long)(DateTime.UtcNow + fromNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

        [Fact]
        public void ConversionsCountOnlyForLiveCampaignsThatTargetTheApp()
        {
            var manager = new CrossAppCampaignManager(null, new MemorySettings());
            var converted = new List<CrossAppCampaignConversion>();
            manager.OnConversion += converted.Add;

            Assert.True(manager.SetCampaign(new CrossAppCampaign { ID = "c1", OwnerAppUID = "owner", Expiration = InMs(TimeSpan.FromHours(1)), TargetAppsUIDs = new[] { "game-app" } }));
            // Setting it again replaces it rather than adding a second one.
            Assert.True(manager.SetCampaign(new CrossAppCampaign { ID = "c1", OwnerAppUID = "owner", Expiration = InMs(TimeSpan.FromHours(2)), TargetAppsUIDs = new[] { "game-app" } }));
            Assert.True(manager.GetCampaigns(out var campaigns));
            Assert.Single(campaigns);

            Assert.False(manager.AddConversion(new CrossAppCampaignConversion { CampaignID = "c1", OwnerAppUID = "owner", OriginAppUID = "other-app" }));
            Assert.False(manager.AddConversion(new CrossAppCampaignConversion { CampaignID = "missing", OwnerAppUID = "owner", OriginAppUID = "game-app" }));
            Assert.True(manager.AddConversion(new CrossAppCampaignConversion { CampaignID = "c1", OwnerAppUID = "owner", OriginAppUID = "game-app" }));

            Assert.Equal("game-app", converted.Single().OriginAppUID);
            Assert.True(manager.GetConversions("owner", out var stored));
            Assert.Equal("c1", stored.Single().CampaignID);
        }

        [Fact]
        public void AnExpiredCampaignRemovesTheStoredOne()
        {
            var manager = new CrossAppCampaignManager(null, new MemorySettings());
            Assert.True(manager.SetCampaign(new CrossAppCampaign { ID = "c1", OwnerAppUID = "owner", Expiration = InMs(TimeSpan.FromHours(1)), TargetAppsUIDs = new[] { "*" } }));

            Assert.True(manager.SetCampaign(new CrossAppCampaign { ID = "c1", OwnerAppUID = "owner", Expiration = InMs(TimeSpan.FromHours(-1)), TargetAppsUIDs = new[] { "*" } }));

            Assert.True(manager.GetCampaigns(out var campaigns));
            Assert.Empty(campaigns);
            Assert.False(manager.AddConversion(new CrossAppCampaignConversion { CampaignID = "c1", OwnerAppUID = "owner", OriginAppUID = "any" }));
        }
    }
}
