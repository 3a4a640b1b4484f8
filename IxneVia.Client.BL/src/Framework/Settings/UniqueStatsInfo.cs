/*
 * Day and month timestamp strings plus a flag, folded into one string by toCompareString.
 */
namespace IxneVia.Client.BL.Framework.Settings;

public class UniqueStatsInfo
{
	public string DayTimestamp { get; set; }

	public string MonthTimestamp { get; set; }

	public bool TotalsFlag { get; set; }

	public static string toCompareString(UniqueStatsInfo i_Info)
	{
		if (i_Info == null)
		{
			return null;
		}
		// Nulls become empty strings, so a fresh instance gives "::False" and a null argument
		// gives null.
		return ((i_Info.DayTimestamp == null) ? "" : i_Info.DayTimestamp) + ":" + ((i_Info.MonthTimestamp == null) ? "" : i_Info.MonthTimestamp) + ":" + i_Info.TotalsFlag;
	}
}
