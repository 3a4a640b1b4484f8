/*
 * Shared abstract base of the private and group incoming call notifications; it adds nothing to
 * BuddyNotification itself.
 */
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.Client.Core.Notifications
{
	public abstract class IncomingCallNotification : BuddyNotification
	{
		#region Ctor

        public IncomingCallNotification(ICSAccount i_Buddy, string i_ServiceName)
			: base(i_Buddy, i_ServiceName)
		{

		}

		#endregion Ctor
		
	}
}
