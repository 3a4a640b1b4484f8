/*
 * Runs a built-in music player that is backed by an extension with a fixed UID. DoLaunch makes
 * sure that extension is installed and then asks the extension manager to launch it.
 * OnBeforeUninstalled uninstalls the extension and removes its saved package entry before the base
 * uninstall logic runs.
 */
namespace IxneVia.Client.Core.ODKv2 {
	using IxneVia.Client.CommonUtils.Logging;
	using IxneVia.Client.Core.Managers;
	using System;

	/// <summary>
	/// Built in music player app
	/// </summary>
	public class BuiltInMusicPlayerApp : BuiltInAppBase {
		private const string MUSIC_ANY_PLAYER_APP_UID = "lmmeghkppjekmhehmfdigfjaagnoolikgicaodim";
		private static readonly ILogger _logger = LogHelper.GetLogger();

		/// <inheritdoc />
		public BuiltInMusicPlayerApp() {
		}

		/// <summary>
		/// Attempt launching the music player.
		/// </summary>
		protected override void DoLaunch(object parameter) {
			// Install if missing
			IxneVia.Client.BL.LoginSession.Instance.ExtensionDataManager.EnsureDefaultExtensionInstalled(MUSIC_ANY_PLAYER_APP_UID);

			// A false result is only logged, and the launch is not retried.
			if (!AppCenter.Instance.ExtensionManager.LaunchApp(MUSIC_ANY_PLAYER_APP_UID, parameter)) {
				_logger.LogError("Failed to launch Music Player from dock - couldn't find extension.");
			}
		}

		/// <summary>
		/// Uninstalls the native music player.
		/// </summary>
		public override void OnBeforeUninstalled() {
			AppCenter.Instance.ExtensionManager.UninstallExtensionByUid(MUSIC_ANY_PLAYER_APP_UID);
			RemoveExtensionFromMyPackages(MUSIC_ANY_PLAYER_APP_UID);
			_logger.LogInfo("The native Music Player was uninstalled - good.");

			base.OnBeforeUninstalled();
		}

		/// <summary>
		/// Removes the extension from my packages.
		/// </summary>
		private void RemoveExtensionFromMyPackages(string extensionId) {
			// Package entries carry an "Extension_" prefix, so a UID u is looked up as
			// "Extension_u".
			string fullExtensionId = string.Format("Extension_{0}", extensionId);
			if (!IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticGeneral.MyPackages.Value.Contains(fullExtensionId)) {
				return;
			}

			IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticGeneral.MyPackages.Value.Remove(fullExtensionId);
			// Settings are saved only when an entry was removed, and the asynchronous save is not
			// awaited.
			IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticGeneral.SaveAsync();
		}
	}
}
