/*
 * Script-facing calls that read and write one extension's settings through the current login
 * session's settings manager. Each outcome goes to a script callback as a success flag plus either
 * the settings or an error text.
 */
using ODKv2API;
using ODKv2API.Internal;
using IxneVia.Client.BL;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Windows;
using Ixnevia.ODK.Common.ODKv2API;
namespace ODKv2.Internal
{
	//
	// Ixnevia.Internal.Settings
	//
	public class IxneviaInternalSettingsExtensions : ODKv2APILocalHelper, IIxneviaInternalSettingsExtensions
	{
		public IxneviaInternalSettingsExtensions(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent) : base(browserView, extension, parent) { }
		protected override string Name { get { return "extensions"; } }

		public void get(string extensionId, JSFunctionDescriptor<GetExtensionSettingsResult> callback)
		{
			// Without a callback the settings are not even looked up, since there is nowhere to
			// deliver them.
			if (callback == null)
			{
				return;
			}

			GeneralExtensionSettings settings = LoginSession.Instance.NewSettingManager.GetExtensionSettings(extensionId);

			if (settings == null)
			{
				callback.Invoke(new GetExtensionSettingsResult()
				{
					Success = false,
					Error = "Failed to get extension settings"
				});
				return;
			}
			callback.Invoke(new GetExtensionSettingsResult()
			{
				Success = true,
				Settings = settings
			});
		}

		public void set(string extensionId, GeneralExtensionSettings settings, JSFunctionDescriptor<JSFunctionBaseResult> callback)
		{
			// Settings are written whether or not a callback was passed; the callback only reports
			// the outcome, passing the manager's error text through unchanged.
			IxneVia.Client.BL.Managers.NewSettings.SettingsSetResult result = LoginSession.Instance.NewSettingManager.SetExtensionSettings(extensionId, settings);

			if (!result.Success)
			{
				if (callback != null)
				{
					callback.Invoke(new JSFunctionBaseResult()
					{
						Success = false,
						Error = result.Error
					});
				}
				return;
			}
			if (callback != null)
			{
				callback.Invoke(new JSFunctionBaseResult()
				{
					Success = true,
				});
			}
		}
	}
}
