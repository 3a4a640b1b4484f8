/*
 * Foreground-change event data plus a flag telling whether the game has focus.
 */
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
	public class GameFocusForegroundChangedEventArgs : ForegroundChangedEventArgs
	{
		public bool GameInFocus { get; set; }
	}
}
