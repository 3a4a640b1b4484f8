/*
 * Event data pairing a GameInfo with the process title and process name.
 */
using System;

namespace IxneVia.BL.Interfaces.Games
{
	public class GameInfoEventArgs : System.EventArgs
	{
		public GameInfo GameInfo { get; set; }

		public string ProcessTitle { get; set; }

		public string ProcessName { get; set; }
	}
}
