/*
 * Event data for a hotkey change: the new hotkey, the hotkey it replaced, and the game.
 */
using System;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Settings;
namespace IxneVia.Client.BL.Managers
{
	public class HotKeysChangedEventArgs : EventArgs
	{
		public Hotkey hotkey { get; set; }

		public Hotkey PrevHotkey { get; set; }

		public GameInfo Game { get; set; }
	}
}
