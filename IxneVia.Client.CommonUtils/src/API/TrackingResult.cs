/*
 * Base for tracking results; Token starts as an empty string rather than null.
 */
namespace IxneVia.Client.API
{
	public class TrackingResult
	{
		public string Token = "";
	}
}
