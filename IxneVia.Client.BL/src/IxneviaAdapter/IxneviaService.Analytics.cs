using System;
using System.Collections.Generic;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    /// <summary>
    /// The counters that carry more than a value: unique-user counters, counters about a game or a
    /// shared link, promotion counters and tracking stats.
    /// </summary>
    public partial class IxneviaService
    {
        /// <summary>
        /// Counts a user once: the first counter once a day, the second once ever, the third once a
        /// month. The marker property remembers what was sent; it is saved with its page.
        /// </summary>
        public void SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics i_DailyAnalytic, eIxneviaAnalytics i_TotalAnalytic, eIxneviaAnalytics i_MonthlyAnalytic, SettingsProperty<UniqueStatsInfo> i_Marker, Dictionary<string, string> i_Extra = null)
        {
            DateTime now = ServerNowDateTime;
            string day = now.ToString("yyyy-MM-dd");
            string month = now.ToString("yyyy-MM");
            UniqueStatsInfo marker = i_Marker.Value ?? new UniqueStatsInfo();
            UniqueStatsInfo updated = new UniqueStatsInfo
            {
                DayTimestamp = marker.DayTimestamp,
                MonthTimestamp = marker.MonthTimestamp,
                TotalsFlag = marker.TotalsFlag
            };

            if (updated.DayTimestamp != day)
            {
                SendAnalyticsCounterAsync(i_DailyAnalytic, 1, i_Extra);
                updated.DayTimestamp = day;
            }
            if (!updated.TotalsFlag)
            {
                SendAnalyticsCounterAsync(i_TotalAnalytic, 1, i_Extra);
                updated.TotalsFlag = true;
            }
            if (updated.MonthTimestamp != month)
            {
                SendAnalyticsCounterAsync(i_MonthlyAnalytic, 1, i_Extra);
                updated.MonthTimestamp = month;
            }

            if (UniqueStatsInfo.toCompareString(updated) != UniqueStatsInfo.toCompareString(marker))
            {
                i_Marker.Value = updated;
                SettingsBL.StaticStats.SaveAsync();
            }
        }

        public bool SendPromotionAnalyticsCounterAsync(string i_Analytic, string i_CampaignId, string i_GroupId, string i_MessageId, int i_Value = 1)
        {
            var counter = new Dictionary<string, object>
            {
                { "counter", "promotion_" + i_Analytic },
                { "value", i_Value },
                { "user", IxneviaUserName },
                { "version", LoginSession.CurrentVersion },
                { "extra", new Dictionary<string, string> { { "campaign_id", i_CampaignId }, { "group_id", i_GroupId }, { "message_id", i_MessageId } } }
            };
            return postCounterAsync(counter, null);
        }

        public bool InsertStatsAsync(eIxneviaTracking i_Stat, string i_Extra)
        {
            var counter = new Dictionary<string, object>
            {
                { "counter", "stats_" + i_Stat },
                { "value", 1 },
                { "user", IxneviaUserName },
                { "version", LoginSession.CurrentVersion }
            };
            if (i_Extra != null)
            {
                counter["extra"] = i_Extra;
            }
            return postCounterAsync(counter, null);
        }
    }
}
