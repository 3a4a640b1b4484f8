/*
 * Holds a user authorization outcome: an Authorized flag and an eAPIResult code.
 */
namespace IxneVia.Client.API
{
	public class AuthorizeUserResult
	{
		public bool Authorized;

		public eAPIResult Result;
	}
}
