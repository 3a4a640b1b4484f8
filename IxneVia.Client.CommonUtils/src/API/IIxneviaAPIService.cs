using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.API
{
    /// <summary>
    /// The client of the product's web API, as the service (IIxneviaServerService.API) hands it
    /// on.
    /// </summary>
    public interface IIxneviaAPIService
    {
        /// <summary>The machine's id for the service.</summary>
        string MachineGuid { get; }

        /// <summary>Base address of the store's API.</summary>
        string StoreAPIServerBaseURL { get; }

        /// <summary>The update server's install calls.</summary>
        InstallInfo InstallInfo { get; }

        /// <summary>
        /// Sends one request and returns the JSON answer (null when there is none).
        /// </summary>
        JObject ActualSend(string i_Url, JObject i_Data, APIMethod i_Method, int i_TimeoutMs, bool i_AddSessionToken, string i_ContentType, bool i_ThrowOnError, IDictionary<string, string> i_CustomHeaders = null);

        /// <summary>
        /// Posts one analytics counter and waits for the answer.
        /// </summary>
        bool AddCounterSync(string i_ClientVersion, string i_UserName, int i_PartnerId, string i_CounterName, string i_GameSessionId, int i_GameClassId, double i_Value, Dictionary<string, string> i_Parameters, bool i_IsV2);
    }
}
