using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
	[Serializable]
	public class GameTargetingData
	{
		/// <summary>
		/// Written as the lowercase member names "all", "none" and "dedicated", so renaming a
		/// member changes the JSON text.
		/// </summary>
		public enum eGameTargetingType
		{
			all,
			none,
			dedicated,
			GenericApp = all,
			DedicatedApp = dedicated,
			Dedicated = dedicated
		}

		[JsonProperty("type")]
		[JsonConverter(typeof(StringEnumConverter))]
		public eGameTargetingType Type
		{
			get;
			set;
		}

		[JsonProperty("game_ids")]
		public int[] GameIDs
		{
			get;
			set;
		}
	}
}
