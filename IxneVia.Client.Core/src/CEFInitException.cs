/*
 * Exception that wraps a failure raised while initializing CEF, keeping the original as
 * InnerException.
 */
using System;

namespace IxneVia.Client.Core
{
	public sealed class CEFInitException : Exception
	{
		public CEFInitException(Exception inner)
			: base("Init CEF error", inner)
		{
		}
	}

}
