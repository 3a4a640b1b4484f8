/*
 * Tells shutdown event handlers the reason for shutdown and whether the store should close too,
 * both fixed at construction since the setters are private.
 */
using System;



namespace IxneVia.Client.BL

{

	public class IxneviaShutdownEventArgs : EventArgs

	{

		public IxneviaShutdownEventArgs(bool i_AlsoCloseStore, ShutdownReason reason)

		{

			AlsoCloseStore = i_AlsoCloseStore;

			Reason = reason;

		}



		public bool AlsoCloseStore

		{

			get; private set;

		}



		public ShutdownReason Reason

		{

			get; private set;

		}

	}

}
