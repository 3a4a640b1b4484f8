using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        /// <summary>The chat rooms of all chat services, merged.</summary>
        public ChatRoomsManager ChatRoomsManager { get; private set; }

        /// <summary>The calls of all voice services, and push-to-talk.</summary>
        public VoiceCallManager VoiceCallManager { get; private set; }

        partial void registerChatService(IAccountService service)
        {
            AccountServiceManager.Services[service.ServiceName] = service;
        }

        partial void createChatRoomsAndCalls()
        {
            ChatRoomsManager = new ChatRoomsManager();
            VoiceCallManager = new VoiceCallManager();
        }
    }
}
