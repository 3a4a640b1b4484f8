using System;
using System.Collections.Generic;

namespace IxneVia.Client.API
{
	/// <summary>
	/// The server's play statistics of the user's games; Games is meaningful only when
	/// RequestResult is Success.
	/// </summary>
	public class MyGamesDataResult
	{
		public eAPIResult RequestResult;

		public MyGameData[] Games;
	}

	/// <summary>
	/// One game's statistics: when the user last played it, for how long in all, and which friends
	/// play it now.
	/// </summary>
	public class MyGameData
	{
		public int GameId;

		public DateTime LastPlayed;

		public bool IsCurrentlyPlayedByLoggedInUser;

		public long TotalTimeInSeconds;

		public List<PlayingUser> PlayingFriends;
	}

	/// <summary>
	/// A user playing a game, by chat user name.
	/// </summary>
	public class PlayingUser
	{
		public string UserName;
	}
}
