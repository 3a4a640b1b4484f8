using IxneVia.BL.Interfaces.ODKv2.Campaigns;
using IxneVia.Client.CommonUtils.Utils;

namespace IxneVia.Client.BL.Managers.Campaigns
{
    internal static class CampaignUtils
    {
        /// <summary>
        /// Check if the given campaign's Extras are different
        /// </summary>
        /// <param name="first">The new campaign item</param>
        /// <param name="second">The old campaign item</param>
        /// <returns>True if the extras are different. False - if they are equal.</returns>
        public static bool IsCampaignExtraDifferent(Campaign first, Campaign second)
        {
            // Same reference, or both null, counts as equal without a deep comparison.
            if (first.Extra == second.Extra) return false;
            if (first.Extra == null && second.Extra == null) return false;
            // Exactly one side null means they differ; DeepEquals is only reached with both
            // present.
            if ((first.Extra == null && second.Extra != null) || (first.Extra != null && second.Extra == null)) return true;

            return !JsonUtils.DeepEquals(first.Extra, second.Extra);
        }
    }
}
