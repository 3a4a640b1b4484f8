/*
 * Incoming one-to-one call notification. Its wording depends on whether a call is already in
 * progress: an add-to-conference prompt if so, a plain answer prompt otherwise. In both cases the
 * left button answers and the right button declines through the voice call manager.
 */
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Locales;

namespace IxneVia.Client.Core.Notifications
{
	public class IncomingPrivateCallNotification : IncomingCallNotification
	{
		#region Ctor

        public IncomingPrivateCallNotification(ICSAccount i_Buddy, string i_ServiceName)
			: base(i_Buddy, i_ServiceName)
		{
		}

		#endregion Ctor

		public override void FormatMessage()
		{
			Title = Buddy.DisplayName;
			this.Timeout = null;
            // Read only when FormatMessage runs; a call that starts or ends afterwards does not
            // change the text.
            bool isCurrentlyInCall = LoginSession.Instance.VoiceCallManager.IsInProgress;
            if (isCurrentlyInCall)
            {
                // The button labels differ from the answer case, but the right button is the same
                // decline label.
                MessageText = ResourcesIM.Notification_IncomingCall_AddToConfrence;
                LeftButtonText = ResourcesIM.Notification_IncomingCall_ButtonAdd;
                RightButtonText = ResourcesIM.Notification_IncomingCall_ButtonDecline;
            }
            else
            {
                MessageText = ResourcesIM.Notification_IncomingCall;
                LeftButtonText = ResourcesIM.Notification_IncomingCall_ButtonAnswer;
                RightButtonText = ResourcesIM.Notification_IncomingCall_ButtonDecline;
            }
		}

		/// <summary>
		/// Both the "Add" and "Answer" labels lead to this same call.
		/// </summary>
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
