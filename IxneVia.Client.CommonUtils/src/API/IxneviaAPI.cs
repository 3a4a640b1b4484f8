using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.API
{
    /// <summary>
    /// The client of the product's web API (IIxneviaServerService.API): JSON requests to any
    /// address, and analytics counters posted to "{ServerUrl}/analytics/counter", the address the
    /// service posts its own counters to.
    /// </summary>
    public partial class IxneviaAPI : IIxneviaAPIService
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>Set when the client starts shutting down: no new requests or windows are made.</summary>
        public static bool IsIxneviaShuttingDown { get; set; }

        /// <summary>
        /// The tracking side of the API. Every counter is posted when it is added
        /// (AddCounterSync), so none is ever held back: a flush has nothing left to send.
        /// </summary>
        public static class Tracking
        {
            public static void FlushBatchedEvents()
            {
            }
        }

        public IxneviaAPI(string i_ServerUrl, string i_StoreAPIServerBaseURL = null)
        {
            ServerUrl = i_ServerUrl;
            StoreAPIServerBaseURL = i_StoreAPIServerBaseURL;
        }

        public string ServerUrl { get; }

        public string StoreAPIServerBaseURL { get; }

        public InstallInfo InstallInfo => new InstallInfo(this);

        /// <summary>The signed-in user's token, sent as a bearer token when a call asks for it.</summary>
        public string SessionToken { get; set; }

        /// <summary>The machine's id (see MuidHelper.MachineGuid).</summary>
        public string MachineGuid => CommonUtils.MuidHelper.MachineGuid;

        /// <summary>
        /// A GET sends no body; other methods send i_Data as the body. The answer is read as a JSON
        /// object (null when empty). A failure throws when i_ThrowOnError, else gives null.
        /// </summary>
        public JObject ActualSend(string i_Url, JObject i_Data, APIMethod i_Method, int i_TimeoutMs, bool i_AddSessionToken, string i_ContentType, bool i_ThrowOnError, IDictionary<string, string> i_CustomHeaders = null)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(i_Url);
                request.Method = i_Method.ToString().ToUpperInvariant();
                if (i_TimeoutMs > 0)
                {
                    request.Timeout = i_TimeoutMs;
                }
                if (i_AddSessionToken && !string.IsNullOrEmpty(SessionToken))
                {
                    request.Headers[HttpRequestHeader.Authorization] = "Bearer " + SessionToken;
                }
                if (i_CustomHeaders != null)
                {
                    foreach (var header in i_CustomHeaders)
                    {
                        request.Headers[header.Key] = header.Value;
                    }
                }
                if (i_Method != APIMethod.Get)
                {
                    byte[] body = Encoding.UTF8.GetBytes((i_Data ?? new JObject()).ToString(Formatting.None));
                    request.ContentType = i_ContentType ?? "application/json";
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string text = reader.ReadToEnd();
                    return string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text);
                }
            }
            catch (Exception ex)
            {
                if (i_ThrowOnError)
                {
                    throw;
                }
                s_Logger.LogWarningEx("request to " + i_Url + " failed", ex);
                return null;
            }
        }

        /// <summary>
        /// Posts one counter and waits for the answer; false without a server or on failure.
        /// </summary>
        public bool AddCounterSync(string i_ClientVersion, string i_UserName, int i_PartnerId, string i_CounterName, string i_GameSessionId, int i_GameClassId, double i_Value, Dictionary<string, string> i_Parameters, bool i_IsV2)
        {
            if (string.IsNullOrEmpty(ServerUrl))
            {
                return false;
            }

            var counter = new JObject
            {
                ["counter"] = i_CounterName,
                ["value"] = i_Value,
                ["user"] = i_UserName,
                ["version"] = i_ClientVersion,
                ["partner"] = i_PartnerId,
                ["game_session"] = i_GameSessionId,
                ["game"] = i_GameClassId,
                ["v2"] = i_IsV2,
                ["extra"] = i_Parameters == null ? null : JObject.FromObject(i_Parameters)
            };
            try
            {
                ActualSend(ServerUrl.TrimEnd('/') + "/analytics/counter", counter, APIMethod.Post, 10000, false, null, true);
                return true;
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("counter " + i_CounterName + " not sent", ex);
                return false;
            }
        }
    }
}
