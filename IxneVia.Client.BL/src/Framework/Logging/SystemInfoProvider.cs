/*
 * Adds a short set of environment details to a caller's dictionary. These are the raw user name
 * and the OS major.minor version. They also include DPI and Flash version when settings exist, the
 * resolution (empty without a windows manager) and a summary of four culture names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Framework.Logging
{
	public class SystemInfoProvider
	{
		public static CultureInfo ApplicationCultureInfo { get; set; }

		public void PopulateDictionary(IDictionary<string, object> dict)
		{
			// Dictionary.Add throws if the caller's dictionary already holds any of these keys.
			dict.Add(eInfo.Username.ToString(), Environment.UserName);
			// For example, version 10.0.19045 is reported as "10.0".
			dict.Add(eInfo.OSVersion.ToString(), Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString());
			if (LoginSession.Instance.SettingsManager != null)
			{
				dict.Add(eInfo.BrowserDisplayScaleFactor.ToString(), LoginSession.Instance.SettingsManager.MainWindowDPI);
				dict.Add(eInfo.FlashVersion.ToString(), LoginSession.Instance.SettingsManager.InstalledFlashPlayerVersion);
			}
			string resolutionString = string.Empty;
			if (LoginSession.Instance.WindowsManagerBL != null)
			{
				resolutionString = LoginSession.Instance.WindowsManagerBL.ResolutionManager.EffectiveResoltuionString;
			}
			dict.Add(eInfo.Resolution.ToString(), resolutionString);
			dict.Add(eInfo.Language.ToString(), SystemInfoProvider.GetOSLanguageInfo());
		}

		/// <summary>
		/// Reports the installed, original, current UI and application cultures. The application
		/// culture shows "none" until ApplicationCultureInfo is set.
		/// </summary>
		public static string GetOSLanguageInfo()
		{
			return string.Format("Installed: {0}, Current: {1}, GUI: {2}, App: {3}", new object[]
			{
				CultureInfo.InstalledUICulture.Name,
				CultureHelper.OriginalCulture.Name,
				CultureInfo.CurrentUICulture.Name,
				(SystemInfoProvider.ApplicationCultureInfo == null) ? "none" : SystemInfoProvider.ApplicationCultureInfo.Name
			});
		}
	}
}
