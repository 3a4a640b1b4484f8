/*
 * Sends a named analytics counter event with its parameters to the backend, but only when the
 * current privacy settings allow it. One lazily created instance keeps the time of the last
 * privacy refresh. The privacy helpers are asked to refresh their cached state only when more than
 * 60 seconds have passed since the last refresh recorded. Event names that parse as an
 * eIxneviaAnalytics value are checked against per-event rules, and any other name falls under the
 * general counters mode. Exceptions from a send are caught and logged only when verbose logging is
 * on.
 */
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils.Privacy;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using IxneVia.Client.CommonUtils.Helper;

namespace IxneVia.Client.Core.ODKv2.Store.Handlers
{
    public class StoreApiAnalyticsSenderHandler
    {
        private static ILogger _logger = LogHelper.GetLogger();

        private const string k_IxneviaAnalyticsNewURL = "https://analyticsnew.vendor.example/";

        /// <summary>
        /// Starts at MinValue so the first call always asks for a privacy refresh. It is updated
        /// only after an event clears the privacy check.
        /// </summary>
        private DateTime _lastPrivacyFetch = DateTime.MinValue;

        private static StoreApiAnalyticsSenderHandler s_Instance;
        /// <summary>
        /// Created on first access and reused by every later caller.
        /// </summary>
        public static StoreApiAnalyticsSenderHandler Instance
        {
            get
            {
                if(s_Instance == null)
                {
                    s_Instance = new StoreApiAnalyticsSenderHandler();
                }

                return s_Instance;
            }
        }

        /// <summary>
        /// A null or empty parameter set is dropped before any privacy lookup. isV2 is passed
        /// straight through to the counter API.
        /// </summary>
        public void SendAnalytics(string eventName, Dictionary<string, string> parametes, bool isV2=false)
        {
            try
            {
                if(parametes == null || parametes.Count == 0)
                {
                    return;
                }

                // Example: a last refresh 75 s ago gives 75 > 60, so the privacy helpers refresh
                // their cached state; at 30 s they use the cache.
                bool refreshPrivacyCache = (DateTime.Now - _lastPrivacyFetch).TotalSeconds > 60;

                // Event names that map to eIxneviaAnalytics use per-event privacy rules. All other
                // names fall back to the general counters privacy mode.
                if(Enum.TryParse<eIxneviaAnalytics>(eventName, out var analyticEvent))
                {
                    if(!AnalyticsPrivacyHelper.AnalyticPermittedInPrivacyMode(analyticEvent, refreshPrivacyCache))
                    {
                        return;
                    }
                }
                else
                {
                    if(!PrivacyHelper.ModeAllowed(PrivacyMode.CountersPrivacy, refreshPrivacyCache))
                    {
                        return;
                    }
                }

                // Reached only when the event was allowed. A rejected event leaves the old time,
                // so the next call asks for a refresh again.
                if(refreshPrivacyCache)
                {
                    _lastPrivacyFetch = DateTime.Now;
                }

                UriBuilder uriBuilder = new UriBuilder(k_IxneviaAnalyticsNewURL + "analytics/Counter");
                NameValueCollection query = HttpUtility.ParseQueryString(uriBuilder.Query);

                string muid = MuidHelper.MUID;

                query["Name"] = eventName;

                foreach (var param in parametes)
                {
                    if (!string.IsNullOrEmpty(muid) && param.Key == "MUID" && muid != param.Value)
                    {
                        query[param.Key] = HttpUtility.UrlEncode(muid);
                    }
                    else
                    {
                        query[param.Key] = HttpUtility.UrlEncode(param.Value ?? string.Empty);
                    }
                }

                query["MUIDV2"] = HttpUtility.UrlEncode(MuidHelper.MUIDV2);
                uriBuilder.Query = QueryExtensions.ToQueryString(query);

                // Inovking synchronous in order to avoid akamai anti botting rate limit
                LoginSession.Instance.IxneviaService.API.AddCounterSync(
                 LoginSession.ShorterCurrentVersion,
                 LoginSession.Instance.NewLoginService.UserProfile.Username ?? SettingsBL.StaticGeneral.OW_Name.Value,
                 SettingsBL.StaticGeneral.Partner_ID.Value,
                 eventName,
                 LoginSession.Instance.IxneviaTracking.CurrentGameSessionId,
                 0,
                 0,
                 parametes,
                 isV2);
            }
            catch(Exception e)
            {
                // The error is logged only when verbose logging is enabled; otherwise a failed
                // send leaves no trace.
                if(_logger.LogVerboseEnabled)
                {
                    _logger.LogVerboseEx($"send analytics {eventName} error", e);
                }
            }
        }
    }
}
