/*
 * The typed form of a launch event's event_data: target game ids, an optional framerate wait and
 * the launcher flag.
 */
using Newtonsoft.Json;
using System;

namespace IxneVia.BL.Interfaces.ODKv2.AppSettings
{
	[Serializable]
	public class LaunchGameEventSettings
	{
		[JsonProperty("game_ids")]
		public int[] GameIDs
		{
			get;
			set;
		}

		[JsonProperty("wait_for_stable_framerate")]
		public int? WaitForStableFramerate
		{
			get;
			set;
		}

		/// <summary>
		/// Never read from or written to JSON, so only code sets it, as LaunchEvent.ParseData does
		/// for the all-games event.
		/// </summary>
		[JsonIgnore]
		public bool ShouldLaunchForAllGames
		{
			get;
			set;
		}

        [JsonProperty("include_launchers")]
        public bool IncludeLaunchers
        {
            get;
            set;
        }
	}
}
