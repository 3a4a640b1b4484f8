using IxneVia.Client.BL.SkypeAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        /// <summary>Skype contacts, chat and calls, through the Skype client.</summary>
        public SkypeService SkypeService { get; private set; }

        partial void createSkypeService()
        {
            SkypeService = new SkypeService(SyncContext);
            registerChatService(SkypeService);
        }
    }
}
