using System.Linq;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.TeamSpeakAdapters;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The session's account services; CreateAccountServices (Managers/LoginSession.Accounts.cs)
    /// creates them with the window requests.
    /// </summary>
    public partial class LoginSession
    {
        public AccountServiceManager AccountServiceManager { get; private set; }

        /// <summary>TeamSpeak 3 in games; the account services create it.</summary>
        public TeamSpeakService TeamSpeakService => AccountServiceManager?.Services.Values.OfType<TeamSpeakService>().FirstOrDefault();

        /// <summary>Sharing to Twitter and its check-ins; the account services create it.</summary>
        public Ixnevia.Social.Twitter.TwitterService TwitterService => AccountServiceManager?.Services.Values.OfType<Ixnevia.Social.Twitter.TwitterService>().FirstOrDefault();
    }
}
