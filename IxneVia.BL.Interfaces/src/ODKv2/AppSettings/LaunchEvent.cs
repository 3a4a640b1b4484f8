/*
 * One launch-event entry from JSON. Json.NET leaves the object-typed EventData as a raw token, and
 * ParseData, which must run after deserialization, replaces it in place with a typed value chosen
 * by Event.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.Serialization;

namespace IxneVia.BL.Interfaces.ODKv2.AppSettings
{
	[Serializable]
	public class LaunchEvent
	{
        [JsonProperty("event")]
		[JsonConverter(typeof(LaunchEventTypeJsonConverter))]
		public eLaunchEventType Event
		{
			get;
			set;
		}

		[JsonProperty("event_data")]
		public object EventData
		{
			get;
			set;
		}

        [JsonProperty("start_minimized")]
        public bool StartMinimized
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

        [JsonProperty("tracked")]
        public bool Tracked
        {
            get;
            set;
        }

        [JsonProperty("track_all_games")]
        public bool TrackUnSupportedGames
        {
            get;
            set;
        }

        public void ParseData(StreamingContext i_Context)
		{
			// Starting from a default instance means a missing or unreadable event_data still
			// gives settings with null ids, no framerate wait and IncludeLaunchers false.
			LaunchGameEventSettings launchGameEventSettings = new LaunchGameEventSettings();
			try
			{
				if (EventData != null)
				{
					// Any failure here, including EventData not being a JToken, is swallowed by
					// the empty catch and leaves the defaults.
					JToken jToken = (JToken)EventData;
					JsonReader reader = new JTokenReader(jToken);
					launchGameEventSettings = new JsonSerializer
					{
						Context = i_Context
					}.Deserialize<LaunchGameEventSettings>(reader);
				}
			}
			catch
			{
			}
			// Only these three types replace EventData; any other type keeps the raw token. The
			// all-games case copies the framerate wait and IncludeLaunchers from event_data rather
			// than the top-level include_launchers, and drops GameIDs.
			switch (Event)
			{
			case eLaunchEventType.LaunchWithIxnevia:
				EventData = null;
				break;
			case eLaunchEventType.GameLaunch:
				EventData = launchGameEventSettings;
				break;
			case eLaunchEventType.AllGamesLaunch:

				EventData = new LaunchGameEventSettings
				{
					ShouldLaunchForAllGames = true,
					WaitForStableFramerate = launchGameEventSettings.WaitForStableFramerate,
                    IncludeLaunchers = launchGameEventSettings.IncludeLaunchers
                };
				break;
			}
		}
	}
}
