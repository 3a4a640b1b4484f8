
/*
 * Carries an optional game id as a public nullable field, null when not set.
 */
namespace IxneVia.BL.Interfaces.Services
{
	public class AnalyticsCounterOverrides
	{
		public int? gameId;
	}
}
