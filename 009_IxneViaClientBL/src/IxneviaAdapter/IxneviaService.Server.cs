using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.CommonUtils.IxneviaAPI;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    /// <summary>
    /// The service as the lower parts see it (IIxneviaServerService), with the web API client it
    /// hands on.
    /// </summary>
    public partial class IxneviaService : IIxneviaServerService
    {
        public IIxneviaAPIService API { get; set; }

        bool IIxneviaServerService.SendAnalyticsCounterAsync(eIxneviaAnalytics analyticType, double value, IDictionary<string, string> extra)
        {
            return SendAnalyticsCounterAsync(analyticType, value, extra);
        }

        bool IIxneviaServerService.SendAnalyticsCounterAsync(eIxneviaAnalytics i_AnalyticType, double i_Value, IDictionary<string, string> i_ExtraValues, AnalyticsCounterOverrides i_Overrides, Action<bool> i_ResultCB, GameInfo gameInfo)
        {
            return SendAnalyticsCounterAsync(i_AnalyticType, i_Value, i_ExtraValues, i_Overrides, i_ResultCB, gameInfo);
        }
    }
}
