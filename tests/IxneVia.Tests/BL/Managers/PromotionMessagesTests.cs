using System;
using System.Linq;
using IxneVia.Client.API;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Tests.CommonUtils;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>A campaign's message as the web service sends it builds its promotion.</summary>
    [Collection("IxneviaServer")]
    public class PromotionMessagesTests
    {
        [Fact]
        public void AMessageFromTheServiceBuildsItsDisplayAndActions()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var service = LoginSession.Instance.IxneviaService;
            string serverUrl = service.ServerUrl;
            using (var server = new LocalHttpServer())
            {
                server.Answers["/promotions/messages"] = Tuple.Create(200, "{\"Messages\":[{\"MessageId\":\"m1\",\"GroupMessageId\":\"g1\",\"PassesFilter\":true,\"MessageInfo\":" +
                    "{\"Type\":\"bubblicon\",\"DisplayInfo\":[{\"Url\":\"http://localhost/promo\",\"TargetWindow\":\"internal_window\",\"WindowName\":\"dock\"}],\"ActionInfo\":[{\"Trigger\":\"click\",\"Action\":\"GoToAppstore\"}]}}]}");
                service.ServerUrl = server.BaseUrl;
                try
                {
                    PromotionsMessageData data = service.QueryMessagesBlocking("c1", new string[0], "").Single();
                    var message = new PromotionsMessage(new PromotionsCampaignData { CampaignId = "c1" }, data.GroupMessageId, data.MessageId, data.Priority, false, data.MessageInfo);

                    Assert.Equal("http://localhost/promo", message.DisplayInfo.Single().Url);
                    Assert.Equal("click", message.ActionInfo.Single().Trigger);
                }
                finally
                {
                    service.ServerUrl = serverUrl;
                }
            }
        }
    }
}
