/*
 * Plain holder for three string properties named after hash algorithms, with no logic.
 */
using Newtonsoft.Json;

namespace IxneVia.BL.Interfaces.Settings.Extensions
{
	public class EmailHashes
	{
		public string SHA1 { get; set; }
		public string SHA256 { get; set; }
		public string MD5 { get; set; }

		public EmailHashes()
		{
		}
	}
}
