/*
 * Treats a skin extension as never running and never visible. Close only detaches this class's
 * handler from the skin manager's change event and does not call the base Close.
 */
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.Skins.Framework;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ODKv2.Games;
using IxneVia.Client.Core.Windows;
using Ixnevia.Extensions;

namespace IxneVia.Client.Core.ODKv2
{
	/// <inheritdoc/>
	internal class ExtensionSkinApp : Extension
	{
		/// <inheritdoc/>
		public ExtensionSkinApp(IExtensionsService service, ExtensionData i_ExtensionData) : base(service, i_ExtensionData)
		{
		}

		private void SkinsManagerOnCurrentSkinChanged(bool i_WasDirectlySetByUser)
		{
			// The handler removes itself, so it reacts to at most one skin change per
			// subscription; removing a handler that is already detached does nothing.
			LoginSession.Instance.IxneviaSkinsManager.CurrentSkinChanged -= SkinsManagerOnCurrentSkinChanged;
		}

		/// <inheritdoc/>
		public override bool IsRunning => false;

		/// <inheritdoc/>
		internal override bool IsVisible => false;

		/// <inheritdoc/>
		public override void Close()
		{
			LoginSession.Instance.IxneviaSkinsManager.CurrentSkinChanged -= SkinsManagerOnCurrentSkinChanged;
		}
	}
}
