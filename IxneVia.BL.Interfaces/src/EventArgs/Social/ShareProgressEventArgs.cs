/*
 * Progress report for a share upload: the constructor passes service and media type to the base
 * and stores the opaque share context, the state and an integer progress, all settable afterwards.
 */
using System;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums.Social;

namespace IxneVia.BL.Interfaces.EventArgs.Social
{
	public class ShareProgressEventArgs : ShareUploadEventArgs
	{
		public object ShareContext { get; set; }

		public ShareState State { get; set; }

		public int Progress { get; set; }

		public ShareProgressEventArgs(IAccountService service, ShareMediaType mediaType, object shareContext, ShareState state, int progress)
			: base(service, mediaType)
		{
			State = state;
			Progress = progress;
			ShareContext = shareContext;
		}
	}
}
