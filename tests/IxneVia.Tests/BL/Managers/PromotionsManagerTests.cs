using System;
using System.Linq;
using System.Threading;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.API;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The promotions layer gets the cached messages as promotions, and a closed one is not offered again.</summary>
    public class PromotionsManagerTests
    {
        [Fact]
        public void ACachedMessageIsOfferedUntilClosed()
        {
            Assert.True(LoginSession.Instance.Initialize());
            string campaignId = "summer" + Guid.NewGuid().ToString("N");
            var cache = new PromotionsCachingManager();
            cache.UpdateCampaigns(new[] { new PromotionsCampaignData { CampaignId = campaignId, Version = "1", PassesFilter = true } }, new string[0]);
            var info = new JavaScriptObject
            {
                { "Type", "bubblicon" },
                { "DisplayInfo", new JavaScriptArray { new JavaScriptObject { { "Url", "http://localhost/promo" }, { "TargetWindow", "internal_window" }, { "WindowName", "dock" } } } },
                { "ActionInfo", new JavaScriptArray { new JavaScriptObject { { "Trigger", "click" }, { "Action", "GoToAppstore" } } } },
            };
            cache.UpdateMessages(campaignId, new[] { new PromotionsMessageData { MessageId = "m1", GroupMessageId = "g1", PassesFilter = true, MessageInfo = info } }, new string[0]);
            cache.Save();

            var manager = new PromotionsManager(LoginSession.Instance.IxneviaService, new SyncContextWrapper(new SynchronizationContext()));
            manager.Initialize();
            PromotionsMessage message = manager.GetMessages().Single(m => m.Campaign.CampaignId == campaignId);
            Assert.Equal("m1", message.Id);
            Assert.Equal("http://localhost/promo", message.DisplayInfo.Single().Url);
            Assert.Equal("click", message.ActionInfo.Single().Trigger);

            manager.NotifyMessageClosed(message);
            Assert.DoesNotContain(manager.GetMessages(), m => m.Campaign.CampaignId == campaignId);
            var next = new PromotionsManager(LoginSession.Instance.IxneviaService, new SyncContextWrapper(new SynchronizationContext()));
            next.Initialize();
            Assert.DoesNotContain(next.GetMessages(), m => m.Campaign.CampaignId == campaignId);
        }

        [Fact]
        public void ATimePassConditionIsMetWhenAGameEndsAfterItsWaitPeriod()
        {
            Assert.True(LoginSession.Instance.Initialize());
            string campaignId = "later" + Guid.NewGuid().ToString("N");
            var cache = new PromotionsCachingManager();
            var condition = new PromotionsUpdateCondition { TimePassSecs = 60, ReceivedTimestamp = DateTime.Now.AddHours(-1), Extra = campaignId };
            cache.UpdateCampaigns(new[] { new PromotionsCampaignData { CampaignId = campaignId, Version = "1", UpdateConditions = new[] { condition } } }, new string[0]);
            cache.Save();

            var manager = new PromotionsManager(LoginSession.Instance.IxneviaService, new SyncContextWrapper(new SynchronizationContext()));
            manager.Initialize();
            LoginSession.Instance.GamesManager.OnGameTerminated(new GameInfo { ID = 1230, GameTitle = "Quest" });

            bool met = false;
            for (int i = 0; i < 100 && !met; i++)
            {
                Thread.Sleep(100);
                met = new PromotionsCachingManager().GetAllConditions().Single(c => c.Extra == campaignId).ConditionMet;
            }
            Assert.True(met);
        }
    }
}
