/*
 * Analytics DTOs: per-game totals keyed by string, each holding start counts and play time in
 * seconds, plus a sharing-links count with recent links.
 */
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Analytics
{
	public class PartnerTotalGamesResult
	{
		public Dictionary<string, TotalSingleGameEntry> Games { get; set; }
	}

	public class SharingLinksResult
	{
		public int TotalLinksCount { get; set; }

		public List<string> LatestLinks { get; set; }
	}

	public class TotalSingleGameEntry
	{
		public string GameId { get; set; }

		public long GamesStarted { get; set; }

		public long UniqueGamesStarted { get; set; }

		public long TotalPlayTimeInSec { get; set; }
	}
}
