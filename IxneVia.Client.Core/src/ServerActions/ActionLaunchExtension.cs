/*
 * Ensures an extension identified by UID is present at no lower than the required Version, then
 * launches it and reports the outcome through an optional callback. Execute tries sources in
 * order: an extension already loaded in the extension manager, then one known to the login
 * session's extension data manager that registers successfully. Last, if DownloadMissing is set,
 * it downloads a package from DownloadURL or from the package info's extension file URL. The
 * download finishes asynchronously in client_DownloadFileCompleted, which installs, enables and
 * registers the package. Each successful path ends in DoneExecutingAction, which launches the app
 * before invoking the callback.
 */
using System;
using System.ComponentModel;
using System.Net;
using Newtonsoft.Json;
using IxneVia.Client.API;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ServerActions;
using Ixnevia.Extensions;

namespace IxneVia.Client.Core.ServerActions
{
	class ActionLaunchExtension : IxneVia.Client.BL.Actions.ActionBase
	{
		static readonly ILogger s_Logger = LogHelper.GetLogger();

		public string UID { get; set; }

		public string DownloadURL { get; set; }
		public bool DownloadMissing { get; set; }
		public object Parameter { get; set; }
		public string CallerName { get; set; }
		[JsonConverter(typeof(IxneVia.BL.Interfaces.Enums.Converters.MyVersionJsonConverter))]
		public Version Version { get; set; }

		Action<object> Callback;
		public override void Execute(string i_CallerName, Action<object> i_Callback = null)
		{
			CallerName = i_CallerName;
			Callback = i_Callback;
			if (AppCenter.Instance.ExtensionManager == null) { return; }

			ODKv2.Extension ext = AppCenter.Instance.ExtensionManager.GetExtension(UID);
			if (ext != null)
			{
				// A null Version accepts any installed version. Otherwise, for example, installed
				// 1.2 satisfies a required 1.1 but 1.0 does not, and control falls through to the
				// next source.
				if (Version == null || ext.ExtensionData.Version >= Version)
				{
					DoneExecutingAction(true);
					return;
				}
			}
			ExtensionData extensionData = LoginSession.Instance.ExtensionDataManager.GetExtension(UID);
			if (extensionData != null)
			{
				if (Version == null || extensionData.BasicMetadata.Version >= Version)
				{
					// Registration must succeed and the extension manager must then return the
					// extension; otherwise control falls through to the download step.
					if (LoginSession.Instance.ExtensionDataManager.RegisterExtension(extensionData))
					{
						ext = AppCenter.Instance.ExtensionManager.GetExtension(UID);
						if (ext != null)
						{
							DoneExecutingAction(true);
							return;
						}
					}
				}
			}
			if (DownloadMissing)
			{


				var client = new WebClient();

				var strURL = this.DownloadURL;
				if (string.IsNullOrEmpty(strURL))
				{
					// With no explicit URL, the package's extension file URL is used. A missing
					// package leaves strURL null or empty, which fails the well-formed check
					// below, so no download starts.
					PackageInfo pi = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(UID, false, true);
					if(pi != null)
					{
						strURL = ((MarketplaceFileInfo)pi.Files[ePackageFileType.Extension]).DownloadUrl;
					}
				}

				if (System.Uri.IsWellFormedUriString(strURL, System.UriKind.Absolute))
				{

					var url = new Uri(strURL);
					string fileName = HelperCommonConfiguration.GenerateTempFileName();
					client.DownloadFileCompleted += client_DownloadFileCompleted;

					LaunchAppParameters.OriginCaller origin = ConvertStringToOrigin(i_CallerName);
					
					// The temp file path travels as the download's user state inside
					// LaunchAppParameters, so the completion handler knows which file to install.
					// This Parameter holds that path, not the action's own Parameter.
					client.DownloadFileAsync(url, fileName, new LaunchAppParameters() { Parameter = fileName, Origin = origin });

				}
			}
		}

		private static LaunchAppParameters.OriginCaller ConvertStringToOrigin(string i_CallerName)
		{
			LaunchAppParameters.OriginCaller origin;
			// Matching is exact and case-sensitive; for example, "Startup" maps to Unknown.
			if (i_CallerName == "GameEvents")
			{
				origin = LaunchAppParameters.OriginCaller.GEP.GameEvents;
			}
			else if (i_CallerName == "ODK")
			{
				origin = LaunchAppParameters.OriginCaller.ODK;
			}
			else if (i_CallerName == "startup")
			{
				origin = LaunchAppParameters.OriginCaller.Startup;
			}
			else
			{
				origin = LaunchAppParameters.OriginCaller.Unknown;
			}
			return origin;
		}

		void DoneExecutingAction(object result)
		{
			// Only a boxed true launches the app. False or any non-bool result is passed straight
			// to the callback.
			if (result is bool && ((bool) result))
			{
				AppCenter.Instance.ExtensionManager.LaunchApp(UID, new LaunchAppParameters() { Parameter = Parameter, Origin = ConvertStringToOrigin(CallerName)}, true);
			}
			Callback?.Invoke(result);
		}

		void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (e.Cancelled || e.Error != null)
			{
				DoneExecutingAction(false);
				return;
			}
			var launchAppParameters = (LaunchAppParameters)e.UserState;
			try
			{
				// Install
				ExtensionDataManager edm = LoginSession.Instance.ExtensionDataManager;

				// i_SkipUIDTest is true, so success is judged afterwards by whether the manager
				// knows UID once registration is done. A package that carries a different UID
				// therefore ends in false.
				ExtensionData ed = edm.InstallExtensionFromPath((string)launchAppParameters.Parameter, i_SkipUIDTest: true);
				if (ed == null)
				{
					// Couldn't install
					BL.ODKv2.Managers.DataManager.ExtensionDataManager.ShowGeneralError(null);
					DoneExecutingAction(false);
					return;
				}
				else
				{

					ed.IsEnabled = true;
					// Register
					if (edm.RegisterExtension(ed))
					{
						// Success
						if (AppCenter.Instance.ExtensionManager.GetExtension(UID) != null)
						{
							DoneExecutingAction(true);
							return;
						}
					}
				}
			}
			catch (Exception ex)
			{
				s_Logger.HandleCatch(ex, "Error installing/running extension");
			}
			// Reached after a caught exception, or when registration or the UID lookup fails, so
			// the callback still receives false.
			DoneExecutingAction(false);
		}
	}
}
