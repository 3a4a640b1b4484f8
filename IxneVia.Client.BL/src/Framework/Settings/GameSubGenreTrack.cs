/*
 * Pairs a sub-genre name with a minute total; SettingsPageStats keeps a list of these.
 */
namespace IxneVia.Client.BL.Framework.Settings;

public class GameSubGenreTrack
{
	public string GameSubGenre { get; set; }

	public int TotalMinutes { get; set; }
}
