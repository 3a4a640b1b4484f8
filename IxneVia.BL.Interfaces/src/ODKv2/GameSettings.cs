/*
 * A per-game settings record stored as JSON: nested Meta (ids, paths, how the game was added),
 * Statistics, FPSSettings and a GameInfo summary, plus hotkeys, overlay flags and extensions
 * excluded from auto-launch. The constructor creates every nested object and an empty hotkey list,
 * while AutoLaunchDisabledExtensions starts null. Inside this class the name GameInfo means the
 * nested type, not Games.GameInfo.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxneVia.BL.Interfaces.Enums;
using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Settings;

namespace IxneVia.BL.Interfaces.ODKv2
{
	[Serializable]
	public class GameSettings
	{
		[Serializable]
		public class Meta
		{
			[JsonProperty("id")]
			public int Id
			{
				get;
				set;
			}

			[JsonProperty("classId")]
			public int ClassId
			{
				get;
				set;
			}

			[JsonProperty("gameDetected")]
			public bool WasGameDetected
			{
				get;
				set;
			}

			[JsonProperty("lastTimeVerified")]
			public DateTime LastTimeVerified
			{
				get;
				set;
			}

			[JsonProperty("process")]
			public string ProcessPath
			{
				get;
				set;
			}

			[JsonProperty("launcher")]
			public string LauncherPath
			{
				get;
				set;
			}

			[JsonProperty("launcherCommand")]
			public string LauncherCommandLineParams
			{
				get;
				set;
			}

			[JsonProperty("manuallyAdded")]
			public bool ManuallyAdded
			{
				get;
				set;
			}

            [JsonProperty("autoAddedByDetection")]
            public bool WasAutoAddedByProcessDetection
            {
                get;
                set;
            }
		}

		[Serializable]
		public class Statistics
		{
            [JsonProperty("localPlayTimes")]
			public uint LocalPlayTimes
			{
				get;
				set;
			}

            [JsonProperty("lastPlayTime")]
			public DateTime LastPlayTime
			{
				get;
				set;
			}

			public Statistics()
			{
				// A new record starts at zero plays with DateTime.MinValue as the last play time
				// until values are set or read.
				LocalPlayTimes = 0u;
				LastPlayTime = DateTime.MinValue;
			}
		}

		[Serializable]
		public class FPSSettings
		{
			/// <summary>
			/// A public field rather than a property; the JsonProperty attribute still maps it to
			/// disabled.
			/// </summary>
			[JsonProperty("disabled")]
			public bool Disabled;

			[JsonProperty("location")]
			[JsonConverter(typeof(StringEnumConverter))]
			public eIndicationPosition Location
			{
				get;
				set;
			}
		}

		[Serializable]
		public class GameInfo
		{
			[JsonProperty("classId")]
			public int ClassId
			{
				get;
				set;
			}

			[JsonProperty("name")]
			public string Name
			{
				get;
				set;
			}

			[JsonProperty("displayName")]
			public string DisplayName
			{
				get;
				set;
			}

			[JsonProperty("shortName")]
			public string ShortName
			{
				get;
				set;
			}

            [JsonProperty("genres")]
			public string Genres
			{
				get;
				set;
			}

            [JsonProperty("currentlyPlayed")]
			public bool CurrentlyPlayed
			{
				get;
				set;
			}

            [JsonProperty("launcherIds")]
            public int[] LauncherIds
            {
                get;
                set;
            }

            [JsonProperty("supported")]
			public bool Supported
			{
				get;
				set;
			}
		}


		/// <summary>
		/// The setter is private and has no JsonProperty, so by default Json.NET fills the instance
		/// the constructor made instead of assigning a new one; the same holds for statistics and
		/// fpsSettings.
		/// </summary>
		public Meta meta { get; private set; }

		public Statistics statistics { get; private set; }

		public FPSSettings fpsSettings { get; private set; }

		public GameInfo gameInfo { get; set; }

		[JsonProperty("hotkeys")]
		public List<Hotkey> Hotkeys { get; set; }

		[JsonProperty("overlayDisabled")]
		public bool OverlayDisabled { get; set; }

        [JsonProperty("overlayDisabledModifiedByUser")]
        public bool OverlayDisabledModifiedByUser
        {
            get;
            set;
        }

		[JsonProperty("autoLaunchDisabledExtensions")]
		public string[] AutoLaunchDisabledExtensions { get; set; }

		public GameSettings()
		{
			meta = new GameSettings.Meta();
			statistics = new GameSettings.Statistics();
			fpsSettings = new GameSettings.FPSSettings();
			gameInfo = new GameSettings.GameInfo();
			Hotkeys = new List<Hotkey>();
		}

		public override string ToString()
		{
			// A null LauncherPath prints as empty, e.g. class 5462 with no launcher gives "5462 -
			// ".
			return string.Format("{0} - {1}", meta.ClassId.ToString(), meta.LauncherPath);
		}
	}
}
