using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    /// <summary>
    /// The client of the product's own web service: the signed-in Ixnevia account, the server's
    /// clock and the analytics counters. Counters are posted as JSON to
    /// "{ServerUrl}/analytics/counter" on a worker thread; the server's address is the
    /// "IxneviaServerUrl" application setting, and with none set counters are only logged.
    /// </summary>
    public partial class IxneviaService
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        private static readonly HttpClient s_HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private TimeSpan m_ServerTimeOffset = TimeSpan.Zero;

        public IxneviaService()
        {
            Model = new IxneviaModel(this);
            ServerUrl = ConfigurationManager.AppSettings["IxneviaServerUrl"];
            API = new IxneVia.Client.API.IxneviaAPI(ServerUrl);
        }

        public IxneviaModel Model { get; private set; }

        /// <summary>Base address of the web service; null or empty sends nothing.</summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// Called by the model before each read and write. The service keeps no thread of its
        /// own, so there is nothing to wait for.
        /// </summary>
        public void CheckSync()
        {
        }

        public string IxneviaUserName
        {
            get { return Model.LoggedInAccount != null ? Model.LoggedInAccount.UserName : null; }
        }

        public bool TestingEnabled
        {
            get { return LoginSession.CommandLineArgumentTestingPlatformEnabled; }
        }

        /// <summary>Now by the server's clock, as far as the last server answer told it.</summary>
        public DateTime ServerNowDateTime
        {
            get { return DateTime.Now + m_ServerTimeOffset; }
        }

        /// <summary>Takes the server's time from an answer's Date header.</summary>
        internal void UpdateServerTime(DateTimeOffset? i_ServerDate)
        {
            if (i_ServerDate.HasValue)
            {
                m_ServerTimeOffset = i_ServerDate.Value.UtcDateTime - DateTime.UtcNow;
            }
        }

        public bool SendAnalyticsCounterAsync(eIxneviaAnalytics i_Analytic, double? i_Value = null, IDictionary<string, string> extraParams = null)
        {
            return postCounterAsync(createCounter(i_Analytic, i_Value ?? 1, null, extraParams), null);
        }

        public bool SendAnalyticsCounterAsync(eIxneviaAnalytics i_Analytic, string i_Name, double i_Value, IDictionary<string, string> i_ExtraValues = null)
        {
            return postCounterAsync(createCounter(i_Analytic, i_Value, i_Name, i_ExtraValues), null);
        }

        /// <summary>The callback gets whether the server took the counter.</summary>
        public bool SendAnalyticsCounterAsync(eIxneviaAnalytics i_Analytic, Action<bool> i_ResultCB, IDictionary<string, string> extraParams)
        {
            return postCounterAsync(createCounter(i_Analytic, 1, null, extraParams), i_ResultCB);
        }

        /// <summary>Posts on the calling thread and returns whether the server took the counter.</summary>
        public bool SendAnalyticsCounterSync(eIxneviaAnalytics i_Analytic, double i_Value, bool i_Unique)
        {
            Dictionary<string, object> counter = createCounter(i_Analytic, i_Value, null, null);
            counter["unique"] = i_Unique;
            return postCounter(counter);
        }

        private Dictionary<string, object> createCounter(eIxneviaAnalytics i_Analytic, double i_Value, string i_Name, IDictionary<string, string> i_Extra)
        {
            var counter = new Dictionary<string, object>
            {
                { "counter", i_Analytic.ToString() },
                { "value", i_Value },
                { "user", IxneviaUserName },
                { "version", LoginSession.CurrentVersion },
                { "time", ServerNowDateTime.ToUniversalTime().ToString("o") }
            };
            if (i_Name != null)
            {
                counter["name"] = i_Name;
            }
            if (i_Extra != null)
            {
                counter["extra"] = i_Extra;
            }
            return counter;
        }

        private bool postCounterAsync(Dictionary<string, object> i_Counter, Action<bool> i_ResultCallback)
        {
            if (string.IsNullOrEmpty(ServerUrl))
            {
                s_Logger.LogVerbose("analytics counter not sent (no server): {0}", i_Counter["counter"]);
                return false;
            }
            Task.Run(() =>
            {
                bool sent = postCounter(i_Counter);
                i_ResultCallback?.Invoke(sent);
            });
            return true;
        }

        private bool postCounter(Dictionary<string, object> i_Counter)
        {
            if (string.IsNullOrEmpty(ServerUrl))
            {
                return false;
            }
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(i_Counter), Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = s_HttpClient.PostAsync(ServerUrl.TrimEnd('/') + "/analytics/counter", content).Result)
                {
                    UpdateServerTime(response.Headers.Date);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx(string.Format("failed to send analytics counter {0}", i_Counter["counter"]), ex);
                return false;
            }
        }
    }
}
