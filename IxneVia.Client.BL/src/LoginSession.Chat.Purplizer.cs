using IxneVia.Client.BL.FacebookChatAdapters;
using IxneVia.Client.BL.GTalkAdapters;
using IxneVia.Client.BL.IxneviaChatAdapters;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.RaptrChatAdapters;
using IxneVia.Client.BL.XFireAdapters;
using IxneVia.Client.BL.YahooMessengerAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public IxneviaChatService IxneviaChatService { get; private set; }
        public FacebookChatService FacebookChatService { get; private set; }
        public GTalkService GTalkService { get; private set; }
        public YahooMessengerService YahooMessengerService { get; private set; }
        public XFireService XFireService { get; private set; }
        public RaptrChatService RaptrChatService { get; private set; }

        partial void createPurplizerServices()
        {
            IxneviaChatService = new IxneviaChatService(SyncContext, PurplizerService);
            FacebookChatService = new FacebookChatService(SyncContext, PurplizerService);
            GTalkService = new GTalkService(SyncContext, PurplizerService);
            YahooMessengerService = new YahooMessengerService(SyncContext, PurplizerService);
            XFireService = new XFireService(SyncContext, PurplizerService);
            RaptrChatService = new RaptrChatService(SyncContext, PurplizerService);

            registerChatService(IxneviaChatService);
            registerChatService(FacebookChatService);
            registerChatService(GTalkService);
            registerChatService(YahooMessengerService);
            registerChatService(XFireService);
            registerChatService(RaptrChatService);
        }
    }
}
