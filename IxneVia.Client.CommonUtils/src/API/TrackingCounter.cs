/*
 * Tracking counter rows with a value, access times and nullable ids; every property is settable
 * only within this assembly.
 */
using System;

namespace IxneVia.Client.API
{
	public class TrackingCounterResult : TrackingResult
	{
		public TrackingCounterRow[] Data { get; internal set; }
	}

	public class TrackingCounterRow
	{
		public double Value { get; internal set; }

		public DateTime LastAccess { get; internal set; }

		public DateTime FirstAccess { get; internal set; }

		public int? GameId { get; internal set; }

		public int? CounterKindId { get; internal set; }
	}
}
