/*
 * Per-game record of two flags and a session counter; SettingsPageStats keeps a list of these.
 */
namespace IxneVia.Client.BL.Framework.Settings;

public class GameLowFpsIndication
{
	public int GameId { get; set; }

	public bool Disabled { get; set; }

	public bool Shown { get; set; }

	public int SessionCounter { get; set; }
}
