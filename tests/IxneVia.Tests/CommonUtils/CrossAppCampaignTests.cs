using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.BL.Interfaces;
using Ixnevia.Campaigns;
using Ixnevia.Campaigns.CrossApp;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    // J23: cross-app campaigns are kept per id and owner; an expired one is dropped.
    public class CrossAppCampaignTests
    {
        private class MemorySettings : IGenericSettingManager
        {
            private readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();
            public IEnumerable<string> GetKeys() => m_Values.Keys;
            public string Get(string key) => m_Values.TryGetValue(key, out var value) ? value : null;
            public bool Put(string key, string data) { m_Values[key] = data; return true; }
            public bool Delete(string key) => m_Values.Remove(key);
            public T Get<T>(string key) where T : class => null;
        }

        private static long InMs(TimeSpan offset) => (long)(DateTime.UtcNow + offset - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

        [Fact]
        public void ACampaignIsReplacedByIdAndOwnerAndDroppedWhenExpired()
        {
            var manager = new CrossAppCampaignManager(null, new MemorySettings());

            Assert.True(manager.SetCampaign(new CrossAppCampaign { ID = "c", OwnerAppUID = "a", Action = "one", Expiration = InMs(TimeSpan.FromDays(1)) }));
            Assert.True(manager.SetCampaign(new CrossAppCampaign { ID = "c", OwnerAppUID = "b", Action = "other", Expiration = InMs(TimeSpan.FromDays(1)) }));
            Assert.True(manager.SetCampaign(new CrossAppCampaign { ID = "c", OwnerAppUID = "a", Action = "two", Expiration = InMs(TimeSpan.FromDays(1)) }));

            Assert.True(manager.GetCampaigns(out var campaigns));
            Assert.Equal(new[] { "other", "two" }, campaigns.Select(c => c.Action).OrderBy(a => a));

            manager.SetCampaign(new CrossAppCampaign { ID = "c", OwnerAppUID = "a", Expiration = InMs(TimeSpan.FromDays(-1)) });
            Assert.True(manager.GetCampaigns(out campaigns));
            Assert.Equal("b", campaigns.Single().OwnerAppUID);
        }
    }
}
