using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    /// <summary>
    /// The web service's plain calls: a request to a full address, the profiles of users
    /// ("{ServerUrl}/users/profiles") and the redeeming of an app code ("{ServerUrl}/store/redeem").
    /// </summary>
    public partial class IxneviaService
    {
        /// <summary>
        /// Sends a request to the address, with the data as its JSON body when there is any, and
        /// returns the answer's text. A failed request throws; a timeout of zero or less waits as
        /// long as the client does.
        /// </summary>
        public string ActualSend(string i_Url, string i_Data, APIMethod i_Method, int i_TimeoutMs = -1)
        {
            using (var request = new HttpRequestMessage(new HttpMethod(i_Method.ToString().ToUpperInvariant()), i_Url))
            using (var timeout = i_TimeoutMs > 0 ? new CancellationTokenSource(i_TimeoutMs) : new CancellationTokenSource())
            {
                if (!string.IsNullOrEmpty(i_Data))
                {
                    request.Content = new StringContent(i_Data, Encoding.UTF8, "application/json");
                }
                using (HttpResponseMessage response = s_HttpClient.SendAsync(request, timeout.Token).Result)
                {
                    UpdateServerTime(response.Headers.Date);
                    response.EnsureSuccessStatusCode();
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
        }

        /// <summary>The profiles of the given users; Result tells whether the server answered.</summary>
        public GetProfilesResult GetProfiles(string[] i_UserIds)
        {
            GetProfilesResult result = sendToServer<GetProfilesResult>("/users/profiles", new { uids = i_UserIds });
            return result ?? new GetProfilesResult { Result = eAPIResult.Unsuccessful };
        }

        public void GetProfilesAsync(string[] i_UserIds, Action<GetProfilesResult> i_Callback)
        {
            Task.Run(() => i_Callback(GetProfiles(i_UserIds)));
        }

        /// <summary>Redeems an app code for the signed-in user; Status says why a redeem failed.</summary>
        public dtoRedeemAppResult GetRedeemCodeResult(string i_Code)
        {
            dtoRedeemAppResult result = sendToServer<dtoRedeemAppResult>("/store/redeem", new { code = i_Code, user = IxneviaUserName });
            return result ?? new dtoRedeemAppResult { Result = eAPIResult.Unsuccessful };
        }

        /// <summary>Posts the data as JSON to the service and reads the answer; null when it failed.</summary>
        private T sendToServer<T>(string i_Path, object i_Data) where T : class
        {
            if (string.IsNullOrEmpty(ServerUrl))
            {
                s_Logger.LogVerbose("{0} not sent (no server)", i_Path);
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(ActualSend(ServerUrl.TrimEnd('/') + i_Path, JsonConvert.SerializeObject(i_Data), APIMethod.Post));
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx(string.Format("{0} failed", i_Path), ex);
                return null;
            }
        }
    }
}
