/*
 * Notifies that a buddy started playing a game. It extends BuddyNotification with the game name,
 * which is shown in the message and appended to ToString. Its hover-only "Open Chat" button opens
 * a chat with the buddy.
 */
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.Core.Locales;
using System;

namespace IxneVia.Client.Core.Notifications
{
	public class BuddyGameNotification : BuddyNotification
	{
		#region Properties

		/// <summary>
		/// Set only by the constructor.
		/// </summary>
		public string GameName
		{
			get;
			private set;
		}

		#endregion // Properties

		#region Ctor

        public BuddyGameNotification(ICSAccount i_Buddy, string i_ServiceName, string i_GameName)
			: base(i_Buddy, i_ServiceName)
		{
			GameName = i_GameName;
		}

		#endregion Ctor

		public override void FormatMessage()
		{
			Title = Buddy.DisplayName;
			// The localized format string receives GameName as {0}.
			MessageText = string.Format(ResourcesIM.Notification_FriendStartedPlaying, GameName);
			// Buttons appear only on mouse-over, and the notification times out after 8 seconds.
			AreButtonsMouseOverOnly = true;
			LeftButtonText = "Open Chat";
			this.Timeout = TimeSpan.FromSeconds(8);
		}

        public override void DoLeftButtonAction()
		{
            ActionChatWithBuddies chat = new ActionChatWithBuddies
                {
                    ChattableBuddy = Buddy
                };
			chat.InvokeManual();
		}


        public override string ToString()
        {
            // Produces the base description followed by, for example, " | Game Name: Chess".
            return base.ToString() + string.Format(" | Game Name: {0}", GameName);
        }
	}
}
