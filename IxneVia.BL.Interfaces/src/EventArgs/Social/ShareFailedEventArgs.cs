/*
 * Share upload event data for a failure, carrying an opaque retry context that is fixed at
 * construction because its setter is private.
 */
using System;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums.Social;

namespace IxneVia.BL.Interfaces.EventArgs.Social
{
	public class ShareFailedEventArgs : ShareUploadEventArgs
	{
		public object RetryContext { get; private set; }

		public ShareFailedEventArgs(IAccountService service, ShareMediaType mediaType, object retryContext)
			: base(service, mediaType)
		{
			this.RetryContext = retryContext;
		}
	}
}
