/*
 * Connects the client to its XMPP chat network through the Purplizer base service and layers the
 * account's own features on top: login, server choice, profile fetching and structured mood text.
 * After a successful connection it pulls personal info and pending actions in the background and
 * migrates social data once. Presence text coming from buddies triggers profile fetches, which are
 * batched and sent to the profile API; the results are applied back on the sync context. Outgoing
 * mood text is either plain text or, when the UseNewMoodText system parameter is on, a JSON object
 * that carries the mood string together with played-game, streaming, TSState and one-time fields.
 * Several methods read and write the shared SettingsBL account settings, so their order across
 * login, sign-out and reconnect matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.BaseAdapters;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using System.Timers;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.API;
using IxneVia.Client.BL.Actions;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.TeamSpeakAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.BL.IxneviaChatAdapters
{
    public class IxneviaChatService : PurplizerServiceBase
    {
        /// <summary>
        /// Keys queued here are added to the next JSON mood text built by ConvertToWrappedMoodText
        /// and then removed, so each is sent once.
        /// </summary>
        private Dictionary<String, Object> m_MoodTextOneTimeAdditions = new Dictionary<string, object>();

        private const string k_PurplizerNetworkID = "prpl-jabber";
        private const string k_PurplizerNetworkServer = "xmpp1.chat.example";
        private const string k_PurplizerNetworkPort = "5222";

        public string PurplizerNetworkServer { get; set; } 

        /// <summary>
        /// Set from outside by SetStreamingInfo and copied into every new-style mood text under
        /// "StreamingInfo".
        /// </summary>
        private JObject m_StreamingInfo;

        /// <summary>
        /// Used only in the old mood-text mode: FetchAdditionalInfoOnLoggedInUserAsync alternates
        /// between adding and trimming a trailing space so that each call sends text that differs
        /// from the previous one.
        /// </summary>
        private bool lastTimeMoodTextHadSpace = false;
        /// <summary>
        /// Two-second timer created lazily on the first queued account fetch; restarting it on each
        /// new request collects requests that arrive close together into one batch.
        /// </summary>
        private System.Timers.Timer m_FetchAdditionalInfoTimer;
        /// <summary>
        /// Account IDs waiting for a batched profile request; also serves as the lock object for
        /// the timer and the batch.
        /// </summary>
        private readonly List<string> m_PendingAccountsToFetch = new List<string>(); 

        /// <summary>
        /// The service registers with the "prpl-jabber" network ID, and the last argument is the
        /// domain suffix used for account names.
        /// </summary>
        public IxneviaChatService(ISynchronizationContext i_SyncContext, PurplizerIOService i_PurplizerService) : base(i_SyncContext, i_PurplizerService, k_PurplizerNetworkID, "@xmpp.chat.example")
        {
            IMServiceFeatures = eIMServiceFeatures.autoLogin | eIMServiceFeatures.moodText | eIMServiceFeatures.proposeNewAccountCreation;
            Flags = eAccountServiceFlags.supportsPassword | eAccountServiceFlags.allowBuddylistManagement;

            // On client shutdown the session is logged out and disconnected through doDisconnect.
            LoginSession.Instance.IxneviaShutsDown += Instance_IxneviaShutsDown;
        }

        private void Instance_IxneviaShutsDown(object sender, EventArgs e)
        {
            doDisconnect();
        }

        public override void AuthorizeClientLogin(string i_Username, string i_Password )
        {
            // Only acts while a model exists and is not connected; calls made while connected, or
            // before the model exists, do nothing.
            if(Model!=null && !Model.IsConnected)
            {
				// A login given as an email is swapped for the username the service returns; if
				// the lookup does not return OK, the email is passed on unchanged.
				if(i_Username.Contains("@"))
				{
					var response = LoginSession.Instance.IxneviaService.GetUsernameByEmail(i_Username);
					if(response.Result==eAPIResult.OK)
					{
						i_Username = response.Username;
					}
				}

				var accounts = SettingsBL.StaticAccounts;
				// When a different user logs in than the stored one, a full social-information
				// refresh is flagged and the settings are saved in the background before the base
				// login runs.
				if(accounts.LoginUser_IxneviaChatService.Value!=i_Username)
				{
                    accounts.UpdateAllSocialInformation_IxneviaChatService.Value = true;
                    accounts.SaveAsync();
				}
				

                base.AuthorizeClientLogin(i_Username, i_Password);
            }
        }

        public void ChangePassword(string i_NewPassword)
        {
            // The password is stored DES-encrypted and saved synchronously, so it is on disk when
            // this returns.
            getPasswordSettings().Value = DESHelper.Encrypt(i_NewPassword);
            SettingsBL.StaticAccounts.SaveSync();
        }

        protected override void successfullConnection()
        {
            // Base connection handling runs first; the install-location check and the
            // personal-info download follow it.
            base.successfullConnection();
            TeamSpeakService.DetectTS3InstallLocation();
            downloadPersonalInfo();
        }

        private void downloadPersonalInfo()
        {
            // Runs on a thread-pool thread so the HTTP call does not block the caller.
            ThreadPool.QueueUserWorkItem(doDownloadPersonalInfo);
        }
        private void doDownloadPersonalInfo(Object state)
        {
            // The request authenticates with the stored username and an MD5 hash of the decrypted
            // stored password; a null username is sent as an empty string.
            var passwordHash = CommonUtils.SharedFramework.Utils.MD5HashUTF8(DESHelper.Decrypt(SettingsBL.StaticAccounts.Credentials_IxneviaChatEncryptedPassword.Value));
            var uid = SettingsBL.StaticAccounts.LoginUser_IxneviaChatService.Value;
            var url = String.Format("https://tracking.service.example/users/PersonalInfo?UID={0}&Password={1}", Uri.EscapeDataString(uid ?? String.Empty), passwordHash);
            try
            {
                var responseString = LoginSession.Instance.IxneviaService.ActualSend(url, String.Empty, APIMethod.GET);
                s_Logger.LogInfo("user storage: " + responseString);
                var personalInfo = JsonConvert.DeserializeObject<PersonalInfoData>(responseString);
                // The extension data goes to the ODKv2 manager, and each listed action is created
                // and then executed on the UI dispatcher with the "login" argument.
                LoginSession.Instance.ODKv2Manager.SetExtensionStorage(personalInfo.ExtensionData);
                foreach (var actionData in personalInfo.Actions)
                {
                    var action = LoginSession.Instance.ActionsManager.CreateAction(actionData.Type, actionData.Data);
                    Application.Current.Dispatcher.BeginInvoke((Action<String, Action<object>>) action.Execute, "login", null);
                }
            }
            catch (Exception e)
            {
                // Any failure in the request, deserialization or action creation is logged without
                // rethrowing, so the connection is unaffected.
                s_Logger.HandleCatch(e, "Error getting or deserializing personal info from server.", false);
            }
        }

        protected override void successfullConnection(string i_Username, string i_Password, string i_Token)
        {
            string autoLoginUserName = SettingsBL.StaticAccounts.LoginUser_IxneviaChatService.Value;
            // The promo-layer unseen reset is requested only when no user is stored yet or the
            // same user logs in again, compared without regard to case.
            if(string.IsNullOrEmpty(autoLoginUserName) || autoLoginUserName.Equals(i_Username, StringComparison.InvariantCultureIgnoreCase))
            {
				SettingsBL.StaticGeneral.PromoLayer_ShouldResetUnseen.Value = true;
				SettingsBL.StaticGeneral.SaveAsync();
            }

            base.successfullConnection(i_Username, i_Password, i_Token);

            // Clears the sign-out flag that removeAutoLoginFromSettings sets, so a later
            // successful connection undoes an explicit sign-out.
            if(SettingsBL.StaticAccounts.DidSignOut_IxneviaChatService.Value)
            {
                SettingsBL.StaticAccounts.DidSignOut_IxneviaChatService.Value = false;
                SettingsBL.StaticAccounts.SaveAsync();
            }

            migrateSocialInformationIfNeeded();
        }

        //This function migrates social information between ixnevia service and the new service.
        //In case LoginUser_IxneviaChatService has been set in the past, the account is IWolf migrated and can be migrated.
        //The ooldfashion IWolf registered users don't have this version and shouldn't call Ixnevia serivce becuase the account has no real relationship.
        private void migrateSocialInformationIfNeeded()
        {
            // All four conditions must hold: online, not yet migrated, and both a stored username
            // and an encrypted password present.
            if(Model.ConnectionStatus == eCSConnectionStatus.Online && !SettingsBL.StaticGeneral.MigratedSocialInformation.Value &&
				SettingsBL.StaticAccounts.LoginUser_IxneviaChatService.Value != null && SettingsBL.StaticAccounts.Credentials_IxneviaChatEncryptedPassword.Value != null)
            {
				LoginSession.Instance.IxneviaService.AssosiateUserNameToIWolfAsync(SettingsBL.StaticAccounts.LoginUser_IxneviaChatService.Value,
                                                                    CommonUtils.SharedFramework.Utils.MD5HashUTF8(DESHelper.Decrypt(
                                                                        SettingsBL.StaticAccounts.Credentials_IxneviaChatEncryptedPassword.Value)), SettingsBL.StaticGeneral.OW_Name.Value);
            }
        }

        protected override void doDisconnect()
		{
			// Logout and the playing-game reset in mood texts happen before the base disconnect
			// tears down the connection.
			LoginSession.Instance.LoginService.Logout();
			LoginSession.Instance.AccountServiceManager.ResetPlayingGameInMoodTexts();
            base.doDisconnect();
        }

        protected override void removeAutoLoginFromSettings()
        {
            AccountServiceManager.SetIMServiceAutoLoginFalse(ServiceName);
            // Marks an explicit sign-out; the next successful connection resets it.
            SettingsBL.StaticAccounts.DidSignOut_IxneviaChatService.Value = true;
            SettingsBL.StaticAccounts.SaveAsync();
        }

        protected override SettingsProperty<String> getPasswordSettings()
        {
            return SettingsBL.StaticAccounts.Credentials_IxneviaChatEncryptedPassword;
        }

        protected override PurplizerChatRoomBase CreateNewChatRoom(BOCDictionary<IChattable> i_Participants)
        {
            return new IxneviaChatChatRoom(this, i_Participants);
        }

        protected override PurplizerAccountBase CreateNewPurplizerAccount(string i_AccountID)
        {
            return new IxneviaChatAccount(this, i_AccountID);
        }

        protected override PurplizerServiceModelBase CreateNewPurplizerServiceModel()
        {
            return new IxneviaChatServiceModel(this);
        }

        protected override Dictionary<string, string> GetAdditionalConnectionDetailsBlocking()
        {
            // Used when the server list cannot be fetched or no server gets picked.
            string chosenServer = "xmpp.chat.example"; //Default in case we cannot use API

            try
            {
                var servers = LoginSession.Instance.IxneviaService.GetXmppServersBlocking();
                // Picks a server at random, weighted by its Load value. With loads 10, 30 and 60
                // the total is 100; a draw of 25 becomes 15 after the first server and -15 after
                // the second, so the second server is chosen. If the total is 0 the draw is 0, no
                // subtraction goes below zero, and the default is kept.
                int maxLoad = servers.Servers.Sum(x => x.Load);
                Random rnd = new Random();
                int chosenLoad = rnd.Next(maxLoad);

                foreach (ServerInfo server in servers.Servers)
                {
                    chosenLoad -= server.Load;
                    if (chosenLoad < 0)
                    {
                        chosenServer = server.Address;
                        break;
                    }
                }
                s_Logger.LogInfo("Choose ixnevia xmpp server: " + chosenServer );
                
            }
            catch(Exception e)
            {
                s_Logger.HandleCatch(e, "Unable to fetch ixnevia xmpp server list, using default xmpp.chat.example", false);
            }

            // The chosen host is stored in the public property and then returned with the fixed
            // port as connection parameters for Purplizer.
            PurplizerNetworkServer = chosenServer;

            //Purplizer iternally is required to implement it's own connect with port 5222 when connecting to Ixnevia IM
            return new Dictionary<string, string>
            {
                 { "host", PurplizerNetworkServer },
                 { "port", k_PurplizerNetworkPort }
            };
        }

        protected override void StatusLineChange(ICSAccount i_BuddyAccount, String i_StatusLine)
        {
            // The &apos; entity is replaced before HTML decoding, so the decoded text contains a
            // plain apostrophe.
            String statusMsgHtmlDecoded = HttpUtility.HtmlDecode(i_StatusLine.Replace("&apos;", "'"));

            // These two values are ignored entirely, so they never overwrite a buddy's mood text
            // or trigger a fetch.
            if (statusMsgHtmlDecoded != "NA" && statusMsgHtmlDecoded != "Replaced by new connection")
            {
                i_BuddyAccount.MoodText = statusMsgHtmlDecoded;

				bool useNewMoodText = LoginSession.Instance.GetSystemParam(eSystemParamTypeBool.UseNewMoodText, true);
                if (useNewMoodText)
                {
                    try
                    {
                        // Text counts as JSON only when it begins and ends with matching braces or
                        // brackets; plain mood text skips parsing and never triggers a fetch in
                        // the new mode.
                        if (!string.IsNullOrEmpty(statusMsgHtmlDecoded) &&
                            ((statusMsgHtmlDecoded[0] == '{' && statusMsgHtmlDecoded[statusMsgHtmlDecoded.Length - 1] == '}') ||
                             (statusMsgHtmlDecoded[0] == '[' && statusMsgHtmlDecoded[statusMsgHtmlDecoded.Length - 1] == ']')))
                        {
                            JavaScriptObject jso = (JavaScriptObject)JavaScriptConvert.DeserializeObject(statusMsgHtmlDecoded);
                            if (jso.ContainsKey("ProfileUpdatedTime"))
                            {
                                DateTime profileUpdatedDateTime = (DateTime)jso["ProfileUpdatedTime"];

                                // The profile is fetched only if the buddy has no profile time yet
                                // or the advertised ProfileUpdatedTime is newer.
                                // parseProfileResultToAccount later stores the server time, so the
                                // same announcement does not cause a second fetch.
                                if (!i_BuddyAccount.ProfileUpdateTime.HasValue || i_BuddyAccount.ProfileUpdateTime.Value < profileUpdatedDateTime)
                                {
                                    FetchAdditionalInfoOnAccountAsync(i_BuddyAccount);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        s_Logger.HandleCatch(ex, string.Format("Error deserializing mood text \"{0}\" to JSON object", statusMsgHtmlDecoded), false);
                    }
                }
                else
                {
                    // In the old mode every accepted status change triggers a profile fetch.
                    FetchAdditionalInfoOnAccountAsync(i_BuddyAccount);
                }
            }
        }

        public void FetchAdditionalInfoOnLoggedInUserAsync()
        {
            if (Model != null && Model.IsConnected && Model.LoggedInUser != null)
            {
                FetchAdditionalInfoOnAccountAsync(Model.LoggedInUser as IxneviaChatAccount);

				bool useNewMoodText = LoginSession.Instance.GetSystemParam(eSystemParamTypeBool.UseNewMoodText, true);
                if (useNewMoodText)
                {
                    // Announces a fresh ProfileUpdatedTime once through the next mood text, so
                    // buddies compare it in StatusLineChange and fetch the updated profile.
                    m_MoodTextOneTimeAdditions["ProfileUpdatedTime"] = LoginSession.Instance.IxneviaService.ServerNowDateTime;
                    SyncMoodText();
                }
                else
                {
                    // A null mood text is replaced with an empty string so the space toggling
                    // below can append to it and trim it.
                    if (string.IsNullOrEmpty(Model.LoggedInUser.MoodText))
                    {
                        Model.LoggedInUser.MoodText = string.Empty;
                    }

                    string moodText = Model.LoggedInUser.MoodText;
                    // Alternating "text " and "text" makes each call send a changed status, which
                    // in the old mode makes buddies refetch the profile.
                    if (!lastTimeMoodTextHadSpace)
                    {
                        SetMoodTextInPurplizer(moodText + " ");
                        lastTimeMoodTextHadSpace = true;
                    }
                    else
                    {
                        SetMoodTextInPurplizer(moodText.Trim(' '));
                        lastTimeMoodTextHadSpace = false;
                    }
                }
            }
        }

        protected override void FetchAdditionalInfoOnAccountAsync(ICSAccount i_Account)
        {
            CheckSync();

            // The fetch is queued as an async action; the actual request is batched by
            // fetchAdditionalInfoForAccountBlocking.
            Actions.RegisterAsyncAction(() =>
            {
                fetchAdditionalInfoForAccountBlocking((i_Account as IxneviaChatAccount).IxneviaAccountID);
            }, false);
        }

        private void fetchAdditionalInfoForAccountBlocking(string i_AccountID)
        {
            lock (m_PendingAccountsToFetch)
            {
                // An ID that is already waiting is dropped. Once a batch is sent and the list
                // cleared, the same ID can be queued again.
                if (m_PendingAccountsToFetch.Contains(i_AccountID))
                {
                    return;
                }

                if (m_FetchAdditionalInfoTimer == null)
                {
                    m_FetchAdditionalInfoTimer = new System.Timers.Timer
                    {
                        Interval = 2000,

                    };
                    m_FetchAdditionalInfoTimer.Elapsed += m_FetchAdditionalInfoTimer_Elapsed;
                    m_FetchAdditionalInfoTimer.Start();
                }

                else
                {
                    // Stopping and starting again resets the two-second countdown, so the batch
                    // goes out two seconds after the last request in a burst.
                    m_FetchAdditionalInfoTimer.Stop();
                    m_FetchAdditionalInfoTimer.Start();
                }

                m_PendingAccountsToFetch.Add(i_AccountID);

                // The batch is flushed at once when 100 IDs are waiting. The nested lock in
                // ProcessPendingAccountInfoFetchRequests is on the same object, and .NET monitors
                // allow the same thread to enter again.
                if (m_PendingAccountsToFetch.Count >= 100)
                {
                    ProcessPendingAccountInfoFetchRequests();
                }
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why processing
        /// takes the same lock as the enqueue path.
        /// </summary>
        private void m_FetchAdditionalInfoTimer_Elapsed(object i_Sender, ElapsedEventArgs i_E)
        {
            ProcessPendingAccountInfoFetchRequests();
        }

        private void ProcessPendingAccountInfoFetchRequests()
        {
            lock (m_PendingAccountsToFetch)
            {
                // The timer is stopped before each batch so it does not fire again until a new
                // request restarts it.
                m_FetchAdditionalInfoTimer.Stop();

                if (m_PendingAccountsToFetch.Count == 0)
                {
                    return;
                }
                // The profile request runs while the lock is held, so requests that arrive
                // meanwhile wait until the batch is sent. The list is cleared after the request
                // returns, whatever the result; a failed batch is dropped and not retried.
                var result = LoginSession.Instance.IxneviaService.GetProfiles(m_PendingAccountsToFetch.ToArray());

                m_PendingAccountsToFetch.Clear();

                if (result.Result == eAPIResult.OK && result.Profiles != null)
                {
                    // Profile results are applied to the accounts through a sync action, not on
                    // the timer or worker thread.
                    Actions.RegisterSyncAction(delegate
                    {
                        TryParseProfileResultsToAccounts(result);
                    });
                }
            }
        }

        protected override void FetchAdditionalInfoOnBuddiesAsync(BOCDictionary<ICSAccount> i_Buddies)
        {
            CheckSync();

            IList<string> userIDList = new List<string>();
            // IDs are sent in chunks of at most 50, with the last partial chunk flushed at the
            // final index. For example, 120 buddies produce requests of 50, 50 and 20. An empty
            // collection sends nothing.
            for (int i = 0; i < i_Buddies.Count; i++)
            {
                var buddy = i_Buddies[i];
                IxneviaChatAccount buddyAccount = (IxneviaChatAccount)buddy;
                userIDList.Add(buddyAccount.IxneviaAccountID);
                if (userIDList.Count >= 50 || i == i_Buddies.Count - 1)
                {
                    // Each chunk is copied to its own array before the list is cleared, so every
                    // queued action keeps its own IDs.
                    string[] userIDs = userIDList.ToArray();
                    Actions.RegisterAsyncAction(() =>
                    {
                        var result = LoginSession.Instance.IxneviaService.GetProfiles(userIDs);
                        if (result.Result == eAPIResult.OK && result.Profiles != null)
                        {
                            Actions.RegisterSyncAction(delegate
                            {
                                TryParseProfileResultsToAccounts(result);
                            });
                        }
                    }, true);

                    userIDList.Clear();
                }
            }
        }

        private void TryParseProfileResultsToAccounts(GetProfilesResult result)
        {
            foreach (var profileResult in result.Profiles)
            {
                // Profile usernames are lowercased and given the chat domain suffix if they lack
                // it, so that GetAccount finds them; for example "Alice" becomes "alice" plus the
                // suffix. Profiles with no matching local account are skipped.
                String amendedUserName = profileResult.UserName.ToLower();
                if (!amendedUserName.EndsWith("@xmpp.chat.example"))
                {
                    amendedUserName += "@xmpp.chat.example";
                }

                ICSAccount imAccountForProfile = GetAccount(amendedUserName);
                if (imAccountForProfile != null)
                {
                    parseProfileResultToAccount(profileResult, imAccountForProfile);
                }
            }
        }

        private void parseProfileResultToAccount(ProfileResult i_ProfileResult, ICSAccount i_Account)
        {
            CheckSync();

            if (i_Account != null && (i_Account is IxneviaChatAccount) && i_ProfileResult != null)
            {
                IxneviaChatAccount ixneviaChatAccount = (IxneviaChatAccount)i_Account;

                ixneviaChatAccount.NickName = i_ProfileResult.NickName;
                ixneviaChatAccount.FirstName = i_ProfileResult.FirstName;
                ixneviaChatAccount.LastName = i_ProfileResult.LastName;
                ixneviaChatAccount.Gender = i_ProfileResult.Gender;
                ixneviaChatAccount.Country = i_ProfileResult.Country;
                ixneviaChatAccount.BirthdayInMilliseconds = i_ProfileResult.BirthDateMiliseconds;
                // Stores the server's current time, not a time from the profile; StatusLineChange
                // compares announced update times against this value.
                ixneviaChatAccount.ProfileUpdateTime = LoginSession.Instance.IxneviaService.ServerNowDateTime;

                //Hack to refresh buddy list..
                if (Buddies.Contains(ixneviaChatAccount))
                {
                    Buddies.Remove(ixneviaChatAccount);
                    Buddies.Add(ixneviaChatAccount);
                }


                // The avatar is downloaded only when the profile has a medium avatar link.
                if (!String.IsNullOrEmpty(i_ProfileResult.AvatarMediumLink))
                {
                    downloadAvatarAsync(i_Account, i_ProfileResult.AvatarMediumLink);
                }
            }
        }

        internal void downloadAvatarAsync(ICSAccount i_Account, string i_Url)
        {
            CheckSync();
            // This variable is shared by both delegates and carries the bitmap from the download
            // delegate to the one that loads it into the account avatar. The bitmap is disposed
            // after loading, and a null download changes nothing.
            System.Drawing.Bitmap downloadedAvatar = null;
            Actions.RegisterAction(null, () =>
            {
                downloadedAvatar = ImageHelper.FetchImageFromURL(i_Url);
            }, () =>
            {
                if (downloadedAvatar != null)
                {
                    i_Account.Avatar.LoadFromBitmap(downloadedAvatar);
                    downloadedAvatar.Dispose();
                }
            }, false);
        }

        public override void SetCurrentlyPlayedGame(String i_GameTitle)
        {
            if(Model!=null && Model.IsConnected && Model.LoggedInUser != null)
            {
				bool useNewMoodText = LoginSession.Instance.GetSystemParam(eSystemParamTypeBool.UseNewMoodText, true);
				// In the old mode the game is shown as a "Playing <title>" status line; in both
				// modes the mood text is then rebuilt, and the new format picks the game up from
				// GamesManager.
				if(!useNewMoodText)
				{
					AccountServiceManager.SetIMServiceStatusLine(ServiceName, "Playing " + i_GameTitle );
				}

                SyncMoodText();
                ((IxneviaChatAccount) Model.LoggedInUser).CurrentlyPlaying = true;
            }
        }

        public override void ResetCurrentlyPlayedGame()
        {
            // Nothing happens unless the logged-in user currently has a non-empty mood text.
            if (Model != null && Model.IsConnected && Model.LoggedInUser != null && !String.IsNullOrEmpty(Model.LoggedInUser.MoodText))
            {
				bool useNewMoodText = LoginSession.Instance.GetSystemParam(eSystemParamTypeBool.UseNewMoodText, true);
				if(!useNewMoodText)
				{
					// In the old mode the stored status line is cleared, so the SyncMoodText call
					// below sends an empty mood.
					AccountServiceManager.SetIMServiceStatusLine(ServiceName, "");
				}
				
				((IxneviaChatAccount) Model.LoggedInUser).CurrentlyPlaying = false;
                SyncMoodText();
            }
        }

		public string GetUpdateProfileUrl()
		{
			String url = "";

			// When connected, the URL carries the stored username and an MD5 hash of the stored
			// password; otherwise it points to the plain login page.
			if(Model.IsConnected)
			{
				url = "https://client.service.example/Register/EditProfile.html?Username=" + Uri.EscapeDataString(TryGetAutoLoginUserNameFromStoredCredentials()) + "&Key=" + CommonUtils.SharedFramework.Utils.MD5HashUTF8(TryGetAutoLoginPasswordFromStoredCredentials());
			}
			else
			{
				url = "http://client.service.example/Register/Login.html";
			}

			url = addTestingVarIfNeeded(url);

			return url;
		}

		public string GetSignatureAdminUrl()
		{
			String url = "";

			// Same scheme as GetUpdateProfileUrl: credentials are added only while connected.
			if(Model.IsConnected)
			{
				url = "https://client.service.example/Register/SignatureAdmin2.html?Username=" + Uri.EscapeDataString(TryGetAutoLoginUserNameFromStoredCredentials()) + "&Key=" + CommonUtils.SharedFramework.Utils.MD5HashUTF8(TryGetAutoLoginPasswordFromStoredCredentials());
			}
			else
			{
				url = "http://client.service.example/Register/SignatureAdmin2.html";
			}

			url = addTestingVarIfNeeded(url);

			return url;
		}

		private string addTestingVarIfNeeded(string retval)
		{
            if (LoginSession.Instance.IxneviaService.TestingEnabled)
			{
				// Appends the flag with "&" if the URL already has a query string and with "?"
				// otherwise.
				if(retval.Contains("?"))
				{
					retval += "&Testing=true";
				}
				else
				{
					retval += "?Testing=true";
				}
			}
			return retval;
		}

		public bool HasUserEverSignedIn
		{
			get
			{
				return !string.IsNullOrEmpty(SettingsBL.StaticAccounts.LoginUser_IxneviaChatService.Value);
			}
		}

        internal void UpdateFriendStartedStreaming(IxneviaChatAccount i_IxneviaChatAccount, string i_PotentialGameName, string i_StreamTitle, Uri i_StreamUri, string i_StreamingService)
        {
            // Events are raised only after the buddy list has arrived, and never for the logged-in
            // user's own account.
            if(BuddyListRceived && i_IxneviaChatAccount != (IxneviaChatAccount)Model.LoggedInUser)
            {
                onBuddyStartedStreaming(new BuddyCurrentlyStreamingEventArgs
				{
					Buddy = i_IxneviaChatAccount,
					GameName = i_PotentialGameName,
                    StreamURI = i_StreamUri,
                    StreamingService = i_StreamingService,
                    StreamTitle = i_StreamTitle
				});
            }
        }

        internal void UpdateFriendStoppedStreaming(IxneviaChatAccount i_IxneviaChatAccount)
        {
            // Same conditions as UpdateFriendStartedStreaming: buddy list received and not the
            // logged-in user.
            if (BuddyListRceived && i_IxneviaChatAccount != (IxneviaChatAccount)Model.LoggedInUser)
            {
                onBuddyStoppedStreaming(new AccountEventArgs
				{
					Account = i_IxneviaChatAccount
				});
			}
        }

        internal void UpdateFriendStartedPlaying(IxneviaChatAccount i_IxneviaChatAccount, string i_PotentialGameName)
        {
            // Same conditions as the streaming events: buddy list received and not the logged-in
            // user.
            if (BuddyListRceived && i_IxneviaChatAccount != (IxneviaChatAccount)Model.LoggedInUser)
            {
                onBuddyStartedPlaying(new BuddyCurrentlyPlayingEventArgs
				{
					Buddy = i_IxneviaChatAccount,
					GameName = i_PotentialGameName
				});
            }
        }

        internal void UpdateFriendStoppedPlaying(IxneviaChatAccount i_IxneviaChatAccount)
        {
            // Same conditions as UpdateFriendStartedPlaying.
            if (BuddyListRceived && i_IxneviaChatAccount != (IxneviaChatAccount)Model.LoggedInUser)
            {
                onBuddyStoppedPlaying(new AccountEventArgs
				{
					Account = i_IxneviaChatAccount
				});
			}
        }

		public override void AuthorizeBuddy(ICSAccount i_Buddy)
		{
			base.AuthorizeBuddy(i_Buddy);

			// After the base authorization, the friendship is also recorded with the service using
			// the stored username and an MD5 hash of the stored password.
			LoginSession.Instance.IxneviaService.SetFriendship( TryGetAutoLoginUserNameFromStoredCredentials(),
                                                                    CommonUtils.SharedFramework.Utils.MD5HashUTF8(TryGetAutoLoginPasswordFromStoredCredentials()),
                                                                    ((IxneviaChatAccount)i_Buddy).IxneviaAccountID);

			//There is a known Purplizer bug in which buddy stays pending authorization after authorizing, this is a way to try to overcome this.
			eOnlineStatus clientStatus = eOnlineStatus.Online;
			// With no model or logged-in user, the status is treated as Online.
			if(Model != null && Model.LoggedInUser != null)
			{
				clientStatus = Model.LoggedInUser.OnlineStatus;
			}

			// Online or Mobile goes through Away and back to Online. Away or Busy goes through
			// Online and back to the current status. Any other status is left alone.
			if(clientStatus == eOnlineStatus.Online || clientStatus == eOnlineStatus.Mobile)
			{
				SetOnlineStatusInPurplizer(eOnlineStatus.Away);
				SetOnlineStatusInPurplizer(eOnlineStatus.Online);
			}
			else if(clientStatus == eOnlineStatus.Away || clientStatus == eOnlineStatus.Busy)
			{
				SetOnlineStatusInPurplizer(eOnlineStatus.Online);
				SetOnlineStatusInPurplizer(clientStatus);
			}
		}

        public void SyncMoodText()
        {
            // Resends the status line stored in settings through SetMoodText, which wraps it again
            // with the current game, streaming and one-time fields.
            string statusLine = AccountServiceManager.GetIMServiceStatusLine(ServiceName);
            SetMoodText(statusLine, true);
        }

        public string SetNotification(String i_NotificationKey, Object i_NotificationData)
        {
            CheckSync();

			bool useNewMoodText = LoginSession.Instance.GetSystemParam(eSystemParamTypeBool.UseNewMoodText, true);
            // Returns null without changes when the new format is off, mood text is not supported,
            // or the service is disconnected.
            if (!useNewMoodText || !supportsMoodText() || !Model.IsConnected)
            {
                return null;
            }

            string noneWrappedMoodText = AccountServiceManager.GetIMServiceStatusLine(ServiceName);
            String moodText = Model.LoggedInUser.MoodText;

            String trimmedMoodText = moodText.TrimStart();
            
            JavaScriptObject javaScriptObject;

            // Current mood text that starts, after leading whitespace, with '{' or '[' is parsed
            // as JSON; any other text is wrapped under "MoodText". JSON that is not an object
            // makes the cast produce null.
            if (!String.IsNullOrEmpty(trimmedMoodText) && (trimmedMoodText[0] == '{' || trimmedMoodText[0] == '['))
            {
                Object deserializedMoodText = JavaScriptConvert.DeserializeObject(moodText);
                javaScriptObject = (deserializedMoodText as JavaScriptObject);
            }
            else
            {
                javaScriptObject = new JavaScriptObject();
                javaScriptObject["MoodText"] = moodText;
            }

            if (javaScriptObject != null)
            {
                if (i_NotificationData != null)
                {
                    // A Newtonsoft JToken is serialized to a string and parsed back with
                    // JavaScriptConvert, so the stored value has the same object type as the rest
                    // of the mood object.
                    if (i_NotificationData is JToken)
                    {
                        var json = JsonConvert.SerializeObject(i_NotificationData);
                        i_NotificationData = JavaScriptConvert.DeserializeObject(json);
                    }
                    // Non-null data sets or replaces the key, and null data removes it.
                    javaScriptObject[i_NotificationKey] = i_NotificationData;
                }
                else
                {
                    javaScriptObject.Remove(i_NotificationKey);
                }

                // Only the played-game fields are refreshed here; streaming, TSState and one-time
                // fields already in the parsed mood text are kept as they were.
                AddPlayedGameNotification(javaScriptObject);

                string whapedString = JavaScriptConvert.SerializeObject(javaScriptObject);
                Model.LoggedInUser.MoodText = whapedString;
                SetMoodTextInPurplizer(whapedString);

                return whapedString;
            }
            else
            {
                return javaScriptObject.ToString();
            }
        }


        public override void SetMoodText(string i_Mood, bool i_SaveMoodtextToSettings)
        {
            CheckSync();
            if (supportsMoodText() && Model.IsConnected)
            {
                string finalStringToSend = i_Mood;
                // When promotion is enabled the text is converted before sending, but the setting
                // below stores the caller's original text.
                if (isSetToPromoteIxnevia())
                {
                    finalStringToSend = MoodTextHelper.ConvertToUsingIxneviaMoodText(i_Mood);
                }
                
                if (i_SaveMoodtextToSettings)
                {
                    AccountServiceManager.SetIMServiceStatusLine(ServiceName, i_Mood);
                }

                // The wrapped text becomes the logged-in user's local mood text and is also pushed
                // to Purplizer, so both match.
                string wrappedMoodText = ConvertToWrappedMoodText(finalStringToSend);
                Model.LoggedInUser.MoodText = wrappedMoodText;
                SetMoodTextInPurplizer(wrappedMoodText);
            }
        }

        public string ConvertToWrappedMoodText(String i_PlainTextMoodText)
        {
			bool useNewMoodText = LoginSession.Instance.GetSystemParam(eSystemParamTypeBool.UseNewMoodText, true);

			if (useNewMoodText)
            {
                // In the new mode the result is a JSON object with the plain mood under "MoodText"
                // plus game, streaming, TSState and pending one-time keys. In the old mode the
                // plain text is returned unchanged.
                JavaScriptObject javaScriptObject = new JavaScriptObject();
                javaScriptObject["MoodText"] = i_PlainTextMoodText;

                AddPlayedGameNotification(javaScriptObject);
                AddStreamingGameNotification(javaScriptObject);
                AddTeamspeakNotification(javaScriptObject);

                // Keys are copied to a list first because removing entries while enumerating the
                // dictionary itself would throw.
                foreach (var key in m_MoodTextOneTimeAdditions.Keys.ToList())
                {
                    javaScriptObject.Add(key, m_MoodTextOneTimeAdditions[key]);
                    m_MoodTextOneTimeAdditions.Remove(key);
                }

                return JavaScriptConvert.SerializeObject(javaScriptObject);
            }

            return i_PlainTextMoodText;
        }

        private static void AddPlayedGameNotification (JavaScriptObject moodTextObject)
        {
            GameInfo currentlyPlayedGame = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
            if (currentlyPlayedGame != null)
            {
                // The game ID is always included while a game is played; the start time is added
                // only when the server time at start is known.
                moodTextObject["PlayedGameID"] = currentlyPlayedGame.GetGameClassId();

                if (LoginSession.Instance.CurrentUser.ServerTimeAtStartPlaying.HasValue)
                {
                    moodTextObject["StartPlayTime"] = LoginSession.Instance.CurrentUser.ServerTimeAtStartPlaying.Value;
                }
            }
        }

        private void AddStreamingGameNotification(JavaScriptObject moodTextObject)
        {
            // Converts the Newtonsoft JObject to a JavaScriptConvert object by serializing it and
            // parsing it again, so it can be stored in the mood object.
            string json = JsonConvert.SerializeObject(m_StreamingInfo);
            object streamingInfo = JavaScriptConvert.DeserializeObject(json);

            moodTextObject["StreamingInfo"] = streamingInfo;
        }

        public void SetStreamingInfo(JObject i_StreamingInfo)
        {
            m_StreamingInfo = i_StreamingInfo;
        }

        private static void AddTeamspeakNotification(JavaScriptObject moodTextObject)
        {
            // The key is written only when the install is found; otherwise it is left out, not set
            // to false.
            if (TeamSpeakService.IsTS3Installed())
            {
                moodTextObject["TSState"] = "True";
            }
        }

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Shape of the personal-info JSON read in doDownloadPersonalInfo: extension storage data
        /// and a list of actions to run after login.
        /// </summary>
        private class PersonalInfoData
        {
            public Dictionary<String, object> ExtensionData { get; set; }
            public ActionData[] Actions { get; set; }
        }
    }
}
