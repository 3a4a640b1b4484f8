namespace IxneVia.Client.API
{
	/// <summary>
	/// The chat servers with their load; the chat service picks one at random, weighted by load.
	/// </summary>
	public class GetXmppServersResult
	{
		public ServerInfo[] Servers;

		public eAPIResult Result;
	}

	public class ServerInfo
	{
		public string Address;

		public int Load;
	}

	/// <summary>The user name that an e-mail address signs in as; meaningful only when Result is OK.</summary>
	public class GetUsernameByEmailResult
	{
		public string Username;

		public eAPIResult Result;
	}
}
