/*
 * Connects a client to the Steam network through SteamKit2 and mirrors the logged-in user, the
 * friends list and one-to-one chats into a SteamModel, while also tracking whether the Steam
 * desktop client or a Steam game is running. Every piece of work goes through the shared
 * ActionQueue m_Actions. Callbacks are pulled from the SteamHelper in batches and each one is
 * queued back with RegisterSyncAction, so the model is only touched from that side. Connecting
 * builds a SteamHelper, initialises it and connects; the Connected callback logs on; later
 * callbacks fill the model. internalDisconnect_OMT tears this down in three queued steps and ends
 * with m_Steam set to null. Separately, process-manager events keep two sets of process names, and
 * a running Steam client or Steam game blocks or drops the network connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.BL.BaseAdapters;
using System.Threading;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Managers;
using SteamKit2;
using System.Drawing;
using SteamKit2.Internal;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.Framework.Settings;
using System.Diagnostics;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Games;



namespace IxneVia.Client.BL.SteamAdapters
{
	/// <summary>
	/// Owns the SteamHelper for the current session, so it is the one place where SteamKit2
	/// callbacks become model changes and where disconnects begin.
	/// </summary>
	public class SteamService : BuddiesAndChatServiceBase
	{
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public const string k_SteamProcessName = "steam.exe";
        public const string k_SteamShortProcessName = "steam";


        /// <summary>
        /// Holds the sentry data the server sends in the machine-auth callback; at logon the file
        /// is read back and its hash goes into SentryFileHash.
        /// </summary>
        public const string k_SentryFileName = "SteamSentry.bin";

        /// <summary>
        /// Sub-folder of SettingsManager.IxneviaAppDataFolder; the sentry path is that folder, then
        /// this one, then k_SentryFileName.
        /// </summary>
        public const string k_SentryFileFolder = "3rdParty";

        #region Logger

        /// <summary>
        /// Log information
        /// </summary>
        /// <param name="i_Message">The massage to be logged</param>
        /// <param name="i_Args">Params for the message</param>
        public static void LogInfo(String i_Message, params Object[] i_Args) 
        {
            s_Logger.LogInfo(i_Message, i_Args);
        }

        /// <summary>
        /// Log Verbose
        /// </summary>
        /// <param name="i_Message">The massage to be logged</param>
        /// <param name="i_Args">Params for the message</param>
        public static void LogVerbose(String i_Message, params Object[] i_Args) 
        {
            s_Logger.LogVerbose(i_Message, i_Args);
        }

        #endregion

        /// <summary>
        /// Full paths of running steam.exe processes, used as a set (values are always null); when
        /// it becomes empty IsSteamRunning goes false.
        /// </summary>
        Dictionary<String, object> m_SteamProcessesRunning = new Dictionary<string, object>();
        /// <summary>
        /// Full paths of running processes flagged as possible Steam games; IsSteamGameRunning is
        /// true exactly while this set is not empty.
        /// </summary>
        Dictionary<String, object> m_SteamGamesRunning = new Dictionary<string, object>();
        /// <summary>
        /// Every process path that ShouldTrackPossibleSteamGame_ShouldBeCalledByGamesManagerOnly
        /// judged a Steam game; entries are only added, so a path flagged once counts again each
        /// time that process starts.
        /// </summary>
        Dictionary<String, object> m_ProcessedAsSteamGames = new Dictionary<string, object>();

        /// <summary>
        /// Null while disconnected. It is created in authorizeSteamAccountAsync and set back to
        /// null in the last step of internalDisconnect_OMT; callbacks that carry a different helper
        /// are ignored.
        /// </summary>
        SteamHelper m_Steam = null;

        public void CheckSync()
        {
            m_Actions.CheckSync();
        }

        /// <summary>
        /// Hooked to the queue's unhandled-exception event and called when Connect fails. It forces
        /// a disconnect whose interim and final state are both Error, and it catches any failure
        /// from that, so the handler itself never throws.
        /// </summary>
        private void errorOccurred(Exception e)
        {
            LogInfo("Error occured: " + e.ToLongString());
            try
            {
                this.internalDisconnect_OMT(eSteamServiceState.Error, true);
            }
            catch (Exception _e)
            {
                s_Logger.HandleCatch(_e);
            }
        }

        /// <summary>
        /// Snooze counts as Away; any persona state not listed here becomes Unknown.
        /// </summary>
        private static eOnlineStatus steamStateToOnlineStatus(EPersonaState steamState)
        {
            switch (steamState)
            {
                case EPersonaState.Offline: return eOnlineStatus.Offline;
                case EPersonaState.Online: return eOnlineStatus.Online;
                case EPersonaState.Busy: return eOnlineStatus.Busy;
                case EPersonaState.Away: return eOnlineStatus.Away;
                case EPersonaState.Snooze: return eOnlineStatus.Away;
                default: return eOnlineStatus.Unknown;
            }
        }

        private static String steamStateToString(EPersonaState steamState)
        {

            switch (steamState)
            {
                case EPersonaState.Offline: return "Offline";
                case EPersonaState.Online: return "Online";
                case EPersonaState.Busy: return "Busy";
                case EPersonaState.Away: return "Away";
                case EPersonaState.Snooze: return "Away";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Builds a SteamAccount snapshot of one Steam ID from the helper's cached friend data. It
        /// runs on the queue's async side, inside getAccounts_NOMT, before the callback is handed
        /// to the sync side.
        /// </summary>
        private static SteamAccount steamFriendToAccount_NOMT(SteamService i_Service, SteamHelper i_Helper, SteamID i_SteamID)
        {
            i_Service.m_Actions.CheckAsync();
            eOnlineStatus status = steamStateToOnlineStatus(i_Helper.SteamFriends.GetFriendPersonaState(i_SteamID));
            string customMessage = i_Helper.SteamFriends.GetFriendGamePlayedName(i_SteamID);

            // A friend with a game name who is not offline is shown as Playing, with the mood text
            // set to "In-Game: " and then the game name. If the game name is empty, the mood stays
            // empty and the mapped status is kept.
            if (!String.IsNullOrEmpty(i_Helper.SteamFriends.GetFriendGamePlayedName(i_SteamID)) &&
                status != eOnlineStatus.Offline)
            {
                customMessage = "In-Game: " + i_Helper.SteamFriends.GetFriendGamePlayedName(i_SteamID);
                status = eOnlineStatus.Playing;
            }

            // The account id is the SteamID's string form; the empty string is passed in the
            // argument slot before the custom message.
            return new SteamAccount(i_Service, i_SteamID.ToString(), i_Helper.SteamFriends.GetFriendPersonaName(i_SteamID), status, "", customMessage);
        }

        /// <summary>
        /// Takes the persona name for the logged-in user's account id and falls back to the logon
        /// user name while Steam still reports "[unknown]". It then raises the model's
        /// logged-in-user change.
        /// </summary>
        private void updateDisplayNameOfLoggedinUser()
        {
            string newName = this.m_Steam.SteamFriends.GetFriendPersonaName(new SteamID(((SteamAccount)Model.LoggedInUser).AccountID));

            if ("[unknown]".Equals(newName))
            {
                Model.LoggedInUser.DisplayName = m_Steam.UserName;
            }
            else
            {
                Model.LoggedInUser.DisplayName = newName;
            }

            this.SteamModel.FireLoggedInUserChanged();
        }

        private void handleConnectCallback()
        {
            // The logon runs as an async action, after the Connected callback has been handled on
            // the sync side.
            m_Actions.RegisterAsyncAction(() =>
            {
                byte[] sentry = null;
                string sentryFile = Path.Combine(Path.Combine(IxneVia.Client.BL.Managers.SettingsManager.IxneviaAppDataFolder, k_SentryFileFolder), k_SentryFileName);


                if (File.Exists(sentryFile))
                {
                    // Only the hash of the stored sentry bytes is sent; with no file,
                    // SentryFileHash stays null and the server may answer with a machine-auth
                    // request.
                    sentry = CryptoHelper.SHAHash(File.ReadAllBytes(sentryFile));
                }

                // AccountInstance is 2 when AlternateLogon is set and 1 otherwise;
                // authorizeSteamAccountAsync always sets it to false before connecting.
                this.m_Steam.SteamUser.LogOn(new SteamUser.LogOnDetails
                {
                    Username = m_Steam.UserName,
                    Password = m_Steam.Password,
                    AuthCode = m_Steam.AuthCode,
                    AccountInstance = (uint)(m_Steam.AlternateLogon ? 2 : 1),
                    SentryFileHash = sentry
                });
            }, true);
        }

        /// <summary>
        /// Returns the numeric 64-bit Steam ID text set at logon, or an empty string before logon
        /// or after the logged-in user is cleared.
        /// </summary>
        public override string GetNetworkUsername()
        {
            if (Model != null && Model.LoggedInUser != null && Model.LoggedInUser.AccountID != null)
            {
                return ((SteamAccount)SteamModel.LoggedInUser).SteamID;
            }

            return String.Empty;
        }

        private void handleLogOnCallback(SteamUser.LoggedOnCallback i_response, SteamAccount i_Account)
        {
            LogInfo("LoggedOn with response '{0}' for client steam Id '{1}'", i_response.Result, i_response.ClientSteamID);

            // On OK the first account from getAccounts_NOMT (the user's own snapshot) becomes the
            // logged-in user. AccountID gets the SteamID's string form, while the SteamID property
            // gets its 64-bit number as text.
            if (i_response.Result == EResult.OK)
            {
                this.SteamModel.internalSetLoggedInUser(i_Account);
                ((SteamAccount)Model.LoggedInUser).setAccountID(this.m_Steam.SteamUser.SteamID.ToString());
                ((SteamAccount)Model.LoggedInUser).SteamID = Convert.ToInt64(m_Steam.SteamUser.SteamID).ToString(); 

                this.updateDisplayNameOfLoggedinUser();

                this.SteamModel.State = eSteamServiceState.LoggedIn;
                Model.ConnectionStatus = eCSConnectionStatus.Connected;
                successfullConnection();
            }
            else if (i_response.Result == EResult.AccountLogonDenied)
            {
                this.SteamModel.State = eSteamServiceState.InvalidUsernameOrPassword;
            }
            else  if (i_response.Result == EResult.AlreadyLoggedInElsewhere)
            {
                // Unlike the other failures, this one starts a full disconnect at once and ends in
                // UsedFromOtherLocation.
                this.internalDisconnect_OMT(eSteamServiceState.UsedFromOtherLocation);
            }
            else if (i_response.Result == EResult.InvalidLoginAuthCode)
            {
                // The stored auth code was rejected, so it is cleared and saved; otherwise the
                // next doConnect would send it again.
                SettingsBL.StaticAccounts.SteamService_AuthrizationCode.Value = null;
                SettingsBL.StaticAccounts.SaveAsync();

                this.SteamModel.State = eSteamServiceState.InvalidAuthorization;
            }
            else
            {
                this.SteamModel.State = eSteamServiceState.Failed;
            }
        }

        /// <summary>
        /// Brings Buddies in line with the friend snapshot. It first adds every account not already
        /// present, then removes every buddy whose id is missing from the snapshot.
        /// </summary>
        private void handleFriendsListCallback(SteamFriends.FriendsListCallback i_response, List<SteamAccount> i_Accounts)
        {
            Dictionary<SteamID, SteamAccount> accountsIds = new Dictionary<SteamID, SteamAccount>();

            for (int i = 0; i < i_Accounts.Count; i++)
            {
                SteamAccount ba = i_Accounts[i];
                // Keyed by SteamID, which is parsed from the account id, so the second loop
                // compares ids and not account objects.
                accountsIds.Add(new SteamID(ba.AccountID), ba);
                if (!SteamModel.Buddies.ContainsItem(ba))
                {
                    LogVerbose("Added friend: {0}", ba.AccountID);
                    SteamModel.Buddies.Add(ba);
                }
                else
                {
                    LogVerbose("Did not add friend because it exists already. friend: {0}", ba.AccountID);
                }
            }

            // The index only moves forward when nothing is removed. Example: buddies A,B,C and
            // snapshot A,C give i=0 keep A, i=1 remove B, then C shifts to index 1 and is kept.
            for (int i = 0; i < SteamModel.Buddies.Count; )
            {
                if (!accountsIds.ContainsKey(new SteamID((SteamModel.Buddies[i] as SteamAccount).AccountID)))
                {
                    LogVerbose("Removed friend: {0}", (SteamModel.Buddies[i] as SteamAccount).AccountID);
                    SteamModel.Buddies.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
        }

        private void handlePersonaStateCallback(SteamFriends.PersonaStateCallback i_response, SteamAccount i_Account)
        {                                    
            SteamAccount personaAccount = i_Account; 
            // Looks up the buddy by the new snapshot's key; it is null for ids not in the list.
            SteamAccount existingAccount = SteamModel.Buddies[(string)personaAccount.Key] as SteamAccount;

            LogVerbose("Received persona: {0}, Name: {1}, Mood: {2}, Status: {3}. Mathcing {4}, {5}, {6}. Flags: {7} ",
                personaAccount.AccountID, 
                personaAccount.DisplayName,
                personaAccount.MoodText,
                personaAccount.OnlineStatus,
                existingAccount == null ? "null" : existingAccount.DisplayName,
                existingAccount == null ? "null" : existingAccount.MoodText,
                existingAccount == null ? "null" : existingAccount.OnlineStatus.ToString(), 
                i_response.StatusFlags);

            // A snapshot with an unknown name and an offline status carries nothing useful, so it
            // is dropped before any model change.
            if ("[unknown]".Equals(personaAccount.DisplayName) && personaAccount.OnlineStatus == eOnlineStatus.Offline)
            {
                return;
            }
            
            // The avatar hash is taken from the callback itself, since the snapshot built from
            // cached friend data does not set it.
            personaAccount.setAvatarHash(i_response.AvatarHash);

            // A persona update for the user's own id updates the logged-in user instead of a
            // buddy.
            if (personaAccount.AccountID == this.m_Steam.SteamUser.SteamID.ToString())
            {
                ((SteamAccount)Model.LoggedInUser).updateFromAccount(personaAccount);
                this.updateDisplayNameOfLoggedinUser();
            }
            else if (existingAccount != null)
            {
                // Decided before updateFromAccount changes the old values. The toast needs the old
                // name to be known, the new status to be Online or Playing, and more than 20
                // seconds since the last connection-status change; for example, a friend seen
                // online 5 seconds after logging in raises no toast.
                bool checkForOnlineToaster = !"[unknown]".Equals(existingAccount.DisplayName)
                        && (personaAccount.OnlineStatus == eOnlineStatus.Online || personaAccount.OnlineStatus == eOnlineStatus.Playing)
                        && DateTime.Now - this.SteamModel.LastConnectionStatusChangedTimeStamp > TimeSpan.FromSeconds(20);

                existingAccount.updateFromAccount(personaAccount);

                // Removing and then adding the same updated instance puts it back into Buddies.
                SteamModel.Buddies.Remove(existingAccount);
                SteamModel.Buddies.Add(existingAccount);

                if (checkForOnlineToaster)
                {
                    onNotification_FriendBecomesOnline(new AccountEventArgs { Account = existingAccount });
                }
            }
            else
            {
                LogVerbose("Received steam ID not in list. Friendship status: {0}",
                    personaAccount.BuddyStatus);
            }
        }

        /// <summary>
        /// Handles only ChatMsg entries from senders in Buddies. It reuses the chat room keyed by
        /// the sender id, or creates and registers a new one, then passes the message in as already
        /// read.
        /// </summary>
        private void handleFriendMsgCallback(SteamFriends.FriendMsgCallback i_response)
        {
            this.CheckSync();

            String from = i_response.Sender.ToString();

            LogVerbose("Received message '{0}' from {1} type {2}", i_response.Message, from, i_response.EntryType);

            // Other entry types, such as typing notices, are logged above and then ignored.
            if (i_response.EntryType != EChatEntryType.ChatMsg)
                return;

            // Messages from ids not in Buddies are dropped, so CreateChatRoom never gets a null
            // participant from here.
            if (SteamModel.Buddies[from] == null)
            {
                LogInfo("Received message from {0}, but user not in list", from);
                return;
            }

            IChatRoom chatRoom;
            // Rooms are looked up by the sender's SteamID string, the same form used as the
            // account id.
            if (!ChatRooms.TryGetValue(i_response.Sender.ToString(), out chatRoom))
            {
                BOCDictionary<IChattable> participants = new BOCDictionary<IChattable>();
                participants.Add(SteamModel.Buddies[from] as IChattable);

                chatRoom = CreateChatRoom(participants, true);
            }

            if( chatRoom != null )
            {
                IChatMessage message = new SteamChatMessage(SteamModel.Buddies[from] as SteamAccount, i_response.Message, chatRoom);
                // Incoming messages are marked ReceivedAndRead before the room handles them.
                message.Status = eChatMessageStatus.ReceivedAndRead;
                chatRoom.HandleMessageStatusChanged(message);
            }
        }

        private void handleLoginKeyMsgCallback()
        {
            // Runs when the login-key callback arrives, after logon, and sets the user's persona
            // to Online.
            m_Steam.SteamFriends.SetPersonaState(EPersonaState.Online);
        }

        /// <summary>
        /// Runs on the sync side with accounts built earlier on the async side. The first two
        /// checks drop callbacks that arrive after a disconnect has set m_Steam to null, or that
        /// belong to an older helper than the current one.
        /// </summary>
        private void handleCallback(CallbackMsg i_msg, List<SteamAccount> i_Accounts, SteamHelper i_Helper)
        {
            if (i_msg.IsType<SteamFriends.PersonaStateCallback>())
            {
                LogVerbose("Received call back '{0}'", i_msg.GetType().ToString());
            }
            else
            {
                LogVerbose("Received call back '{0}'", i_msg.GetType().ToString());
            }

            CheckSync();     

            if (this.m_Steam == null)
                return;

            // A reconnect can replace m_Steam while this helper's callbacks are still queued;
            // these callbacks must not change the new session's model.
            if (i_Helper != this.m_Steam)
            {
                LogInfo("Helper was changed during call back");
                return;
            }

            bool isValid = true;


            // Only the callback types below are handled; any other type passes through and leaves
            // isValid true.
            if (i_msg.IsType<SteamClient.ConnectedCallback>())
            {
                this.handleConnectCallback();
            }
            else if (i_msg.IsType<SteamUser.LoggedOnCallback>())
            {
                SteamUser.LoggedOnCallback response = (SteamUser.LoggedOnCallback)i_msg;
                this.handleLogOnCallback(response, i_Accounts.FirstOrDefault());
            }
            else if (i_msg.IsType<SteamFriends.FriendsListCallback>())
            {
                SteamFriends.FriendsListCallback response = (SteamFriends.FriendsListCallback)i_msg;
                this.handleFriendsListCallback(response, i_Accounts);
            }
            else if (i_msg.IsType<SteamFriends.PersonaStateCallback>())
            {
                SteamFriends.PersonaStateCallback response = (SteamFriends.PersonaStateCallback)i_msg;
                // The persona snapshot for this callback's FriendID is the only entry
                // getAccounts_NOMT builds for this type.
                this.handlePersonaStateCallback(response, i_Accounts[0]);
            }
            else if (i_msg.IsType<SteamFriends.FriendMsgCallback>())
            {
                SteamFriends.FriendMsgCallback response = (SteamFriends.FriendMsgCallback)i_msg;
                this.handleFriendMsgCallback(response);
            }
            else if (i_msg.IsType<SteamUser.LoginKeyCallback>())
            {
                this.handleLoginKeyMsgCallback();
            }           
            else if (i_msg.IsType<SteamUser.LoggedOffCallback>())
            {                
                LogInfo("Logged Off with result: {0}", ((SteamUser.LoggedOffCallback)i_msg).Result);
                // After log-off the helper gets no more callbacks, because isValid becomes false
                // and the handler is removed below.
                this.doDisconnect();
                isValid = false;
            }
            else if (i_msg.IsType<SteamClient.DisconnectedCallback>())
            {                
                LogInfo("Disconnected by callback");

                // If a logon failure has already set a failure state, that state is kept as both
                // the interim and the final state of the disconnect.
                if (this.SteamModel.State == eSteamServiceState.InvalidUsernameOrPassword 
                || this.SteamModel.State == eSteamServiceState.Failed
                || this.SteamModel.State == eSteamServiceState.InvalidAuthorization
                || this.SteamModel.State == eSteamServiceState.UsedFromOtherLocation)
                {
                    this.internalDisconnect_OMT(this.SteamModel.State, true);
                }
                else if ((this.SteamModel.State == eSteamServiceState.LoggedIn 
                || this.SteamModel.State == eSteamServiceState.LoggingIn)
                && this.SteamModel.ConnectionStatus != eCSConnectionStatus.Disconnecting)
                {
                    // Losing the connection while logging in or logged in, and not through a
                    // requested disconnect, ends in Error.
                    this.internalDisconnect_OMT(eSteamServiceState.Error, true);
                }
                else
                {
                    // In any other case, such as when already Disconnecting, an ordinary
                    // disconnect ending in Disconnected is queued.
                    this.doDisconnect();
                }
                
                isValid = false;
            }
            else if (i_msg.IsType<SteamClient.JobCallback<SteamUser.UpdateMachineAuthCallback>>())
            {
                LogInfo("MachineAuth by callback");

                var authResponse = (SteamClient.JobCallback<SteamUser.UpdateMachineAuthCallback>)i_msg;

                // The folder is created if needed, because File.WriteAllBytes does not create
                // missing folders.
                var sentryFolder = Path.Combine(SettingsManager.IxneviaAppDataFolder, k_SentryFileFolder);
                if (!Directory.Exists(sentryFolder))
                {
                    Directory.CreateDirectory(sentryFolder);
                }
                var sentryFile = Path.Combine(sentryFolder, k_SentryFileName);
                // Overwrites any older sentry file, so the next handleConnectCallback hashes these
                // bytes.
                File.WriteAllBytes(sentryFile, authResponse.Callback.Data);
                var hashBytes = CryptoHelper.SHAHash(authResponse.Callback.Data);

                // Confirms the write to the server with the job id, file details and a hash
                // computed from the same bytes just saved.
                m_Steam.SteamUser.SendMachineAuthResponse(new SteamUser.MachineAuthDetails
                {
                    JobID = authResponse.JobID,
                    FileName = authResponse.Callback.FileName,
                    BytesWritten = authResponse.Callback.BytesToWrite,
                    FileSize = authResponse.Callback.Data.Length,
                    Offset = authResponse.Callback.Offset,
                    Result = EResult.OK,
                    LastError = 0,
                    OneTimePassword = authResponse.Callback.OneTimePassword,
                    SentryFileHash = hashBytes
                });
            }

            // After a log-off or disconnect the handler is removed, so further MessageReceived
            // events from this helper do not start new batches.
            if( !isValid )
            {
                m_Steam.MessageReceived -= m_Steam_MessageReceived;
            }
        }

        /// <summary>
        /// Builds the account snapshots a callback needs, reading the helper's caches on the async
        /// side. For other callback types, and for any part after an exception (which is logged),
        /// the list stays empty or partly filled.
        /// </summary>
        private static List<SteamAccount> getAccounts_NOMT(SteamService i_Service, SteamHelper i_Helper, CallbackMsg i_Msg)
        {
            i_Service.m_Actions.CheckAsync();

            List<SteamAccount> accounts = new List<SteamAccount>();
            try
            {
                // For a logon, only the user's own account is built, and only when the helper
                // already has a SteamID.
                if (i_Msg.IsType<SteamUser.LoggedOnCallback>())
                {
                    if (i_Helper.SteamUser.SteamID != null)
                    {
                        accounts.Add(steamFriendToAccount_NOMT(i_Service, i_Helper, i_Helper.SteamUser.SteamID));
                    }
                }
                else if (i_Msg.IsType<SteamFriends.PersonaStateCallback>())
                {
                    accounts.Add(steamFriendToAccount_NOMT(i_Service, i_Helper, ((SteamFriends.PersonaStateCallback)i_Msg).FriendID));
                }
                else if (i_Msg.IsType<SteamFriends.FriendsListCallback>())
                {

                    int friendCount = i_Helper.SteamFriends.GetFriendCount();
                    for (int i = 0; i < friendCount; i++)
                    {
                        SteamID id = i_Helper.SteamFriends.GetFriendByIndex(i);

                        // The user's own id is skipped, so it never lands in Buddies.
                        if (id == i_Helper.SteamUser.SteamID)
                            continue;

                        SteamAccount account = steamFriendToAccount_NOMT(i_Service, i_Helper, id);

                        // The snapshot is built before the relationship check, but only entries
                        // with relationship Friend are kept; pending or ignored ones are left out.
                        if (i_Helper.SteamFriends.GetFriendRelationship(id) == EFriendRelationship.Friend)
                        {
                            accounts.Add(account);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "Failed to get accounts");                
            }

            return accounts;
        }

        /// <summary>
        /// Reached from MessageReceived. It drains every waiting callback and queues one sync
        /// handleCallback per message, in arrival order.
        /// </summary>
        private void getAndHandleSingleCallbackBatch()
        {
            this.m_Actions.CheckAsync();
            LogVerbose("Hanlding callback batch");

            SteamHelper helper = this.m_Steam;
            // The helper is read once into a local, so a disconnect that nulls m_Steam during the
            // loop does not affect this batch, and handleCallback can spot it as stale.
            if (helper == null)
            {
                LogInfo("Helper is null. Not waiting for callback");
                return;
            }

            // GetCallback(true) takes each message off SteamKit2's queue as it is read, so the
            // loop ends when no callbacks are left.
            CallbackMsg msg = helper.SteamClient.GetCallback(true);

            while (msg != null)
            {
                List<SteamAccount> accounts = getAccounts_NOMT(this, helper, msg);
                // msg is declared outside the loop and reassigned each pass, so the lambda needs a
                // copy made per pass; without it, queued handlers could see a later message or
                // null.
                CallbackMsg msgCopy = msg;
                m_Actions.RegisterSyncAction(() => handleCallback(msgCopy, accounts, helper));

                msg = helper.SteamClient.GetCallback(true);
                // Waits 30 ms after each queued message, before the next pass.
                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Starts a connection with the given credentials and auth code. If m_Steam is null it
        /// first creates a helper and queues its initialisation, then queues the LoggingIn state
        /// and the connect step; logon itself follows the Connected callback.
        /// </summary>
        private void authorizeSteamAccountAsync(String i_Username, String i_DecyptedPassword, String i_AuthorizationCode)
        {
            // A disconnect is still running, so the same call is queued again; it keeps being
            // queued until the status leaves Disconnecting.
            if (this.SteamModel.ConnectionStatus == eCSConnectionStatus.Disconnecting)
            {
                m_Actions.RegisterSyncAction(() => authorizeSteamAccountAsync(i_Username, i_DecyptedPassword, i_AuthorizationCode));
                return;
            }

            // A fresh helper is created only when the previous one was cleared; the handler is
            // attached first, so callbacks from the coming connect start batches.
            if (m_Steam == null)
            {
                m_Steam = new SteamHelper();
                m_Steam.MessageReceived += m_Steam_MessageReceived;

                m_Actions.RegisterAction(preInitialize, initialize, postInitialize);
            }
            
            // Set right away, not inside the queued steps, so the logon sent in
            // handleConnectCallback uses the latest code.
            m_Steam.AuthCode = i_AuthorizationCode;
            m_Actions.RegisterAction(() =>
            {
                this.SteamModel.State = eSteamServiceState.LoggingIn;
            },


            () =>
            {
                m_Steam.AlternateLogon = false;
                m_Steam.UserName = i_Username;
                m_Steam.Password = i_DecyptedPassword;

                // A connect failure is reported back through the sync side, which leads to a
                // disconnect with the Error state.
                if (!m_Steam.Connect())
                {
                    m_Actions.RegisterSyncAction(() => { this.errorOccurred(new Exception("Failed to connect to steam")); });                    
                }
            });
        }

        /// <summary>
        /// Raised by the helper when callbacks are ready; each event drains one batch.
        /// </summary>
        private void m_Steam_MessageReceived(object sender, EventArgs e)
        {
            getAndHandleSingleCallbackBatch();
        }

        /// <summary>
        /// After the base class handles the connection, the auth code that worked is saved, so a
        /// later doConnect can reuse it.
        /// </summary>
        protected override void successfullConnection()
        {
            base.successfullConnection();

            IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticAccounts.SteamService_AuthrizationCode.Value = m_Steam.AuthCode;                 
            IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticAccounts.SaveAsync();
        }

        /// <summary>
        /// Public entry for retrying with a code the user entered. It stores the login and password
        /// for the base class on the sync side, then starts the connect.
        /// </summary>
        public void AuthorizeSteamAccount(String i_Login, String i_Password, String i_AuthorizationCode)
        {

            this.m_Actions.RegisterSyncAction(() =>
                {
                    temporarilyStoreCredentials(i_Login, i_Password, null);

                    this.authorizeSteamAccountAsync(i_Login, i_Password, i_AuthorizationCode);
                });
        }

        #region Properties

        public SteamModel SteamModel
        {
            get { return this.Model as SteamModel; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets State back to Connected without disconnecting.
        /// </summary>
        public void RequestBackToLogin()
        {
            this.CheckSync();
            this.SteamModel.State = eSteamServiceState.Connected;
        }

        /// <summary>
        /// Creates the model and queue with m_Steam null. It queues a background scan so that
        /// IsSteamRunning starts true when a Steam client is already running.
        /// </summary>
        public SteamService(ISynchronizationContext i_SyncContext)
        {
            Flags = eAccountServiceFlags.StoreCredentials | eAccountServiceFlags.SupportMood;
            // The queue is named after the class; the sync-side, async-side and staged actions all
            // go through it.
            m_Actions = new ActionQueue(i_SyncContext, typeof(SteamService).Name, false);

            // Any exception the queue's dispatcher does not handle leads through errorOccurred to
            // a disconnect with the Error state.
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) =>
                {
                    this.errorOccurred(args.Exception);
                };
            
            Model = new SteamModel(this);
            m_Steam = null;

            m_Actions.RegisterAsyncAction(() =>
                {

                    if (isSteamRunning() ) 
                    {
                        m_Actions.RegisterSyncAction(() =>
                            {
                                this.IsSteamRunning = true;
                            });
                    }
                });
        }

        /// <summary>
        /// Must be called before process events reach this service; ForceDisconnect_ForAppClose
        /// removes the same two handlers.
        /// </summary>
        public void InitSteamService()
        {
            LoginSession.Instance.ProcessManager.ProcessStateChanged +=
                new ProcessStateChanged(ProcessManager_ProcessStateChanged);

            LoginSession.Instance.ProcessManager.DecideUnknownProcess +=
                new DecideUnknownProcess(ProcessManager_DecideUnknownProcess);
        }


        #region AdaptersOwnedMethods

        /// <summary>
        /// Keeps the Steam-process and Steam-game sets up to date. A started steam.exe marks Steam
        /// running, and a started process flagged earlier counts as a running Steam game. When any
        /// process quits, its path leaves both sets.
        /// </summary>
        void ProcessManager_ProcessStateChanged(OWProcessInfo i_ProcessInfo, eProcessStateValue i_ProcessState)
        {
            CheckSync();

            if (i_ProcessState == eProcessStateValue.Entered)
            {
                string name = Path.GetFileName(i_ProcessInfo.Name);
                // Compares only the file name, lowercased, so for example a path ending in
                // STEAM.EXE also matches.
                if (k_SteamProcessName.Equals(name.ToLower()))
                    addSteamProcess(i_ProcessInfo.Name);

                // Only processes that the games manager flagged earlier, through
                // ShouldTrackPossibleSteamGame_ShouldBeCalledByGamesManagerOnly, are counted here.
                if (m_ProcessedAsSteamGames.ContainsKey(i_ProcessInfo.Name))
                {
                    if (!m_SteamGamesRunning.ContainsKey(i_ProcessInfo.Name))
                    {
                        LogInfo("Adding a possible steam game: {0}", i_ProcessInfo.Name);
                        m_SteamGamesRunning.Add(i_ProcessInfo.Name, null);
                    }

                    this.checkSteamGameRunningList();
                }
            }
            else if (i_ProcessState == eProcessStateValue.Quit)
            {                                
                // Called for every quitting process; removing a path that is not in a set changes
                // nothing, but both counts are checked again.
                this.removeSteamProcess(i_ProcessInfo.Name);
                this.removePossibleSteamGame(i_ProcessInfo.Name);
            }

            
        }

        /// <summary>
        /// Asks the process manager to track steam.exe, with the name compared case-insensitively,
        /// and to ignore any other unknown process.
        /// </summary>
        eProcessUsageValue ProcessManager_DecideUnknownProcess(OWProcessInfo i_ProcessInfo)
        {
            CheckSync();
            string name = Path.GetFileName(i_ProcessInfo.Name);

            if (string.Equals(k_SteamProcessName, name, StringComparison.OrdinalIgnoreCase))
            {
                return eProcessUsageValue.Track;
            }

            return eProcessUsageValue.NoUsage;
        }

        /// <summary>
        /// Removes the path if present; once no Steam processes are left, IsSteamRunning goes
        /// false.
        /// </summary>
        private void removeSteamProcess(string i_ProcessName)
        {
            CheckSync();
            if (m_SteamProcessesRunning.ContainsKey(i_ProcessName))
            {
                LogVerbose("Removing steam process: {0}", i_ProcessName);
                m_SteamProcessesRunning.Remove(i_ProcessName);
            }

            // Checked even when the path was not in the set, so an empty set always ends with
            // IsSteamRunning false.
            if (m_SteamProcessesRunning.Count == 0)
            {
                this.IsSteamRunning = false;
            }
        }

        /// <summary>
        /// Adding a path already present does nothing, but IsSteamRunning is still set true.
        /// </summary>
        private void addSteamProcess(string i_ProcessName)
        {
            CheckSync();
            LogVerbose("Adding steam process: {0}", i_ProcessName);
            if (!m_SteamProcessesRunning.ContainsKey(i_ProcessName))
                m_SteamProcessesRunning.Add(i_ProcessName, null);
            
            this.IsSteamRunning = true;
        }

        /// <summary>
        /// Scans every process in the system by short process name (no extension), lowercased, so
        /// it also finds clients started before tracking began.
        /// </summary>
        private bool isSteamRunning()
        {
            foreach (Process process in Process.GetProcesses())
            {
                if (k_SteamShortProcessName.Equals(process.ProcessName.ToLower()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The object parameter is ignored; when no Steam process is found, IsSteamRunning is
        /// cleared on the sync side.
        /// </summary>
        private void checkSteamIsRunning(Object state)
        {
            if (!isSteamRunning())
            {
                m_Actions.RegisterSyncAction(() =>
                {
                    this.IsSteamRunning = false;
                });                
            }            
        }

        private bool m_IsSteamRunning = false;

        /// <summary>
        /// Both the getter and the setter check the sync context; the change event fires only when
        /// the value actually changes.
        /// </summary>
        public bool IsSteamRunning
        {
            get
            {
                CheckSync();
                return m_IsSteamRunning;
            }

            private set
            {
                CheckSync();
                if (m_IsSteamRunning != value)
                {
                    LogInfo("Changing IsSteamRunning state to {0}", value);
                    m_IsSteamRunning = value;
                    this.onIsSteamRunningChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler<EventArgs> IsSteamRunningChanged;

        private void onIsSteamRunningChanged(EventArgs i_Args)
        {
            CheckSync();
            if (this.IsSteamRunningChanged != null)
            {
                this.IsSteamRunningChanged(this, i_Args);
            }
        }

        private bool m_IsSteamGameRunning = false;

        public bool IsSteamGameRunning
        {
            get
            {
                CheckSync();
                return m_IsSteamGameRunning;
            }

            // Setting this to true also queues a disconnect, so the network session ends while a
            // Steam client or Steam game is running.
            private set
            {
                CheckSync();
                if (m_IsSteamGameRunning != value)
                {
                    LogInfo("Changing IsSteamGameRunning state to {0}", value);
                    m_IsSteamGameRunning = value;
                    this.onIsSteamGameRunningChanged(EventArgs.Empty);
                    if( m_IsSteamGameRunning )
                    {
                        this.doDisconnect();
                    }
                }
            }
        }

        public event EventHandler<EventArgs> IsSteamGameRunningChanged;

        private void onIsSteamGameRunningChanged(EventArgs i_Args)
        {
            this.CheckSync();
            if (IsSteamGameRunningChanged != null)
            {
                IsSteamGameRunningChanged(this, i_Args);
            }
        }

        /// <summary>
        /// Recomputes IsSteamGameRunning from the set size; the setter only acts when the value
        /// changes.
        /// </summary>
        private void checkSteamGameRunningList()
        {
            this.CheckSync();
            bool isSteamGameRunning = (m_SteamGamesRunning.Count != 0);
            this.IsSteamGameRunning = isSteamGameRunning;
        }

        /// <summary>
        /// Decides from match scores whether a process is a Steam game. An empty map gives false,
        /// and a single match uses its IsSteamGame flag. Otherwise every entry sharing the highest
        /// score must be a Steam game: {A:7 Steam, B:3 other} gives true, but {A:5 Steam, B:5
        /// other} gives 2 top entries against 1 Steam entry, so false.
        /// </summary>
        private static bool isPossibleSteamGame(Dictionary<GameInfo, int> i_GamesFound)
        {
            if (i_GamesFound.Count == 0)
                return false;

            if (i_GamesFound.Count == 1)
                return i_GamesFound.First().Key.IsSteamGame;

            int bestScore = i_GamesFound.Max(scorePair => scorePair.Value);
            IEnumerable<KeyValuePair<GameInfo, int>> bestScores = i_GamesFound.Where(scorePair => scorePair.Value == bestScore);
            IEnumerable<KeyValuePair<GameInfo, int>> bestSteamScores = bestScores.Where(scorePair => scorePair.Key.IsSteamGame);

            return bestScores.Count() == bestSteamScores.Count();
        }

        private void removePossibleSteamGame(string i_ProcessName)
        {
            this.CheckSync();
            if (m_SteamGamesRunning.ContainsKey(i_ProcessName))
            {
                LogInfo("Removing steam possible game: {0}", i_ProcessName);
                m_SteamGamesRunning.Remove(i_ProcessName);
            }

            this.checkSteamGameRunningList();
        }


        /// <summary>
        /// Called by the games manager for a detected process. It returns the Steam-game verdict
        /// and remembers flagged paths, so a later Entered event for that path counts as a running
        /// Steam game.
        /// </summary>
        public bool ShouldTrackPossibleSteamGame_ShouldBeCalledByGamesManagerOnly(Dictionary<GameInfo, Int32> i_GamesFound, String i_ProcessName)
        {
            this.CheckSync();
            LogVerbose("Should track possible steam game: {0}", i_ProcessName);
            bool isSteamGame = isPossibleSteamGame(i_GamesFound);

            if (isSteamGame && !m_ProcessedAsSteamGames.ContainsKey(i_ProcessName))
            {
                LogInfo("Processed aspossible steam game: {0}", i_ProcessName);
                m_ProcessedAsSteamGames.Add(i_ProcessName, null);
            }

            return isSteamGame;
        }

        #endregion

        /// <summary>
        /// Removes both process-manager handlers and disconnects the client directly, without
        /// queueing, and leaves the model unchanged. Removal works because new delegates to the
        /// same method on the same instance compare equal.
        /// </summary>
        public void ForceDisconnect_ForAppClose()
        {
            LoginSession.Instance.ProcessManager.ProcessStateChanged -=
                new ProcessStateChanged(ProcessManager_ProcessStateChanged);

            LoginSession.Instance.ProcessManager.DecideUnknownProcess -=
                new DecideUnknownProcess(ProcessManager_DecideUnknownProcess);


            if (m_Steam != null)
            {
                LogInfo("Force close");
                m_Steam.SteamClient.Disconnect();
            }
        }

        /// <summary>
        /// Sets Disconnecting at once, then queues three steps. The first clears the saved auth
        /// code, the logged-in user and Buddies, and sets an interim State. The second disconnects
        /// the client, logging any failure. The last removes the handler, sets m_Steam to null,
        /// applies the final state and sets Disconnected.
        /// </summary>
        private void internalDisconnect_OMT(eSteamServiceState i_FinalState, bool i_IsFinalStateAlsoInitial = false)
        {
            CheckSync();

            LogInfo("Internal disconnect with final state {0} and using final as initial: {1}", i_FinalState, i_IsFinalStateAlsoInitial);

            // Set before queueing, so authorizeSteamAccountAsync and the DisconnectedCallback
            // branch see Disconnecting while the steps are still pending.
            this.SteamModel.ConnectionStatus = eCSConnectionStatus.Disconnecting;

            m_Actions.RegisterAction(() => 
            {
                IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticAccounts.SteamService_AuthrizationCode.Value = null;
                IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticAccounts.SaveAsync();
                this.SteamModel.internalSetLoggedInUser(null);
                Model.ConnectionStatus = eCSConnectionStatus.Disconnecting;
                this.SteamModel.Buddies.Clear();

                // The interim state is the final state only when asked; otherwise it shows
                // Unauthorized until the last step runs.
                if (i_IsFinalStateAlsoInitial)
                    this.SteamModel.State = i_FinalState;
                else
                    this.SteamModel.State = eSteamServiceState.Unauthorized;
            },

            () =>
            {
                // Disconnect failures are only logged, so the last step still runs and the service
                // still reaches Disconnected.
                try
                {
                    if (m_Steam != null)
                    {
                        m_Steam.SteamClient.Disconnect();
                    }
                }
                catch (Exception e)
                {
                    s_Logger.HandleCatch(e);
                }
            },

            () => 
            {
                // The handler is removed before m_Steam is set to null, so callbacks of the old
                // helper start no new batches.
                if (m_Steam != null)
                {
                    m_Steam.MessageReceived -= m_Steam_MessageReceived;
                }
                
                m_Steam = null;

                this.SteamModel.State = i_FinalState;

                this.SteamModel.ConnectionStatus = eCSConnectionStatus.Disconnected;
            }, true);
        }

        /// <summary>
        /// An empty password ends here without any connect. Otherwise the sync side checks for a
        /// running Steam client: without one it connects with the saved auth code, and with one it
        /// marks a Steam game as running.
        /// </summary>
        protected override void doConnect(Dictionary<String, String> i_Credentials)
        {
            String username = this.UsernameFromCredentials(i_Credentials);
            String password = this.PasswordFromCredentials(i_Credentials);

            if (String.IsNullOrEmpty(password))
                return;
            else
            {
                m_Actions.RegisterSyncAction(() =>
                {
                    if (!isSteamRunning())
                    {
                        this.IsSteamGameRunning = false;
                        authorizeSteamAccountAsync(username, password, IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticAccounts.SteamService_AuthrizationCode.Value);
                    }
                    else
                    {
                        // Setting IsSteamGameRunning to true queues a doDisconnect through its
                        // setter, so no connection is made while the Steam client runs.
                        this.IsSteamGameRunning = true;
                    }
                });
            }
        }

        /// <summary>
        /// Always ends in Disconnected; the disconnect runs as a queued sync action.
        /// </summary>
        protected override void doDisconnect()
        {
            this.m_Actions.RegisterSyncAction(() =>
            {
                this.internalDisconnect_OMT(eSteamServiceState.Disconnected);
            });
        }

        protected override CommonUtils.SharedFramework.SettingsProperty<String> getPasswordSettings()
        {
            return IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticAccounts.Credentials_SteamEncyptedPassword;
        }

        #region Communication

        /// <summary>
        /// Run as the first, middle and last parts of one RegisterAction, so State moves from
        /// Connecting to Connected around the helper's Initialize call.
        /// </summary>
        private void preInitialize()
        {
            this.SteamModel.State = eSteamServiceState.Connecting;
        }

        private void initialize()
        {
            Boolean webmode = true;
            this.m_Steam.Initialize(webmode);
        }

        private void postInitialize()
        {
            this.SteamModel.State = eSteamServiceState.Connected;
        }

        /// <summary>
        /// The send runs on the async side using m_Steam as it is when the action runs, not as it
        /// was when queued.
        /// </summary>
        internal void sendMessage(SteamID i_Target, String i_Content)
        {
            this.m_Actions.RegisterAsyncAction(() =>
                {
                    LogVerbose("Sending message '{0}' to {1}", i_Content, i_Target.ToString());
                    this.m_Steam.SteamFriends.SendChatMessage(i_Target, EChatEntryType.ChatMsg, i_Content);
                });
        }

        /// <summary>
        /// Downloads the image in the middle step of a RegisterAction and loads it into the avatar
        /// in the last step.
        /// </summary>
        internal void downloadAvatar(SteamID i_SteamID, String i_AvatarHash, IAvatar i_Avatar)
        {
            // Small images are used for every account except the logged-in user.
            Boolean isSmall = Model.LoggedInUser.AccountID != i_SteamID.ToString();

            // The list carries the downloaded bitmap from the download step to the loading step.
            List<Bitmap> bitMaps = new List<Bitmap>();
            this.m_Actions.RegisterAction(null, () => 
                {
                    bitMaps.Add(SteamHelper.DownloadAvatar(i_AvatarHash, isSmall));                    
                }, () =>
                    {
                        // A failed download that added null is skipped; a loaded bitmap is
                        // disposed right after LoadFromBitmap.
                        if (bitMaps.Count > 0 && bitMaps[0] != null)
                        {
                            i_Avatar.LoadFromBitmap(bitMaps[0]);
                            bitMaps[0].Dispose();
                        }                
                    }, false);
        }

        #endregion

        /// <summary>
        /// Only one-to-one rooms exist; any other participant count returns null and adds nothing
        /// to ChatRooms.
        /// </summary>
        public override IChatRoom CreateChatRoom(BOCDictionary<IChattable> i_Participants, Boolean i_AddToChatRoomsList)
        {
            this.CheckSync();

            if (i_Participants.Count != 1)
                return null;

            IChatRoom chatRoom = new SteamChatRoom(this, i_Participants);

            if (i_AddToChatRoomsList)
            {
                ChatRooms.Add(chatRoom);
            }

            return chatRoom;
        }

        public override IChatMessage CreateChatMessage(string i_Message, IChatRoom i_ChatRoom, IChattable i_Buddy, eTypingState i_TypingState)
        {
            return new SteamChatMessage(i_Buddy as SteamAccount, i_Message, i_ChatRoom) { TypingState = i_TypingState };
        }

        public override void PopulateBuddiesAsync(AsyncCallback i_AsyncCallback)
        {
            // The friends list arrives on its own after logon (FriendsListCallback).
        }

        /// <summary>
        /// Looks the id up in Buddies; it must be called on the sync side.
        /// </summary>
        public override ICSAccount GetAccount(string i_AccountID)
        {
            CheckSync();
            return Buddies[i_AccountID];
        }

        /// <summary>
        /// Only raises the handled-request notification; the same happens in DenyBuddy, and neither
        /// sends anything to Steam.
        /// </summary>
        public override void AuthorizeBuddy(ICSAccount i_Account)
        {
            CheckSync();
            onNotification_FriendRequestHandeledEvent(new AccountEventArgs() { Account = i_Account });
        }

        public override void DenyBuddy(ICSAccount i_Account)
        {
            CheckSync();
            onNotification_FriendRequestHandeledEvent(new AccountEventArgs() { Account = i_Account });
        }
        #endregion
    }
}
