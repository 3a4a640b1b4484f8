/*
 * Adds the output file name and a duration to the GIF result data.
 */
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
	public class CaptureGifEventArgs : GifEventArgs
	{
		public string FileName { get; set; }

		public ulong Duration { get; set; }
	}
}
