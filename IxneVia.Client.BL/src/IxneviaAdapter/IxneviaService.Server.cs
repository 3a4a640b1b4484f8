using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    /// <summary>
    /// The service as the lower parts see it (IIxneviaServerService): counters about a game, with
    /// overrides and a result callback, and the web API client it hands on.
    /// </summary>
    public partial class IxneviaService : IIxneviaServerService
    {
        public IIxneviaAPIService API { get; set; }

        public bool SendAnalyticsCounterAsync(eIxneviaAnalytics i_Analytic, double? i_Value, IDictionary<string, string> extraParams, AnalyticsCounterOverrides i_Overrides, Action<bool> i_ResultCB = null, GameInfo gameInfo = null)
        {
            return postCounterAsync(withGame(createCounter(i_Analytic, i_Value ?? 1, null, extraParams), i_Overrides, gameInfo), i_ResultCB);
        }

        public bool SendAnalyticsCounterWithLinkAsync(eIxneviaAnalytics i_Analytic, string i_Link, GameInfo i_Game, double i_Value)
        {
            var extra = new Dictionary<string, string> { { "link", i_Link } };
            return SendAnalyticsCounterAsync(i_Analytic, i_Value, extra, null, null, i_Game);
        }

        public bool SendAnalyticsCounterWithGameAsync(eIxneviaAnalytics i_Analytic, GameInfo i_Game, double i_Value, IDictionary<string, string> i_Extra)
        {
            return SendAnalyticsCounterAsync(i_Analytic, i_Value, i_Extra, null, null, i_Game);
        }

        public bool SendAnalyticsCounterAsync(eIxneviaAnalytics i_Analytic, double i_Value, IDictionary<string, string> i_Extra, GameInfo i_Game)
        {
            return SendAnalyticsCounterWithGameAsync(i_Analytic, i_Game, i_Value, i_Extra);
        }

        bool IIxneviaServerService.SendAnalyticsCounterAsync(eIxneviaAnalytics analyticType, double value, IDictionary<string, string> extra)
        {
            return SendAnalyticsCounterAsync(analyticType, value, extra);
        }

        bool IIxneviaServerService.SendAnalyticsCounterAsync(eIxneviaAnalytics i_AnalyticType, double i_Value, IDictionary<string, string> i_ExtraValues, AnalyticsCounterOverrides i_Overrides, Action<bool> i_ResultCB, GameInfo gameInfo)
        {
            return SendAnalyticsCounterAsync(i_AnalyticType, i_Value, i_ExtraValues, i_Overrides, i_ResultCB, gameInfo);
        }

        bool IIxneviaServerService.SendAnalyticsCounterAsync(eIxneviaAnalytics i_AnalyticType, string i_Name, double i_Value, IDictionary<string, string> i_ExtraValues, AnalyticsCounterOverrides i_Overrides, Action<bool> i_ResultCB, GameInfo gameInfo)
        {
            return postCounterAsync(withGame(createCounter(i_AnalyticType, i_Value, i_Name, i_ExtraValues), i_Overrides, gameInfo), i_ResultCB);
        }

        /// <summary>The overrides' game id wins over the game's own.</summary>
        private static Dictionary<string, object> withGame(Dictionary<string, object> i_Counter, AnalyticsCounterOverrides i_Overrides, GameInfo i_Game)
        {
            if (i_Overrides != null && i_Overrides.gameId.HasValue)
            {
                i_Counter["game_id"] = i_Overrides.gameId.Value;
            }
            else if (i_Game != null)
            {
                i_Counter["game_id"] = i_Game.NativeID;
            }
            return i_Counter;
        }
    }
}
