/*
 * Incoming group call notification. The title lists every caller's display name, and the answer
 * and decline buttons go to the session's voice call manager.
 */
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Locales;
using System.Linq;

namespace IxneVia.Client.Core.Notifications
{
	public class IncomingGroupCallNotification : IncomingCallNotification
	{
		/// <summary>
		/// Held separately from the single buddy passed to the base.
		/// </summary>
		public ICSAccount[] Buddies { get; private set; }

		#region Ctor

        public IncomingGroupCallNotification(ICSAccount i_Buddy, ICSAccount[] i_Buddies, string i_ServiceName)
			: base(i_Buddy, i_ServiceName)
		{
			Buddies = i_Buddies;
		}

		#endregion Ctor

		public override void FormatMessage()
		{
            // Buddies must be non-null; for example, names "Ann" and "Bo" give "Ann, Bo".
            Title = string.Join(", ", Buddies.Select(x => x.DisplayName).ToArray());
			MessageText = ResourcesIM.Notification_IncomingCall_GroupCall;
			LeftButtonText = ResourcesIM.Notification_IncomingCall_ButtonAnswer;
			RightButtonText = ResourcesIM.Notification_IncomingCall_ButtonDecline;
			// A null Timeout is assigned, unlike the timed buddy notifications.
			this.Timeout = null;
		}

		public override void DoLeftButtonAction()
		{
			LoginSession.Instance.VoiceCallManager.AnswerIncomingCall();
		}

		public override void DoRightButtonAction()
		{
            LoginSession.Instance.VoiceCallManager.DeclineIncomingCall();
		}


	}
}
