using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using IxneVia.BL.Interfaces.Enums.Converters;

namespace IxneVia.BL.Interfaces.ODKv2
{
	[Serializable]
	public class GameTargetingData
	{
		/// <summary>
		/// Read from the lowercase names "all", "none" and "dedicated", so renaming a member
		/// changes the JSON text. GenericApp and DedicatedApp (Dedicated) are the names the game
		/// settings code uses for all and dedicated; a value is written under its first name.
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
		[JsonConverter(typeof(DeclaredNameEnumConverter))]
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
