using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.NeoseekerAdapters
{
    /// <summary>
    /// The Neoseeker account service. Neoseeker's sign-in and upload service cannot be reached
    /// from here, so this is a plain stand-in: the account never connects and a share is marked
    /// failed, which the sharing UI shows as such.
    /// </summary>
    public class NeoseekerService : AccountServiceBase
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        public NeoseekerService(ISynchronizationContext i_SyncContext)
        {
            Flags = eAccountServiceFlags.Publisher;
            m_Actions = new ActionQueue(i_SyncContext, typeof(NeoseekerService).Name, false);
            Model = new NeoseekerModel(this);
        }

        public override eSocialNetwork SocialNetwork
        {
            get { return eSocialNetwork.Neoseeker; }
        }

        public void AuthorizeNeoseekerAccount()
        {
            s_Logger.LogInfo("Neoseeker sign-in is not available");
        }

        public void ShareMediaElement(IMediaElement i_MediaElement)
        {
            i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.Neoseeker, eSharingStatus.Failed);
        }
    }
}
