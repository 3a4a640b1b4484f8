/*
 * Pairs an array of ProfileResult records with the eAPIResult of the request.
 */
namespace IxneVia.Client.API
{
	public class GetProfilesResult
	{
		public ProfileResult[] Profiles;

		public eAPIResult Result;
	}
}
