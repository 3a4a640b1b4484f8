/*
 * Streaming variant of the buddy game notification. It replaces the formatting with fixed English
 * text and a "Watch Live!" button that opens StreamUri in a browser tab. The constructor does not
 * set StreamUri, so it must be assigned before DoLeftButtonAction or ToString, which both
 * dereference it.
 */
using System;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.Core.Actions;

namespace IxneVia.Client.Core.Notifications
{
	public class BuddyStreamingGameNotification : BuddyGameNotification
	{
		#region Properties

		public Uri StreamUri
		{
			get;
			set;
		}

		public string StreamingService
		{
			get;
			set;
		}
		
		#endregion // Properties

		#region Ctor

        public BuddyStreamingGameNotification(ICSAccount i_Buddy, string i_ServiceName, string i_GameName)
			: base(i_Buddy, i_ServiceName, i_GameName)
		{

		}

		#endregion Ctor

		/// <summary>
		/// Unlike the base, this does not set AreButtonsMouseOverOnly.
		/// </summary>
		public override void FormatMessage()
		{
			Title = Buddy.DisplayName;
			MessageText = string.Format("Started streaming {0}", GameName);
			
			LeftButtonText = "Watch Live!";
			this.Timeout = TimeSpan.FromSeconds(8);
			
		}

		public override void DoLeftButtonAction()
		{
			// The stream URI string serves as both the URL and the tab name.
			var action = new ActionBrowseToUri
				{
					URL = this.StreamUri.ToString(), TargetTabName = StreamUri.ToString()
				};
			action.InvokeManual();
		}


		public override string ToString()
		{
			return base.ToString() + string.Format(" | Stream Uri: {0}", StreamUri.ToString());
		}

    }
}
