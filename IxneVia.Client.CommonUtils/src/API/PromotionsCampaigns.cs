/*
 * Data shapes for promotion campaigns. A CampainData holds schedule, status and XorMessageData
 * groups, and each group carries MessageData entries with a URL. The two Promotions results
 * inherit Token from TrackingResult, but the partner campaign result does not.
 */
using System;

namespace IxneVia.Client.API
{
	public class CampainData
	{
		public string Id { get; set; }

		/// <summary>
		/// StartDate and EndDate are nullable, so a campaign may lack either bound.
		/// </summary>
		public DateTime? StartDate { get; set; }

		public DateTime? EndDate { get; set; }

		public ePromotionsCampaignStatus CampaignStatus { get; set; }

		public string Name { get; set; }

		public string Goals { get; set; }

		public string TargetAudiance { get; set; }

		public XorMessageData[] XorMessages { get; set; }
	}

	public class MessageData
	{
		public string Id { get; set; }

		public string MessageUrl { get; set; }
	}

	public class PromotionsCampaignsResult : TrackingResult
	{
		public PromotionsCampaignData[] Campaigns;
	}

	public class PromotionsMessagesResult : TrackingResult
	{
		public PromotionsMessageData[] Messages;
	}

	public class PromotionsPartnerCampaignResult
	{
		public CampainData[] Campaigns;
	}

	public class XorMessageData
	{
		public string Id { get; set; }

		public string TargetAudiance { get; set; }

		public MessageData[] Messages { get; set; }
	}
}
