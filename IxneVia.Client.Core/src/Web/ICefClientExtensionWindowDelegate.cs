/*
 * Contract for handling responses and unblocking requests in an extension window; it exposes that
 * extension and its data.
 */
using System;

namespace IxneVia.Client.Core.Web
{
	public interface ICefClientExtensionWindowDelegate
	{
		/// <summary>
		/// The redirect URL is an out parameter, so it is assigned whenever the method returns.
		/// </summary>
		bool HandleResponse(String originUrl, out string redirectUrl);
		bool UnBlockRequest(string requestUrl);
		Ixnevia.Extensions.IExtensionData ExtensionData { get; }
		Ixnevia.Extensions.IExtension Extension { get; }
	}
}
