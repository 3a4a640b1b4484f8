/*
 * In-game touch controller notification with a 10-second timeout. Formatting sets no text; the
 * left button reports that the in-game welcome message was handled.
 */
using IxneVia.Client.BL;
using System;

namespace IxneVia.Client.Core.Notifications
{
    public sealed class TouchControllerInGameNotification : Notification
	{
		#region Ctor

		public TouchControllerInGameNotification()
		{
			Timeout = TimeSpan.FromSeconds(10);
		}

		#endregion Ctor

		/// <summary>
		/// Intentionally sets nothing.
		/// </summary>
		public override void FormatMessage()
		{
		}

		public override void DoLeftButtonAction()
		{
            LoginSession.Instance.TCManager.InGameWelcomeMessageHandled();
		}

	}
}
