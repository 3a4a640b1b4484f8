using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// The web service's plain calls: a request to a full address, and, under "{ServerUrl}", the
    /// profiles of users, friendships and the chat account name (users/...), the chat server's
    /// parameters and last logins (xmpp/...), app code redeems (store/redeem), the game list's
    /// version (games/list) and the user's games' statistics (games/mine), the apps' stored data (extensions/storage) and crash report uploads
    /// (crashes/upload).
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

        /// <summary>Whether the server's game list is newer than the given version, and where to get it; unchanged when the service did not answer.</summary>
        public GameListResult CheckGameListBlocking(int i_CurrentVersion)
        {
            GameListResult result = sendToServer<GameListResult>("/games/list", new { version = i_CurrentVersion });
            return result ?? new GameListResult { GameListStatus = eGameListStatus.UnChanged, GameListVersion = i_CurrentVersion };
        }

        /// <summary>The play statistics of the user's games, in the background; RequestResult tells whether the service answered.</summary>
        public void GetMyGamesDataAsync(Action<MyGamesDataResult> i_Callback)
        {
            Task.Run(() => i_Callback(sendToServer<MyGamesDataResult>("/games/mine", new { user = IxneviaUserName })
                ?? new MyGamesDataResult { RequestResult = eAPIResult.Unsuccessful }));
        }

        /// <summary>Stores an app's data for the signed-in user, in the background; the callback gets whether the service took it.</summary>
        public void SetExtensionStorageAsync(string i_UID, object i_Data, Action<bool> i_Callback)
        {
            Task.Run(() => i_Callback(sendToServer<string>("/extensions/storage", new { user = IxneviaUserName, uid = i_UID, data = i_Data }) != null));
        }

        /// <summary>The chat server's parameters as a JSON object; null when the service did not answer.</summary>
        public JavaScriptObject GetXMPPParamsBlocking()
        {
            string answer = sendToServer<string>("/xmpp/params", new { user = IxneviaUserName });
            return answer == null ? null : JavaScriptConvert.DeserializeObject(answer) as JavaScriptObject;
        }

        /// <summary>The chat servers with their load; none when the service did not answer.</summary>
        public GetXmppServersResult GetXmppServersBlocking()
        {
            GetXmppServersResult result = sendToServer<GetXmppServersResult>("/xmpp/servers", new { user = IxneviaUserName });
            return result ?? new GetXmppServersResult { Servers = new ServerInfo[0], Result = eAPIResult.Unsuccessful };
        }

        /// <summary>The user name that signs in with the given e-mail address.</summary>
        public GetUsernameByEmailResult GetUsernameByEmail(string i_Email)
        {
            GetUsernameByEmailResult result = sendToServer<GetUsernameByEmailResult>("/users/byemail", new { email = i_Email });
            return result ?? new GetUsernameByEmailResult { Result = eAPIResult.Unsuccessful };
        }

        /// <summary>The names of the last users who signed in to the chat server.</summary>
        public string[] GetXMPPFriendListBlocking()
        {
            string answer = sendToServer<string>("/xmpp/lastlogins", new { user = IxneviaUserName });
            return answer == null ? null : JsonConvert.DeserializeObject<string[]>(answer);
        }

        /// <summary>Records on the service that the user accepted the other account as a friend.</summary>
        public bool SetFriendship(string i_UserName, string i_PasswordHash, string i_FriendAccountID)
        {
            return sendToServer<string>("/users/friendship", new { user = i_UserName, password = i_PasswordHash, friend = i_FriendAccountID }) != null;
        }

        /// <summary>Ties the chat account to the user's display name on the service, in the background.</summary>
        public void AssosiateUserNameToIWolfAsync(string i_UserName, string i_PasswordHash, string i_Name)
        {
            Task.Run(() => sendToServer<string>("/users/associate", new { user = i_UserName, password = i_PasswordHash, name = i_Name }));
        }

        /// <summary>
        /// Uploads the files of a crash report, in the background, into the given folder of the
        /// crash system, each with the report's text beside it.
        /// </summary>
        public void UploadFileToCrashSystemAsync(string i_Folder, IList<string> i_Files, string i_Info)
        {
            Task.Run(() =>
            {
                foreach (string file in i_Files.Where(File.Exists))
                {
                    sendToServer<string>("/crashes/upload", new { folder = i_Folder, name = Path.GetFileName(file), info = i_Info, content = Convert.ToBase64String(File.ReadAllBytes(file)) });
                }
            });
        }

        /// <summary>
        /// Posts the data as JSON to the service and reads the answer (as text when T is string);
        /// null when it failed.
        /// </summary>
        private T sendToServer<T>(string i_Path, object i_Data) where T : class
        {
            if (string.IsNullOrEmpty(ServerUrl))
            {
                s_Logger.LogVerbose("{0} not sent (no server)", i_Path);
                return null;
            }
            try
            {
                string answer = ActualSend(ServerUrl.TrimEnd('/') + i_Path, JsonConvert.SerializeObject(i_Data), APIMethod.Post);
                return typeof(T) == typeof(string) ? (T)(object)answer : JsonConvert.DeserializeObject<T>(answer);
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx(string.Format("{0} failed", i_Path), ex);
                return null;
            }
        }
    }
}
