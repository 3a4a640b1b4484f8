using System.Linq;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.TeamSpeakAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        /// <summary>The chat rooms of all chat services, merged.</summary>
        public ChatRoomsManager ChatRoomsManager { get; private set; }

        /// <summary>The calls of all voice services, and push-to-talk.</summary>
        public VoiceCallManager VoiceCallManager { get; private set; }

        /// <summary>TeamSpeak 3 in games; the account services create it.</summary>
        public TeamSpeakService TeamSpeakService => AccountServiceManager?.Services.Values.OfType<TeamSpeakService>().FirstOrDefault();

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
