using System;
using Newtonsoft.Json;

namespace IxneVia.Client.API
{
	public enum eUpdateConditionType
	{
		None,
		TrackingEvent,
		TimeFromLastDisplay
	}

	/// <summary>
	/// A condition under which a campaign or message that did not pass the server's filter is
	/// asked for again: a game played (any, or of class PlayGameX), play time in a genre, a
	/// tracking event, or time passed. The client marks it ConditionMet.
	/// </summary>
	public class PromotionsUpdateCondition
	{
		public eUpdateConditionType UpdateConditionType { get; set; }

		public bool ConditionMet { get; set; }

		public bool PlayAnyGame { get; set; }

		public int PlayGameX { get; set; }

		/// <summary>The genre whose play time counts; null for none.</summary>
		public string MorePlayTimeForGenre { get; set; }

		/// <summary>The genre's play time, in seconds, when the condition was first stored.</summary>
		public int GenreTimestampSec { get; set; }

		public int TimePassSecs { get; set; }

		public DateTime ReceivedTimestamp { get; set; } = DateTime.Now;

		/// <summary>The tracking event's kind (its eIxneviaTracking value) and extra text.</summary>
		public int TrackKind { get; set; }

		public string Extra { get; set; }

		/// <summary>Seconds after ReceivedTimestamp for TimeFromLastDisplay.</summary>
		public int InTime { get; set; }
	}

	public class PromotionsCampaignData
	{
		public string CampaignId { get; set; }

		public string Version { get; set; }

		public ePromotionsCampaignStatus CampaignStatus { get; set; }

		/// <summary>Whether the user is in the campaign's audience.</summary>
		public bool PassesFilter { get; set; }

		public PromotionsUpdateCondition[] UpdateConditions { get; set; }
	}

	public class PromotionsMessageData
	{
		public string MessageId { get; set; }

		public string GroupMessageId { get; set; }

		public int Priority { get; set; }

		public bool PassesFilter { get; set; }

		public PromotionsUpdateCondition[] UpdateConditions { get; set; }

		/// <summary>The message's content ("Type", "DisplayInfo", "ActionInfo", ...).</summary>
		public JavaScriptObject MessageInfo { get; set; }

		public bool Viewed { get; set; }

		public bool DisplayedBubblicon { get; set; }
	}
}
