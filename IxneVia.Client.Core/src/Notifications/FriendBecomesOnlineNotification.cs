/*
 * Notifies that a buddy came online. The title is the buddy's display name and the text is
 * localized. A hover-only "Open Chat" button opens a chat with that buddy.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.Core.Locales;
using System;

namespace IxneVia.Client.Core.Notifications
{
	public class FriendBecomesOnlineNotification : BuddyNotification
	{
		#region Ctor

        public FriendBecomesOnlineNotification(ICSAccount i_Buddy, string i_ServiceName)
			: base(i_Buddy, i_ServiceName)
		{

		}

		#endregion Ctor


		public override void FormatMessage()
		{
			Title = Buddy.DisplayName;
			MessageText = ResourcesIM.Notification_FriendBecomesOnline;
			AreButtonsMouseOverOnly = true;
			LeftButtonText = "Open Chat";
			// Three seconds, shorter than the eight used for game notifications.
			Timeout = TimeSpan.FromSeconds(3);
		}

		public override void DoLeftButtonAction()
		{
			var chat = new ActionChatWithBuddies
				{
					ChattableBuddy = Buddy
				};
			chat.InvokeManual();
		}


	}
}
