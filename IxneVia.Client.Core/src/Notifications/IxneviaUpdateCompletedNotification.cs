/*
 * Notification shown after an update. It names the client and the new version, times out after 20
 * seconds, and its button opens the release notes link.
 */
using IxneVia.Client.BL;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.BL.Framework.Settings;
using System;

namespace IxneVia.Client.Core.Notifications
{
	public class IxneviaUpdateCompletedNotification : Notification
	{
		#region Ctor

		public IxneviaUpdateCompletedNotification()
		{
			Timeout = TimeSpan.FromSeconds(20);
			IsSecondaryImageVisible = false;
            ShouldOverridePrimaryImageWithIxneviaDefault = true;
		}

		#endregion Ctor

		public override void FormatMessage()
		{
			Title = string.Format("{0} has been updated", LoginSession.Instance.SettingsManager.IxneviaConfiguration.ClientNameOneWordName);
			MessageText = string.Format("New version is {0}", 
                LoginSession.CurrentVersion.Substring(0,
                LoginSession.CurrentVersion.LastIndexOf(".")));
			LeftButtonText = "What's New";
		}

		public override void DoLeftButtonAction()
		{
			var browserOpener = new ActionBrowseToUri
				{
					URL = SettingsBL.StaticGeneral.IxneviaReleaseNotesLink
				};
			browserOpener.InvokeManual();
		}

	}
}
