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

namespace IxneVia.Client.API
{
	/// <summary>Whether the server holds a newer game list than the client's.</summary>
	public enum eGameListStatus
	{
		UnChanged,
		Changed
	}

	/// <summary>
	/// The server's game list: its version and where to download it gzipped, whole and, when the
	/// server has one, as a diff from the client's version.
	/// </summary>
	public class GameListResult
	{
		public eGameListStatus GameListStatus;

		public int GameListVersion;

		public string GameListGzipURL;

		public string GameListGzipDiffURL;
	}
}
