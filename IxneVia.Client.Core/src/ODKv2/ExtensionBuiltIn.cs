using System.Windows;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.Skins.Framework;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Windows;
using Ixnevia.Extensions;
using Ixnevia.Extensions.Validation;

namespace IxneVia.Client.Core.ODKv2
{
	/// <inheritdoc/>
	internal class ExtensionBuiltIn : Extension
	{
		/// <inheritdoc/>
		public ExtensionBuiltIn(IExtensionsService service, ExtensionData i_ExtensionData) : base(service, i_ExtensionData) { }

		/// <inheritdoc/>
		protected override void DoLaunch(object i_Parameter, bool silent = true)
		{
			(ExtensionData.Data as BuiltInAppBase)?.Launch(i_Parameter);
			// The built-in app's own launch runs first, then the base launch; when the data is not
			// an IBuiltInAppData, only the base launch runs.
			base.DoLaunch(i_Parameter, silent);
		}

		/// <summary>
		/// A built-in app opens a window or another app of its own, so it keeps no running state.
		/// </summary>
		public override bool IsRunning => false;

		internal override bool IsVisible => false;

		/// <inheritdoc/>
		public override void Close()
		{
			(ExtensionData.Data as BuiltInAppBase)?.Close();
		}
	}
}
