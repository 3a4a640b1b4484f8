/*
 * Maps an extension, given by name or by IExtension, to its own subfolder under the configured
 * video-capture or screen-capture folder, and maps an extension ID to a subfolder of the roaming
 * app-data folder. Each name goes through ValidateExtensionName, which passes it to
 * PathUtils.ValidateNamePathString, before Path.Combine joins it to the base folder. As a result,
 * both overloads of each getter give the same path for the same name.
 */
using System.IO;

using Ixnevia.Extensions;

using IxneVia.Client.BL.Framework.Settings;



namespace IxneVia.Client.CommonUtils

{
	public static class ExtensionUtils

	{

		static readonly string kInvalidChars = new string(Path.GetInvalidFileNameChars()) +

							 new string(Path.GetInvalidPathChars());



		/// <summary>
		/// Only this overload is an extension method, so it can be called as
		/// name.GetExtensionVideosFolder().
		/// </summary>
		public static string GetExtensionVideosFolder(this string extensionName)

		{

			string name = ValidateExtensionName(extensionName);

			return Path.Combine(SettingsBL.StaticGeneral.Folders_VideoCapturesFolder, name);

		}



		public static string GetExtensionPicturesFolder( string extensionName)

		{

			string name = ValidateExtensionName(extensionName);

			return Path.Combine(SettingsBL.StaticGeneral.Folders_ScreenCapturesFolder, name);

		}



		public static string GetExtensionVideosFolder( IExtension extension)

		{

			// When Data is null, a null name is handed to the validator.
			string name = ValidateExtensionName(extension.Data?.Name);

			return Path.Combine(SettingsBL.StaticGeneral.Folders_VideoCapturesFolder, name);

		}



		public static string GetExtensionPicturesFolder( IExtension extension)

		{

			string name = ValidateExtensionName(extension.Data?.Name);

			return Path.Combine(SettingsBL.StaticGeneral.Folders_ScreenCapturesFolder, name);

		}



		public static string GetExtensionAppDataFolder(string extensionID)

		{

			return Path.Combine(HelperCommonConfiguration.IxneviaRoamingAppDataFolder, extensionID);

		}



		public static string ValidateExtensionName(string extensionName)

		{

			return PathUtils.ValidateNamePathString(extensionName);

		}

	}

}
