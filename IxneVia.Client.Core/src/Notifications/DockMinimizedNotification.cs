/*
 * Tip notification telling the user which hotkey shows or hides the dock in-game. It hides the
 * secondary image and uses the default primary image.
 */
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Notifications
{
	public class DockMinimizedNotification : Notification
	{
		#region Ctor

		public DockMinimizedNotification()
		{
			IsSecondaryImageVisible = false;
			ShouldOverridePrimaryImageWithIxneviaDefault = true;
		}

		#endregion Ctor


		public override void FormatMessage()
		{
			Title = "To show/hide the dock in-game";
			// The hotkey is looked up by its "Show_Hide_Dock" key each time the message is
			// formatted, so it reflects the current binding.
			MessageText = string.Format("Hit {0}", WindowsManager.Instance.IxneviaDefaultHotkeys["Show_Hide_Dock"].PrettyName);
		}


	}
}
