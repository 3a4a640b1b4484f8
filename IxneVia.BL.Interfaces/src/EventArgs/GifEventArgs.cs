/*
 * Base event data for GIF operations: an id, a success flag and an error message.
 */
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
	public class GifEventArgs : System.EventArgs
	{
		public uint Id { get; set; }

		public bool IsSucceded { get; set; }

		public string ErrorMessage { get; set; }
	}
}
