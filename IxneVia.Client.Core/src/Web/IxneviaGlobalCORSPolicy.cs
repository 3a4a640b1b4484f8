/*
 * Holds the origin lists and registers them as externally connectable sources for three fixed
 * origins. The static constructor runs before either method and picks the ad origin from the
 * command line or a feature flag. It marks that origin as new only when it is an extra subdomain.
 * Both registration methods then add one shared match list to the three fixed origins, and also to
 * the ad origin when it is new. The parameterless overload uses the built-in lists, while the
 * other uses the caller's list.
 */
using System;
using System.Linq;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Features;
using IxneVia.Client.Core.ODKv2;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web
{
	public sealed class IxneviaGlobalCORSPolicy
	{
		public const string kIxneviaWWWOrigin = "https://www.ixnevia.com";
		public const string kIxneviaContentOrigin = "https://content.ixnevia.com";
		public static readonly string kIxneviaAdOrigin;
		private static bool _isNewOrigin;
		private static readonly string[] kIxneviaCORSWhilteListedOrigins;
		public static readonly string[] kCORSWhilteListedOrigins;

		static IxneviaGlobalCORSPolicy()
		{
			kIxneviaAdOrigin = kIxneviaContentOrigin;
			_isNewOrigin = false;
			kIxneviaCORSWhilteListedOrigins = new string[]
			{
				"https://*.amazon-adsystem.com",
				"https://*.stickyadstv.com",
				"https://*.hadronid.net",
				"https://*.api.rlcdn.com",
				"https://*.lijit.com",
				"https://*.adingo.jp",
				"https://*.gumgum.com"
			};
			kCORSWhilteListedOrigins = new string[]
			{
				"https://*.google-analytics.com",
				"https://*.google-analytics.com",
				"https://*.ixnevia.com",
				"https://*.ixnevia.io",
				"https://*.ixnevia.co",
				"https://tracking.ixnevia.com",
				"https://analyticsnew.ixnevia.com",
				"http://analyticsnew.ixnevia.com",
				"ixnevia://"
			};
			try
			{
				// A command-line ad domain takes priority; the feature flag supplies a default
				// only when none is given.
				string text = IxneVia.BL.Interfaces.OWCommandLine.IxneviaCommandLine.ForCurrentProcess.IxneviaAdDomain;
				if (string.IsNullOrEmpty(text) && CommonFeatures.kUseWWWIxneviaDomain.Enabled)
				{
					text = "www.ixnevia.com";
				}
				if (string.IsNullOrEmpty(text))
				{
					return;
				}
				// With this feature off, the ad origin stays the content origin even when a domain
				// was found.
				if (!CommonFeatures.kChangeReferrerIfOWAdDomainChanges)
				{
					return;
				}
				kIxneviaAdOrigin = "https://" + text;
				// Only a subdomain of ixnevia.com other than www and content counts as new, so the
				// fixed hosts are never registered twice.
				_isNewOrigin = (kIxneviaAdOrigin != kIxneviaWWWOrigin && kIxneviaAdOrigin != kIxneviaContentOrigin && kIxneviaAdOrigin.EndsWith(".ixnevia.com"));
			}
			catch
			{
			}
		}

		public static void RegisterIxneviaGlobalExternallyConnectable()
		{
			ExtensionExternallyConnectable extensionExternallyConnectable = new ExtensionExternallyConnectable
			{
				Matches = kIxneviaCORSWhilteListedOrigins.Union(kCORSWhilteListedOrigins).ToArray()
			};
			CefUtils.AddExternallyConnectables("https://www.ixnevia.com", extensionExternallyConnectable);
			CefUtils.AddExternallyConnectables("https://content.ixnevia.com", extensionExternallyConnectable);
			CefUtils.AddExternallyConnectables("https://www.ixnevia.io", extensionExternallyConnectable);
			// Registering the ad origin only when it is new keeps the fixed origins from being
			// registered twice.
			if (IxneviaGlobalCORSPolicy._isNewOrigin)
			{
				CefUtils.AddExternallyConnectables(IxneviaGlobalCORSPolicy.kIxneviaAdOrigin, extensionExternallyConnectable);
			}
		}

		public static void RegisterIxneviaGlobalExternallyConnectable(string[] origins)
		{
			try
			{
				// A null list registers nothing, and any error raised during registration is
				// swallowed.
				if (origins != null)
				{
					ExtensionExternallyConnectable extensionExternallyConnectable = new ExtensionExternallyConnectable
					{
						Matches = origins
					};
					CefUtils.AddExternallyConnectables("https://www.ixnevia.com", extensionExternallyConnectable);
					CefUtils.AddExternallyConnectables("https://content.ixnevia.com", extensionExternallyConnectable);
					CefUtils.AddExternallyConnectables("https://www.ixnevia.io", extensionExternallyConnectable);
					if (IxneviaGlobalCORSPolicy._isNewOrigin)
					{
						CefUtils.AddExternallyConnectables(IxneviaGlobalCORSPolicy.kIxneviaAdOrigin, extensionExternallyConnectable);
					}
				}
			}
			catch
			{
			}
		}
	}
}
