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
        /// <summary>The IM helper process that the multi-network chat services talk through.</summary>
        public PurplizerIOService PurplizerService { get; private set; }

        public IxneviaChatService IxneviaChatService { get; private set; }
        public FacebookChatService FacebookChatService { get; private set; }
        public GTalkService GTalkService { get; private set; }
        public YahooMessengerService YahooMessengerService { get; private set; }
        public XFireService XFireService { get; private set; }
        public RaptrChatService RaptrChatService { get; private set; }

        partial void createPurplizerServices()
        {
            PurplizerService = new PurplizerIOService(m_ChatSyncContext);

            IxneviaChatService = new IxneviaChatService(m_ChatSyncContext, PurplizerService);
            FacebookChatService = new FacebookChatService(m_ChatSyncContext, PurplizerService);
            GTalkService = new GTalkService(m_ChatSyncContext, PurplizerService);
            YahooMessengerService = new YahooMessengerService(m_ChatSyncContext, PurplizerService);
            XFireService = new XFireService(m_ChatSyncContext, PurplizerService);
            RaptrChatService = new RaptrChatService(m_ChatSyncContext, PurplizerService);

            registerChatService(IxneviaChatService);
            registerChatService(FacebookChatService);
            registerChatService(GTalkService);
            registerChatService(YahooMessengerService);
            registerChatService(XFireService);
            registerChatService(RaptrChatService);
        }
    }
}
