using System.Linq;
using IxneVia.Client.CommonUtils;
using IxneviaUpdater.dto;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.API
{
    /// <summary>
    /// The update server's install calls: what the install has, and what it should update to.
    /// </summary>
    public class InstallInfo
    {
        private readonly IxneviaAPI m_Api;

        public InstallInfo(IxneviaAPI i_Api)
        {
            m_Api = i_Api;
        }

        /// <summary>
        /// Posts the install's channel, id and installed versions to "{ServerUrl}/updates/info";
        /// null without a server or an answer.
        /// </summary>
        public dtoUpdateInfoResult GetUpdatesInformation(IxneviaInfoBase i_Info)
        {
            if (string.IsNullOrEmpty(m_Api.ServerUrl))
            {
                return null;
            }

            var request = new JObject
            {
                ["channel"] = i_Info.Channel,
                ["uid"] = i_Info.UID,
                ["installed"] = new JArray(i_Info.InstalledVersions.Select(version => version.ToString()))
            };
            JObject answer = m_Api.ActualSend(m_Api.ServerUrl.TrimEnd('/') + "/updates/info", request, APIMethod.Post, 30000, false, null, false);
            return answer?.ToObject<dtoUpdateInfoResult>();
        }
    }
}
