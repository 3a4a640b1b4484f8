/*
 * Lets script pause and resume hotkey handling by switching the execution state held on
 * HotkeysOverlayService. The state is set through the type, not through this instance, so one
 * disable applies until some caller invokes enable.
 */
#region Using Directives

using ODKv2API.Internal;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.Core.Managers.Hotkeys;

using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Windows;
using Ixnevia.ODK.Common.ODKv2API;

#endregion

namespace ODKv2.Internal
{
	//
	// Ixnevia.Internal.Settings
	//
	public class IxneviaInternalSettingsHotkeys : ODKv2APILocalHelper, IIxneviaInternalSettingsHotkeys
	{
		public IxneviaInternalSettingsHotkeys(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent) : base(browserView, extension, parent) { }
		protected override string Name { get { return "hotkeys"; } }

		public void disable()
		{
			HotkeysOverlayService.SetExecutionState(HotkeysOverlayService.ExecuteHotkeysState.DontExecute);
		}
		public void enable()
		{
			HotkeysOverlayService.SetExecutionState(HotkeysOverlayService.ExecuteHotkeysState.Execute);
		}
	}
}
