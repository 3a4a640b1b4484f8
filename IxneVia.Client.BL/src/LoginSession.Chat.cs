using IxneVia.BL.Interfaces.AccountServices;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The chat, voice and overlay services of the session. Each group is created in its own file
    /// (LoginSession.Chat.*.cs): the overlay, the IM helper and its networks, Skype, Steam,
    /// TeamSpeak, the merged chat rooms and calls, and the app store catalogue.
    /// </summary>
    public partial class LoginSession
    {
        partial void CreateChatAndOverlayServices()
        {
            createOverlayService();
            createPurplizerServices();
            createSkypeService();
            createSteamService();
            // The rooms and calls managers hook to the chat and call services registered so far.
            createChatRoomsAndCalls();
        }

        partial void createOverlayService();
        partial void createPurplizerServices();
        partial void createSkypeService();
        partial void createSteamService();
        partial void createChatRoomsAndCalls();

        /// <summary>
        /// Adds a chat service to the session's account services, where the rooms and calls
        /// managers, the auto-connect and the settings find it (LoginSession.Chat.Rooms.cs).
        /// </summary>
        partial void registerChatService(IAccountService service);
    }
}
