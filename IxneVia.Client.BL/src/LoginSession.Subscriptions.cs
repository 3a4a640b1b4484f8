using Ixnevia.Subscriptions;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public SubscriptionManager SubscriptionManager { get; } = new SubscriptionManager();
    }
}
