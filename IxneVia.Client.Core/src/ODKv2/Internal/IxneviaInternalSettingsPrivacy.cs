/*
 * Script-facing read and write of the user's privacy consent flags through PrivacyHelper. get
 * reports each optional mode as allowed or not, and set folds the incoming flags into a single
 * PrivacyMode bit set and stores it.
 */
using System;
using ODKv2API;
using ODKv2API.Internal;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;
using IxneVia.Client.CommonUtils.Utils.Privacy;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Windows;
using Ixnevia.ODK.Common.ODKv2API;
namespace ODKv2.Internal
{
	//
	// Ixnevia.Internal.Settings
	//
	public class IxneviaInternalSettingsPrivacy : ODKv2APILocalHelper, IIxneviaInternalSettingsPrivacy
	{
		public IxneviaInternalSettingsPrivacy(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent) : base(browserView, extension, parent) { }
		protected override string Name { get { return "privacy"; } }

		public void get(JSFunctionDescriptor<GetPrivacyResult> callback)
		{

			if (callback != null)
			{
				// Essential is reported as always on; the other flags come from ModeAllowed, each
				// queried with false as its second argument.
				callback.Invoke(new GetPrivacyResult()
				{
					Success = true,
					Flags = new PrivacyFlags
					{
						Essential = true,
						Usage = PrivacyHelper.ModeAllowed(PrivacyMode.Usage, false),
						Performance = PrivacyHelper.ModeAllowed(PrivacyMode.Performance, false),
						AmazonPublisher = PrivacyHelper.ModeAllowed(PrivacyMode.AmazonPublisher, false),
						USPV1 = PrivacyHelper.ModeAllowed(PrivacyMode.USPV1, false)
					}
				});
			}
		}
		public void set(PrivacyFlags flags, JSFunctionDescriptor<JSFunctionBaseResult> callback)
		{
			// Starting from Essential means it can never be switched off, and flags.Essential is
			// not read. For example, Usage and Performance set yields Essential | Usage |
			// Performance.
			PrivacyMode userPrivacyMode = PrivacyMode.Essential;
			if (flags.Usage)
			{
				userPrivacyMode |= PrivacyMode.Usage;
			}
			if (flags.Performance)
			{
				userPrivacyMode |= PrivacyMode.Performance;
			}
			if (flags.AmazonPublisher)
			{
				userPrivacyMode |= PrivacyMode.AmazonPublisher;
			}
			if (flags.USPV1)
			{
				userPrivacyMode |= PrivacyMode.USPV1;
			}

			PrivacyHelper.SetUserPrivacyMode(userPrivacyMode);

			if (callback != null)
			{
				callback.Invoke(new JSFunctionBaseResult()
				{
					Success = true
				});
			}
		}
	}
}
