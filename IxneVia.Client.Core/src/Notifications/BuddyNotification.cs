using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.Client.Core.Notifications
{
    /// <summary>
    /// Base for notices about one buddy of a chat service.
    /// </summary>
    public abstract class BuddyNotification : Notification
    {
        public ICSAccount Buddy { get; private set; }
        public string ServiceName { get; private set; }

        protected BuddyNotification(ICSAccount i_Buddy, string i_ServiceName)
        {
            Buddy = i_Buddy;
            ServiceName = i_ServiceName;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(" | Buddy: {0} | Service: {1}", Buddy?.DisplayName, ServiceName);
        }
    }
}
