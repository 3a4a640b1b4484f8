/*
 * Flat public-field record describing one user profile, with names, country and three avatar link
 * sizes.
 */
namespace IxneVia.Client.API
{
	public class ProfileResult
	{
		public string FirstName;

		public string LastName;

		public string NickName;

		public string UserName;

		public int Gender;

		public long BirthDateMiliseconds;

		public string Country;

		public string AvatarSmallLink;

		public string AvatarMediumLink;

		public string AvatarLargeLink;
	}
}
