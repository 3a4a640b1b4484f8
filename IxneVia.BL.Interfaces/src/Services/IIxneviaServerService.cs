/*
 * Server-facing service exposing the API client, the server's current time and analytics counter
 * sending. The SendAnalyticsCounterAsync overloads take an analytics type, a value and extra
 * key-value pairs; the longer two add optional overrides, a callback receiving a bool result and
 * game info, one of them also taking a name, and every overload returns a bool.
 */
using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils.IxneviaAPI;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.BL.Interfaces.Services
{
    public interface IIxneviaServerService
    {
        IIxneviaAPIService API { get; }
        bool SendAnalyticsCounterAsync(eIxneviaAnalytics analyticType, double value, IDictionary<string, string> extra);
        bool SendAnalyticsCounterAsync(eIxneviaAnalytics i_AnalyticType, double i_Value, IDictionary<string, string> i_ExtraValues, AnalyticsCounterOverrides i_Overrides = null, Action<bool> i_ResultCB = null, GameInfo gameInfo = null);

        bool SendAnalyticsCounterAsync(eIxneviaAnalytics i_AnalyticType, string i_Name, double i_Value, IDictionary<string, string> i_ExtraValues, AnalyticsCounterOverrides i_Overrides = null, Action<bool> i_ResultCB = null, GameInfo gameInfo = null);

        DateTime ServerNowDateTime { get; }
    }
}
