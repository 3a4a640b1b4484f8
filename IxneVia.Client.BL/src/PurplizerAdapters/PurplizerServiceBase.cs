/*
 * Adapts a line-based command protocol to a buddy-list and chat account service for one network.
 * Commands go out as "Action ..." lines through a PurplizerIOService, each tagged with a State
 * string. Replies and notifications come back as events, are filtered by network ID (notifications
 * also by the expected username) and are replayed as sync actions on the ActionQueue, where
 * CheckSync applies. A login runs doConnect, then authorizeAccountAsync, then a SignedOn
 * notification, then purplizerSignedIn_cb, which marks the model connected and requests the buddy
 * list. Requested, reported, timed-out and process-stopped disconnects all end in
 * internalDisconnect_OMT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Synchronization;

using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Utils;
using System.ComponentModel;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.BL.Interfaces.Enums;


namespace IxneVia.Client.BL.PurplizerAdapters
{
    /// <summary>
    /// General purpose base class for purplizer services
    /// </summary>
    public abstract class PurplizerServiceBase : BuddiesAndChatServiceBase
    {
        /// <summary>
        /// One logger is shared by every instance and subclass, so its entries don't say which
        /// network they came from unless the message text adds it.
        /// </summary>
        private static IxneVia.Client.CommonUtils.Logging.ILogger s_Logger = IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger(false);
        
        /// <summary>
        /// Key that separates this service's traffic from other traffic on the I/O service. Replies
        /// must carry it in their "Network" parameter and notifications in NetworkID. Every command
        /// sends it as network=.
        /// </summary>
        private string m_PurplizerNetworkID;
        internal string PurplizerNetworkUsernameSuffix;

        private PurplizerIOService m_PurplizerService;
        /// <summary>
        /// Counter behind PurplizerActionIndex; it starts at 0, so the first State tag this
        /// instance builds ends in "-0".
        /// </summary>
        private int m_PurplizerActionIndex = 0;
        /// <summary>
        /// Created lazily by doConnect with a 120-second interval. purplizerSignedIn_cb stops it.
        /// If it fires first, loginTimeoutTimerTick disconnects with AuthenticationFailed.
        /// </summary>
        private ExtendedTimer m_LoginTimeoutTimer;

        /// <summary>
        /// Lowercased login name, suffix included, set just before the connect command is written.
        /// Until then it is null, and PurplizerService_NotificationDataReceived ignores every
        /// notification.
        /// </summary>
        private string m_ExpectedUsername;
        /// <summary>
        /// Records the host that authorizeAccountAsync appended to the connect command, when
        /// GetAdditionalConnectionDetailsBlocking supplied one.
        /// </summary>
        private string m_ExpectedHost;

        /// <summary>
        /// Used by CreateChatRoom. purplizerMessageReceived_cb reaches it when a message arrives
        /// from a buddy that has no room yet.
        /// </summary>
        protected abstract PurplizerChatRoomBase CreateNewChatRoom(BOCDictionary<IChattable> i_Participants);

        /// <summary>
        /// Factory for every account this class builds: the logged-in user at sign-in, buddies from
        /// the list reply or an Added notification, and senders of friend requests.
        /// </summary>
        protected abstract PurplizerAccountBase CreateNewPurplizerAccount(string i_AccountID);

        /// <summary>
        /// Called once, by the constructor; the PurplizerServiceModel property depends on the
        /// result deriving from PurplizerServiceModelBase.
        /// </summary>
        protected abstract PurplizerServiceModelBase CreateNewPurplizerServiceModel();

        public PurplizerServiceBase(ISynchronizationContext i_SyncContext, PurplizerIOService i_PurplizerService, string i_NetworkID) :
            this(i_SyncContext, i_PurplizerService, i_NetworkID, null)
        {
        }

        /// <summary>
        /// Wiring order: service flags, then the action queue, then the I/O and process-state
        /// subscriptions, then the authorization-waiting collection, and the model last. Handlers
        /// that arrive later rely on all of these existing.
        /// </summary>
        public PurplizerServiceBase(ISynchronizationContext i_SyncContext, PurplizerIOService i_PurplizerService, string i_NetworkID, string i_PurplizerNetworkUsernameSuffix)
        {
            Flags = IxneVia.BL.Interfaces.Enums.eAccountServiceFlags.ViewBuddies | IxneVia.BL.Interfaces.Enums.eAccountServiceFlags.ChatRooms;
            m_PurplizerNetworkID = i_NetworkID;
            PurplizerNetworkUsernameSuffix = i_PurplizerNetworkUsernameSuffix;

            // The queue is named after the concrete subclass. Exceptions it cannot handle on its
            // dispatcher thread are passed to errorOccurred, which only logs them.
            m_Actions = new ActionQueue(i_SyncContext, this.GetType().Name, true);
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) => errorOccurred(args.Exception);

            m_PurplizerService = i_PurplizerService;
            m_PurplizerService.ReplyDataReceived += PurplizerService_ReplyDataReceived;
            m_PurplizerService.NotificationDataReceived += PurplizerService_NotificationDataReceived;
            // Watches the external process itself. If it stops or can't be found,
            // PurplizerModel_StateChanged tears the session down even though no DisconnectReason
            // notification arrived.
            m_PurplizerService.PurplizerModel.StateChanged += new EventHandler(PurplizerModel_StateChanged);

            m_BuddiesWaitingForMyAuthorization = new BOCDictionary<ICSAccount>();
            Model = CreateNewPurplizerServiceModel();
        }

        /// <summary>
        /// Removal works even though new EventHandler instances are built here, because delegates
        /// with the same target and method compare equal for -=.
        /// </summary>
        ~PurplizerServiceBase()
        {
            m_PurplizerService.ReplyDataReceived -= PurplizerService_ReplyDataReceived;
            m_PurplizerService.NotificationDataReceived -= PurplizerService_NotificationDataReceived;
            m_PurplizerService.PurplizerModel.StateChanged -= new EventHandler(PurplizerModel_StateChanged);
        }

        /// <summary>
        /// Acts only when the process state is NotRunning or NotFound and the account is Connected
        /// or Connecting. Example: if the process exits while the account is already NotConnected,
        /// nothing happens. The call runs directly on the thread that raised StateChanged, not
        /// through m_Actions.
        /// </summary>
        void PurplizerModel_StateChanged(object sender, EventArgs e)
        {
            if ((m_PurplizerService.PurplizerModel.State == ePurplizerServiceProceeState.NotRunning) || (m_PurplizerService.PurplizerModel.State == ePurplizerServiceProceeState.NotFound))
            {
                if ((Model.ConnectionStatus == IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.Connected) ||
                    (Model.ConnectionStatus == IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.Connecting))
                {
                    internalDisconnect_OMT(IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.Error);
                }
            }
        }

        /// <summary>
        /// Accepts a notification only when its network matches and its username matches the
        /// expected one, ignoring case. Example: m_ExpectedUsername "alice@x" matches an incoming
        /// "Alice@X" because only the incoming name is lowercased here; the stored one is already
        /// lowercased at login. Unknown NotificationID or NotificationAction values fall through
        /// and are ignored.
        /// </summary>
        void PurplizerService_NotificationDataReceived(object sender, PurplizerNotificationDataEventArgs e)
        {
            if ((!string.IsNullOrEmpty(e.NetworkID)) && e.NetworkID.Equals(m_PurplizerNetworkID) && 
                (!string.IsNullOrEmpty(m_ExpectedUsername)) && (!string.IsNullOrEmpty(e.ExpectedUsername)) && e.ExpectedUsername.ToLower().Equals(m_ExpectedUsername))
            {
                // The whole dispatch is deferred onto the queue, so every *_cb below runs in the
                // sync context that their CheckSync calls require, in arrival order.
                m_Actions.RegisterSyncAction(() =>
                {
                    if ((e.PurplizerNotificationData.NotificationID.Equals("NotifyAccount")))
                    {
                        if (e.PurplizerNotificationData.NotificationAction.Equals("SignedOn"))
                        {
                            // Required parameters are read with the indexer directly. Only
                            // IconPath, StatusLine and Authorized are guarded by ContainsKey,
                            // because those may be absent.
                            string purplizerAccountId = e.PurplizerNotificationData.PurplizerData.Params["Account"].Data;
                            string displayName = e.PurplizerNotificationData.PurplizerData.Params["DisplayName"].Data;
                            string onlineStatus = e.PurplizerNotificationData.PurplizerData.Params["OnlineStatus"].Data;
                            // An empty icon means no avatar; purplizerSignedIn_cb sets the avatar
                            // path only for a non-empty value.
                            string icon = String.Empty;
                            if (e.PurplizerNotificationData.PurplizerData.Params.ContainsKey("IconPath"))
                            {
                                icon = e.PurplizerNotificationData.PurplizerData.Params["IconPath"].Data;
                            }

                            IxneVia.BL.Interfaces.Enums.eOnlineStatus OnlineStatus = PurplizerIOService.ParseOnlineStatus(onlineStatus);

                            purplizerSignedIn_cb(purplizerAccountId, displayName, OnlineStatus, icon);
                        }
                        else if (e.PurplizerNotificationData.NotificationAction.Equals("SignedOff"))
                        {
                            string purplizerAccountId = e.PurplizerNotificationData.PurplizerData.Params["Account"].Data;

                            purplizerSignedOff_cb(purplizerAccountId);
                        }
                        else if (e.PurplizerNotificationData.NotificationAction.Equals("DisconnectReason"))
                        {
                            // The numeric reason is parsed into eDisconnectError. The free text is
                            // kept too, because purplizerDisconnectReason_cb checks its prefix for
                            // the protocol-mismatch case.
                            string accountID = e.PurplizerNotificationData.PurplizerData.Params["Account"].Data;
                            eDisconnectError reasonID = PurplizerIOService.ParseDisconnectReason(e.PurplizerNotificationData.PurplizerData.Params["ReasonID"].Data);
                            string reason = e.PurplizerNotificationData.PurplizerData.Params["DisconnectReason"].Data;

                            if (reason.ToLower().Equals("invalid xmpp id"))
                            {
                                //In some cases, the login process succeeds, but then it immediately drops around 2 seconds after.
                                //In that case, the disconnect reason given is InvalidXmppId instead of InvalidUsername
                                //since we can't really know whether username failed or password failed,
                                //just to be on the super safe side, let's just show a message that the supplied username is invalid
                                reasonID = eDisconnectError.InvalidUsername;
                            }
                            purplizerDisconnectReason_cb(accountID, reasonID, reason);
                        }
                        else if (e.PurplizerNotificationData.NotificationAction.Equals("MessageReceived"))
                        {
                            string accountID = e.PurplizerNotificationData.PurplizerData.Params["Account"].Data;
                            string senderAccountID = e.PurplizerNotificationData.PurplizerData.Params["Sender"].Data;
                            string htmlMessage = e.PurplizerNotificationData.PurplizerData.Params["Message"].Data;

                            purplizerMessageReceived_cb(accountID, senderAccountID, htmlMessage);
                        }
                        else if (e.PurplizerNotificationData.NotificationAction.Equals("FriendRequest"))
                        {
                            // A friend request names the requester in "Sender", not "Account", and
                            // that value becomes the new pending account's ID.
                            string accountID = e.PurplizerNotificationData.PurplizerData.Params["Sender"].Data;
                            string alias = e.PurplizerNotificationData.PurplizerData.Params["Alias"].Data;
                            string askMessage = e.PurplizerNotificationData.PurplizerData.Params["AskMessage"].Data;

                            purplizerBuddyFriendRequest_cb(accountID, alias, askMessage);
                        }
                    }
                    else if ((e.PurplizerNotificationData.NotificationID.Equals("NotifyBuddy")))
                    {
                        if (e.PurplizerNotificationData.NotificationAction.Equals("ChangedOnlineStatus"))
                        {
                            string buddyAccountID = e.PurplizerNotificationData.PurplizerData.Params["Buddy"].Data;
                            string prevStatus = e.PurplizerNotificationData.PurplizerData.Params["PreviousOnlineStatus"].Data;
                            IxneVia.BL.Interfaces.Enums.eOnlineStatus prevOnlineStatus = PurplizerIOService.ParseOnlineStatus(prevStatus);
                            string newstatus = e.PurplizerNotificationData.PurplizerData.Params["OnlineStatus"].Data;
                            IxneVia.BL.Interfaces.Enums.eOnlineStatus newOnlineStatus = PurplizerIOService.ParseOnlineStatus(newstatus);
                            // Defaults to "NA" when absent, which buddyStatusChangedCallback_cb
                            // treats as no new status line, so a missing value never erases the
                            // buddy's current mood text.
                            string statusLine = "NA";
                            if (e.PurplizerNotificationData.PurplizerData.Params.ContainsKey("StatusLine"))
                            {
                                statusLine = e.PurplizerNotificationData.PurplizerData.Params["StatusLine"].Data;
                            }

                            buddyStatusChangedCallback_cb(buddyAccountID, prevOnlineStatus, newOnlineStatus, statusLine);
                        }
                        else if (e.PurplizerNotificationData.NotificationAction.Equals("Added"))
                        {
                            string buddyAccountID = e.PurplizerNotificationData.PurplizerData.Params["Buddy"].Data;
                            string buddyAlias = e.PurplizerNotificationData.PurplizerData.Params["Alias"].Data;

                            string buddyOnlineStatus = e.PurplizerNotificationData.PurplizerData.Params["OnlineStatus"].Data;
                            IxneVia.BL.Interfaces.Enums.eOnlineStatus onlineStatus = PurplizerIOService.ParseOnlineStatus(buddyOnlineStatus);
                            // Here the default is an empty string. purplizerBuddyAdded_cb skips it
                            // through its IsNullOrEmpty check, so it has the same effect as "NA".
                            string statusLine = "";
                            if (e.PurplizerNotificationData.PurplizerData.Params.ContainsKey("StatusLine"))
                            {
                                statusLine = e.PurplizerNotificationData.PurplizerData.Params["StatusLine"].Data;
                            }
                            // Only the value "no", in any case, marks the new buddy as pending
                            // authorization; an absent parameter leaves this empty and the buddy
                            // authorized.
                            string isAuthorization = "";
                            if (e.PurplizerNotificationData.PurplizerData.Params.ContainsKey("Authorized"))
                            {
                                isAuthorization = e.PurplizerNotificationData.PurplizerData.Params["Authorized"].Data;
                            }

                            purplizerBuddyAdded_cb(buddyAccountID, buddyAlias, onlineStatus, statusLine, isAuthorization);
                        }
                        else if (e.PurplizerNotificationData.NotificationAction.Equals("TypingState"))
                        {
                            string accountID = e.PurplizerNotificationData.PurplizerData.Params["Account"].Data;
                            string buddyAccountID = e.PurplizerNotificationData.PurplizerData.Params["Buddy"].Data;
                            string typingState = e.PurplizerNotificationData.PurplizerData.Params["TypingState"].Data;

                            purplizerBuddyTypingStateChanged_cb(accountID, buddyAccountID, typingState);
                        }
                        else if (e.PurplizerNotificationData.NotificationAction.Equals("ChangedStatusLine"))
                        {
                            string buddyAccountID = e.PurplizerNotificationData.PurplizerData.Params["Buddy"].Data;
                            string statusLine = e.PurplizerNotificationData.PurplizerData.Params["StatusLine"].Data;

                            purplizerBuddyStatusLineChanged_cb(buddyAccountID, statusLine);
                        }
                        else if (e.PurplizerNotificationData.NotificationAction.Equals("ChangedIcon"))
                        {
                            string buddyAccountID = e.PurplizerNotificationData.PurplizerData.Params["Buddy"].Data;
                            string iconPath = e.PurplizerNotificationData.PurplizerData.Params["IconPath"].Data;

                            purplizerIconChanged_cb(buddyAccountID, iconPath);
                        }
                        else if (e.PurplizerNotificationData.NotificationAction.Equals("ChangedAlias"))
                        {
                            string buddyAccountID = e.PurplizerNotificationData.PurplizerData.Params["Buddy"].Data;
                            string alias = e.PurplizerNotificationData.PurplizerData.Params["Alias"].Data;

                            purplizerAliasChanged_cb(buddyAccountID, alias);
                        }
                    }
                });                
            }
        }

        /// <summary>
        /// Handles replies to commands this class sent. A reply is accepted only if its Params
        /// include a Network equal to this service's and its State starts with ServiceName, which
        /// matches tags such as ServiceName + "-Account-Buddies-3" built from PurplizerActionIndex.
        /// It then branches on the action kind embedded in the tag.
        /// </summary>
        void PurplizerService_ReplyDataReceived(object sender, PurplizerReplyDataEventArgs e)
        {
            m_Actions.RegisterSyncAction(() =>
                {
                    s_Logger.LogVerbose("ReplyDataReceived: " + e.PurplizerReplyData.State);

                    if ((e.PurplizerReplyData.PurplizerData.Params != null) && (e.PurplizerReplyData.PurplizerData.Params.ContainsKey("Network"))
                        && (e.PurplizerReplyData.PurplizerData.Params["Network"].Data.Equals(m_PurplizerNetworkID))
                        && (e.PurplizerReplyData.State.StartsWith(ServiceName)))
                    {
                        if (e.PurplizerReplyData.State.Contains("Account-Buddies")) //This is reply from reading the buddy list
                        {
                            try
                            {
                                // Starts as an empty array, so a missing or null BuddyList is
                                // treated the same as an empty one instead of failing.
                                PurplizerDataNode[] buddiesData = new PurplizerDataNode[0];
                                if ((e.PurplizerReplyData.PurplizerData.Params.ContainsKey("BuddyList")) && (e.PurplizerReplyData.PurplizerData.Params["BuddyList"].ListPurplizerDataNode != null))
                                {
                                    buddiesData = e.PurplizerReplyData.PurplizerData.Params["BuddyList"].ListPurplizerDataNode;
                                }

                                // An empty list, or one whose first node has no Buddy, is reported
                                // as received right away. With zero nodes the loop below never
                                // runs, so this is the only place the event fires. With a
                                // non-empty list whose first node lacks Buddy, the loop still runs
                                // and fires the event again after its last node.
                                if ((buddiesData.Length == 0) || (buddiesData[0].Params == null) || (!(buddiesData[0].Params.ContainsKey("Buddy"))))
                                {
                                    this.BuddyListRceived = true;
                                    onBuddyListReceived();
                                }

                                // Dispatcher.CurrentDispatcher returns the dispatcher of the
                                // thread running this sync action, so the Invoke calls below come
                                // back to the thread on which fillBuddyList's CheckSync passes.
                                var UIDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                                // Buddies are added one per Invoke from an async action, with a 5
                                // ms pause between them, so the sync thread is not held for the
                                // whole list. For example, 200 buddies take at least one second to
                                // load. Because Invoke blocks, the i read inside each lambda is
                                // still the current iteration's value.
                                this.Actions.RegisterAsyncAction(() =>
                                {
                                    for (int i = 0; i < buddiesData.Length; i++)
                                    {
                                        System.Threading.Thread.Sleep(5);
                                        //We can also beginInvoke to free up the action queue thread while we send the request to the UI thread
                                        UIDispatcher.Invoke(new System.Action(() =>
                                        {
                                            fillBuddyList(buddiesData, i);
                                            // With 3 buddies the lambdas run for i = 0, 1 and 2;
                                            // only at i == 2 are the flag and
                                            // BuddyListReceivedChanged raised, after every account
                                            // has been added.
                                            if (i == buddiesData.Length - 1)
                                            {
                                                //we set BuddyListRceived to true after the last buddy entered the list so others can rely on a full buddy list when this property is true
                                                this.BuddyListRceived = true;
                                                onBuddyListReceived();
                                            }
                                        }));
                                    }

                                    // BeginInvoke queues the extra-info fetch without waiting.
                                    // Because every buddy Invoke above has already completed, the
                                    // hook sees the full Buddies collection.
                                    UIDispatcher.BeginInvoke(new Action(() => { FetchAdditionalInfoOnBuddiesAsync(this.Buddies); }));
                                }, true);
                            }
                            catch (Exception ex)
                            {
                                s_Logger.HandleCatch(ex, "Unable to parse buddy list", false);
                            }
                        }
                        else if ((e.PurplizerReplyData.State.Contains("Account-Buddy")) || (e.PurplizerReplyData.State.Contains("Action-BuddyAvatar")))
                        {
                            // A reply starting with this error is treated as "no avatar". The
                            // return leaves only this queued lambda; later replies are unaffected.
                            if (e.PurplizerReplyData.Reply.StartsWith("Error Buddy-50"))
                            {
                                s_Logger.LogInfo("Requested buddy does not contain avatar - Action state: " + e.PurplizerReplyData.State);
                                return;
                            }
                            // Replies for buddies not in Buddies are dropped, which includes any
                            // buddy removed between the request and the reply.
                            string buddyAccountId = e.PurplizerReplyData.PurplizerData.Params["Buddy"].Data;
                            ICSAccount acc = GetAccount(buddyAccountId);
                            if (acc != null)
                            {
                                string avatarPurplizerPath = e.PurplizerReplyData.PurplizerData.Params["AvatarPath"].Data;
                                (acc as PurplizerAccountBase).SetAvatarPath_OMT(avatarPurplizerPath);
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Adds the buddy at i_Index, built from its Buddy, Alias, OnlineStatus and StatusLine
        /// parameters. An account that already exists is left untouched, so a repeated list reply
        /// does not overwrite live status updates. An "NA" status or status line is skipped. An
        /// out-of-range index or null array only logs, and only when Buddies is still empty.
        /// </summary>
        private void fillBuddyList(PurplizerDataNode[] i_BuddiesData, int i_Index)
        {
            CheckSync();

            if ((i_BuddiesData != null) && (i_Index < i_BuddiesData.Length))
            {
                PurplizerDataNode buddyData = i_BuddiesData[i_Index];

                if (buddyData.Params.ContainsKey("Buddy"))
                {
                    PurplizerAccountBase buddyAccount = (PurplizerAccountBase)GetAccount(buddyData.Params["Buddy"].Data);
                    if (buddyAccount == null)
                    {
                        buddyAccount = CreateNewPurplizerAccount(buddyData.Params["Buddy"].Data);

                        if (buddyData.Params.ContainsKey("Alias"))
                        {
                            buddyAccount.DisplayName = buddyData.Params["Alias"].Data;
                        }

                        if (buddyData.Params.ContainsKey("OnlineStatus"))
                        {
                            string OnlineStatus = buddyData.Params["OnlineStatus"].Data;
                            if (OnlineStatus != "NA")
                            {
                                IxneVia.BL.Interfaces.Enums.eOnlineStatus myStatus = PurplizerIOService.ParseOnlineStatus(OnlineStatus);
                                buddyAccount.SetOnlineStatus_OMT(myStatus);
                            }
                        }

                        if (buddyData.Params.ContainsKey("StatusLine"))
                        {
                            string statusLine = buddyData.Params["StatusLine"].Data;
                            if(statusLine!="NA")
                            {
                                buddyAccount.MoodText = statusLine;
                                // The server reports an unauthorized buddy through its status
                                // line, so the text "not authorized", in any case, also sets
                                // PendingAuthorization. buddyStatusChangedCallback_cb and
                                // purplizerBuddyAdded_cb later clear that text.
                                if (buddyAccount.MoodText.ToLower().Equals("not authorized"))
                                {
                                    buddyAccount.PendingAuthorization = true;
                                }
                            }
                        }

                        if (!this.Buddies.Contains(buddyAccount))
                        {
                            this.Buddies.Add(buddyAccount);
                        }
                    }
                }
            }
            else
            {
                if (this.Buddies.Count == 0)
                {
                    s_Logger.LogInfo("Empty buddy list received from purplizer");
                }
            }
        }

        /// <summary>
        /// Order matters here. The login timer is stopped first, so the 120-second timeout can't
        /// disconnect a successful login. The logged-in user is set before PopulateBuddiesAsync,
        /// which reads its AccountID. The model is marked Connected before SetMoodText, which does
        /// nothing unless Model.IsConnected.
        /// </summary>
        private void purplizerSignedIn_cb(string i_AccountID, string i_DisplayName, IxneVia.BL.Interfaces.Enums.eOnlineStatus i_OnlineStatus, string i_Avatar)
        {
            CheckSync();
            s_Logger.LogVerbose("Callback: SignedIn");
            s_Logger.LogVerbose("Signed in to the purplizer network " + m_PurplizerNetworkID + " as " + i_AccountID);

            if (m_LoginTimeoutTimer != null)
            {
                m_LoginTimeoutTimer.Stop();
            }

            PurplizerAccountBase myAccount = CreateNewPurplizerAccount(i_AccountID);

            // Example: with suffix "@x", a display name "bob@x" becomes "bob". A name without the
            // suffix is kept as is.
            if ((!string.IsNullOrEmpty(PurplizerNetworkUsernameSuffix) && (i_DisplayName.EndsWith(PurplizerNetworkUsernameSuffix))))
            {
                i_DisplayName = i_DisplayName.Substring(0, i_DisplayName.Length - PurplizerNetworkUsernameSuffix.Length);
            }

            myAccount.DisplayName = i_DisplayName;
            myAccount.SetOnlineStatus_OMT(i_OnlineStatus);

            string savedStatusLine = string.Empty;

            // The logged-in user is set before ConnectionStatus changes, so anything reacting to
            // the status change already finds the user in the model.
            PurplizerServiceModel.internalSetLoggedInUser(myAccount);
            Model.ConnectionStatus = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.Connected;
            (Model.LoggedInUser as PurplizerAccountBase).OnlineStatusChanged();
            if (!string.IsNullOrEmpty(i_Avatar))
            {
                (Model.LoggedInUser as PurplizerAccountBase).SetAvatarPath_OMT(i_Avatar);
            }

            FetchAdditionalInfoOnAccountAsync(myAccount);

            successfullConnection();

            // Sends the buddy-list command only. The list arrives later as an Account-Buddies
            // reply handled in PurplizerService_ReplyDataReceived.
            PopulateBuddiesAsync(null);
            PurplizerServiceModel.State = IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.Connected;

            // A successful sign-in takes this service off the reconnect list, which
            // purplizerDisconnectReason_cb fills for unknown disconnect reasons.
            LoginSession.Instance.PurplizerService.RemoveIMFromReconnectList(this);

            // The mood text is restored from the saved settings value rather than from the server.
            // Through SetMoodText it gets the promotion suffix when isSetToPromoteIxnevia allows
            // it, and it is saved back.
            if (supportsMoodText())
            {
                //read the saved status
                savedStatusLine = AccountServiceManager.GetIMServiceStatusLine(this.ServiceName);                
                SetMoodText(savedStatusLine);
            }

            //In case there's a game currently played, publish it in the status line
            if (LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame() != null)
            {
                LoginSession.Instance.AccountServiceManager.PublishPlayingGameInMoodTexts(LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame());
            }
        }

        /// <summary>
        /// Only logs; clearing state on sign-off is left to the DisconnectReason notification,
        /// doDisconnect or the process-state handler.
        /// </summary>
        private void purplizerSignedOff_cb(string i_AccountID)
        {
            CheckSync();
            s_Logger.LogVerbose("Callback: SignedOff");
            s_Logger.LogVerbose("Signed out from purplizer network: " + m_PurplizerNetworkID);
        }

        /// <summary>
        /// Maps a disconnect reason to a target service state and a reconnect policy. For a reason
        /// text starting with the protocol-mismatch phrase, a SignIn is also queued as a sync
        /// action instead of being run inside this callback.
        /// </summary>
        private void purplizerDisconnectReason_cb(string i_AccountID, eDisconnectError i_ReasonID, string i_DisconnectReason)
        {
            CheckSync();

            s_Logger.LogVerbose("Callback: DisconnectReason: " + i_ReasonID + " Description: " + i_DisconnectReason);
            string search = "Protocol version mismatch, needs to be";
            if (i_DisconnectReason.StartsWith(search))
            {
                s_Logger.LogInfo("'Protocol version mismatch, needs to be...' Resigning in after version number has been updated in purplizer settings");

                m_Actions.RegisterSyncAction(() =>
                {
                    SignIn();
                });
            }

            // InvalidUsername and AuthenticationFailed end in AuthenticationFailed.
            // EncryptionError and LoggedInOnOtherMachine end in Error. All four remove the service
            // from automatic reconnection. Only Unknown and unlisted reasons add it to the
            // reconnect list, for example a dropped connection reported without a specific reason.
            switch (i_ReasonID)
            {
                case eDisconnectError.InvalidUsername:
                    internalDisconnect_OMT(IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.AuthenticationFailed);
                    LoginSession.Instance.PurplizerService.RemoveIMFromReconnectList(this);
                    break;
                case eDisconnectError.AuthenticationFailed:
                    internalDisconnect_OMT(IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.AuthenticationFailed);
                    LoginSession.Instance.PurplizerService.RemoveIMFromReconnectList(this);
                    break;
                case eDisconnectError.EncryptionError:
                    internalDisconnect_OMT(IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.Error);
                    LoginSession.Instance.PurplizerService.RemoveIMFromReconnectList(this);
                    break;
                case eDisconnectError.LoggedInOnOtherMachine:
                    internalDisconnect_OMT(IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.Error);
                    LoginSession.Instance.PurplizerService.RemoveIMFromReconnectList(this);
                    break;
                case eDisconnectError.Unknown:
                default:
                    internalDisconnect_OMT(IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.Error);
                    LoginSession.Instance.PurplizerService.AddIMToReconnectList(this);
                    break;
            }

            s_Logger.LogInfo("Signed out from purplizer network: " + m_PurplizerNetworkID + ", Reason: " + i_DisconnectReason);
        }

        /// <summary>
        /// Applied only when the notification is for the logged-in account and a chat room already
        /// exists under the buddy's AccountID. Typing never opens a room by itself.
        /// </summary>
        private void purplizerBuddyTypingStateChanged_cb(string i_Account, string i_Buddy, string i_TypingState)
        {
            if ((PurplizerServiceModel.LoggedInUser != null) && (PurplizerServiceModel.LoggedInUser.AccountID.Equals(i_Account)))
            {
                ICSAccount buddyAccount = GetAccount(i_Buddy);
                IChatRoom chatRoom;
                if ((buddyAccount != null) && (ChatRooms.TryGetValue(buddyAccount.AccountID, out chatRoom)))
                {
                    // "Typing" maps to Typing and every other string maps to Typed, so the
                    // NotTyping initial value is always overwritten.
                    eTypingState typingState = eTypingState.NotTyping;
                    if (i_TypingState.Equals("Typing"))
                    {
                        typingState = eTypingState.Typing;
                    }
                    else
                    {
                        typingState = eTypingState.Typed;
                    }

                    chatRoom.HandleTypingStateChanged(typingState, buddyAccount as IChattable);
                }
            }
        }

        /// <summary>
        /// A message is shown only if it is addressed to the logged-in account, comes from a known
        /// buddy, and is non-empty after cleanup. The cleanup order is: emoticon alt-text
        /// extraction, tag stripping with entity decoding, then removal of brace-enclosed key/value
        /// fragments. Example: "Hi&lt;br/&gt;{\"k\":1}" becomes "Hi".
        /// </summary>
        private void purplizerMessageReceived_cb(string i_Account, string i_SenderAccountID, string i_HTMLMessage)
        {
            if ((PurplizerServiceModel.LoggedInUser != null) && (PurplizerServiceModel.LoggedInUser.AccountID.Equals(i_Account)))
            {
                ICSAccount sender = GetAccount(i_SenderAccountID);
                if (sender != null)
                {
                    i_HTMLMessage = parseEnjinEmoticons(i_HTMLMessage);
                    var messageContent = parseHTMLTags(i_HTMLMessage);
                    messageContent = parseOutJSON(messageContent);
                    if (!string.IsNullOrEmpty(messageContent))
                    {
                        IChatRoom chatRoom;
                        // Chat rooms are looked up by the sender's AccountID. A message from a
                        // buddy with no room creates and registers one, so later messages and
                        // typing notifications reach the same room.
                        if (!ChatRooms.TryGetValue(sender.AccountID, out chatRoom))
                        {
                            var initialParticipants = new BOCDictionary<IChattable>() { (sender as IChattable) };

                            if (initialParticipants.Count > 0)
                            {
                                chatRoom = CreateChatRoom(initialParticipants, true);
                            }
                        }

                        // chatRoom stays null only when no room existed and none was created, in
                        // which case the message is dropped.
                        if (chatRoom != null)
                        {
                            IChatMessage receivedMessage = new PurplizerChatMessageBase(messageContent, chatRoom, sender as IChattable);
                            receivedMessage.Status = IxneVia.BL.Interfaces.Enums.eChatMessageStatus.Received;

                            chatRoom.HandleMessageStatusChanged(receivedMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates a buddy's status, never the logged-in user's. Any status change also clears a
        /// pending-authorization mark, and its "not authorized" text, since the server now reports
        /// a real status. The status line is HTML-decoded before being stored, unless it is one of
        /// the placeholder values noted below.
        /// </summary>
        private void buddyStatusChangedCallback_cb(string i_BuddyUsername, IxneVia.BL.Interfaces.Enums.eOnlineStatus i_OldStatus, IxneVia.BL.Interfaces.Enums.eOnlineStatus i_NewStatus, string i_StatusLine)
        {
            CheckSync();
            s_Logger.LogVerbose("Callback: Buddy Status Changed");

            //It is important to note that the parameter i_StatusLine turns up as 'NA' or 'Replaced by new connection' sometimes
            ICSAccount acc = GetAccount(i_BuddyUsername);
            if (acc != null)
            {
                if (!acc.Equals(Model.LoggedInUser))
                {
                    PurplizerAccountBase buddyAccount = (PurplizerAccountBase)acc;

                    if (buddyAccount.PendingAuthorization)
                    {
                        buddyAccount.PendingAuthorization = false;
                        if (buddyAccount.MoodText.ToLower() == "not authorized")
                        {
                            buddyAccount.MoodText = "";
                        }
                    }

                    if (!string.IsNullOrEmpty(i_StatusLine) && i_StatusLine != "NA" && i_StatusLine != "Replaced by new connection")
                    {
                        acc.MoodText = HttpUtility.HtmlDecode(i_StatusLine);
                    }

                    buddyAccount.SetOnlineStatus_OMT(i_NewStatus);
                    FetchAdditionalInfoOnAccountAsync(acc);

                    // The account is removed and then re-added to the model's Buddies after its
                    // fields change.
                    PurplizerServiceModel.Buddies.Remove(acc);
                    PurplizerServiceModel.Buddies.Add(acc);

                    AccountEventArgs accountEventArgs = new AccountEventArgs() { Account = acc };

                    //Nasty hack to prevent the sound playing many times when first logging in to an all offline account,
                    //since all buddies will go from 'Logged out' to 'Offline which is a sound worthy event
                    if ((acc.OnlineStatus == IxneVia.BL.Interfaces.Enums.eOnlineStatus.Available) || (acc.OnlineStatus == IxneVia.BL.Interfaces.Enums.eOnlineStatus.AvailableMobile))
                    {
                        // Within 20 seconds of the last connection-status change,
                        // FriendBecomesOnline is not raised. Example: connected at 10:00:00, a
                        // buddy becomes Available at 10:00:05, and 5 s is not over 20 s, so only
                        // FriendStatusChanged fires; at 10:00:30 both would fire.
                        if (DateTime.Now - (Model as PurplizerServiceModelBase).LastConnectionStatusChangedTimeStamp > TimeSpan.FromSeconds(20))
                        {
                            onNotification_FriendBecomesOnline(accountEventArgs);
                        }
                    }
                    onNotification_FriendStatusChanged(accountEventArgs);
                }
            }
        }

        /// <summary>
        /// Creates the account only if the buddy is unknown. For a known account it only clears a
        /// "not authorized" mood text and leaves PendingAuthorization as it is. A new account is
        /// pending if its status line says "not authorized" or its Authorized parameter is "no".
        /// </summary>
        private void purplizerBuddyAdded_cb(string i_BuddyUsername, string i_BuddyAlias, IxneVia.BL.Interfaces.Enums.eOnlineStatus i_OnlineStatus, string i_StatusLine, string i_IsAuthorization)
        {
            PurplizerAccountBase acc = (PurplizerAccountBase)GetAccount(i_BuddyUsername);
            if (acc == null)
            {
                PurplizerAccountBase buddyAccount = CreateNewPurplizerAccount(i_BuddyUsername);

                if ((!string.IsNullOrEmpty(PurplizerNetworkUsernameSuffix) && (i_BuddyAlias.EndsWith(PurplizerNetworkUsernameSuffix))))
                {
                    i_BuddyAlias = i_BuddyAlias.Substring(0, i_BuddyAlias.Length - PurplizerNetworkUsernameSuffix.Length);
                }

                buddyAccount.DisplayName = i_BuddyAlias;
                buddyAccount.SetOnlineStatus_OMT(i_OnlineStatus);

                if (!string.IsNullOrEmpty(i_StatusLine) && i_StatusLine != "NA" && i_StatusLine != "Replaced by new connection")
                {
                    buddyAccount.MoodText = i_StatusLine;
                    if (buddyAccount.MoodText.ToLower().Equals("not authorized"))
                    {
                        buddyAccount.PendingAuthorization = true;
                    }
                }

                if (!string.IsNullOrEmpty(i_IsAuthorization) && i_IsAuthorization.ToLower().Equals("no"))
                {
                    buddyAccount.PendingAuthorization = true;
                }

                FetchAdditionalInfoOnAccountAsync(buddyAccount);
                // Contains is given the newly created object, so whether it matches a waiting
                // entry depends on how BOCDictionary compares accounts. The check runs only after
                // the full list has been received.
                if (BuddyListRceived && BuddiesWaitingForMyAuthorization != null && BuddiesWaitingForMyAuthorization.Contains(buddyAccount))
                {
                    BuddiesWaitingForMyAuthorization.Remove(buddyAccount);
                    onNotification_FriendRequestHandeledEvent(new AccountEventArgs() { Account = buddyAccount });
                }
                this.Buddies.Add(buddyAccount);
            }
            else
            {
                if (acc.MoodText.ToLower() == "not authorized")
                {
                    acc.MoodText = "";
                }
            }
        }

        /// <summary>
        /// Only other users' lines are applied. The else branch logs the "logged in user" message,
        /// but it is also reached when the buddy is unknown or the status line is null.
        /// </summary>
        private void purplizerBuddyStatusLineChanged_cb(string i_BuddyUsername, string i_StatusLine)
        {
            CheckSync();
            s_Logger.LogVerbose("Callback: Buddy Status line changed");
            ICSAccount acc = GetAccount(i_BuddyUsername);
            if (acc != null && !acc.Equals(Model.LoggedInUser) && i_StatusLine != null)
            {
                StatusLineChange(acc, i_StatusLine);

                PurplizerServiceModel.Buddies.Remove(acc);
                PurplizerServiceModel.Buddies.Add(acc);
            }
            else
            {
                s_Logger.LogInfo("\n\nLogged in user status line changed to: " + i_StatusLine);
            }
        }

        /// <summary>
        /// Virtual so subclasses can interpret status lines differently. "NA" is compared after
        /// HTML decoding but "Replaced by new connection" is compared on the raw text.
        /// FetchAdditionalInfoOnAccountAsync runs even when the line is skipped.
        /// </summary>
        protected virtual void StatusLineChange(ICSAccount i_BuddyAccount, string i_StatusLine)
        {
            string statusLine = HttpUtility.HtmlDecode(i_StatusLine);
            statusLine = statusLine.Replace("&apos;", "'");
            if(statusLine!="NA" && i_StatusLine != "Replaced by new connection")
            {
                i_BuddyAccount.MoodText = statusLine;
            }
            FetchAdditionalInfoOnAccountAsync(i_BuddyAccount);
        }

        /// <summary>
        /// Skipped entirely when there is no logged-in user with an AccountID. A change to the
        /// logged-in user's own icon is only logged, and buddies not in Buddies are ignored.
        /// </summary>
        private void purplizerIconChanged_cb(string i_BuddyUsername, string iconPath)
        {
            CheckSync();
            s_Logger.LogVerbose("Callback: Buddy Icon changed for: " + i_BuddyUsername + " path: " + iconPath);

            if (PurplizerServiceModel != null && PurplizerServiceModel.LoggedInUser != null && !String.IsNullOrEmpty(PurplizerServiceModel.LoggedInUser.AccountID))
            {
                if (!PurplizerServiceModel.LoggedInUser.AccountID.Equals(i_BuddyUsername))
                {
                    ICSAccount buddyAccount = GetAccount(i_BuddyUsername);
                    if (buddyAccount != null)
                    {
                        (buddyAccount as PurplizerAccountBase).SetAvatarPath_OMT(iconPath);
                    }
                }
                else
                {
                    s_Logger.LogInfo("Logged in user icon changed? " + iconPath);
                }
            }
            else
            {
                s_Logger.LogInfo("purplizerIconChanged_cb - but logged in user apparently null.");
            }
        }

        /// <summary>
        /// The alias is stored exactly as received, with no suffix stripping, unlike the Added and
        /// SignedOn paths.
        /// </summary>
        private void purplizerAliasChanged_cb(string i_BuddyUsername, string i_Alias)
        {
            CheckSync();

            s_Logger.LogVerbose("Callback: Buddy Alias changed");
            ICSAccount buddyAccount = GetAccount(i_BuddyUsername);
            if (buddyAccount != null)
            {
                (buddyAccount as PurplizerAccountBase).DisplayName = i_Alias;
            }
        }

        /// <summary>
        /// Acts when the requester is unknown or is a buddy still pending authorization. A pending
        /// buddy is taken out of Buddies and replaced by a fresh account in
        /// BuddiesWaitingForMyAuthorization. The display name comes from the username with the
        /// suffix stripped. FriendRequest is raised only when the account was not already waiting,
        /// so a repeated request notification does not notify twice.
        /// </summary>
        private void purplizerBuddyFriendRequest_cb(string i_BuddyUsername, string i_Alias, string i_AskMessage, IxneVia.BL.Interfaces.Enums.eOnlineStatus i_OnlineStatus = IxneVia.BL.Interfaces.Enums.eOnlineStatus.Online)
        {
            PurplizerAccountBase acc = (PurplizerAccountBase)GetAccount(i_BuddyUsername);
            if (acc == null || (acc != null && acc.PendingAuthorization))
            {
                if (acc != null && acc.PendingAuthorization)
                {
                    //this account is probably in the list of friends that oddly require authorization even though 'all users can add'
                    //moving it to the 'waiting for authorization list because it is waiting for authorization...
                    Buddies.Remove(acc);
                }

                PurplizerAccountBase buddyAccount = CreateNewPurplizerAccount(i_BuddyUsername);
                if ((!string.IsNullOrEmpty(PurplizerNetworkUsernameSuffix) && (i_BuddyUsername.EndsWith(PurplizerNetworkUsernameSuffix))))
                {
                    i_BuddyUsername = i_BuddyUsername.Substring(0, i_BuddyUsername.Length - PurplizerNetworkUsernameSuffix.Length);
                }
                buddyAccount.DisplayName = i_BuddyUsername;
                buddyAccount.SetOnlineStatus_OMT(i_OnlineStatus);

                if (!BuddiesWaitingForMyAuthorization.Contains(buddyAccount))
                {
                    BuddiesWaitingForMyAuthorization.Add(buddyAccount);
                    FetchAdditionalInfoOnAccountAsync(buddyAccount);
                    onNotification_FriendRequestEvent(new AccountEventArgs() { Account = buddyAccount });
                }
            }
        }

        /// <summary>
        /// When the still entity-encoded message starts with the checked image prefix, the whole
        /// message is replaced by the text between alt=&amp;quot; and the next &amp;quot;. Example:
        /// "...alt=&amp;quot;:)&amp;quot; /&amp;gt;" yields ":)". Any other message is returned
        /// unchanged, and an exception logs and returns the input.
        /// </summary>
        private string parseEnjinEmoticons(string i_HTMLMessage)
        {
            string parsedString = i_HTMLMessage;
            try
            {
                string startParse = "alt=&quot;";

                //Code contains enjin images
                if (parsedString.StartsWith("&lt;img src=&quot;http://resources.guild-hosting.net"))
                {
                    int start = parsedString.IndexOf(startParse) + startParse.Length;
                    if (start != -1)
                    {
                        int end = parsedString.IndexOf("&quot;", start);
                        if (end != -1)
                        {
                            parsedString = parsedString.Substring(start, end - start);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "Unable to parse enjin emoticons", false);
            }
            return parsedString;
        }

        /// <summary>
        /// Removes brace groups whose first part is a quoted key followed by a colon and whose
        /// whole body contains no spaces. Example: "hello {\"k\":\"v\"}" becomes "hello", while
        /// "{\"k\": 1}" is kept because of its space. The result is trimmed.
        /// </summary>
        private string parseOutJSON(string i_HTMLMessage)
        {
            string parsedString = i_HTMLMessage;
            parsedString = System.Text.RegularExpressions.Regex.Replace(parsedString, "{\"[^ ]*\":[^ ]*}", "").Trim();

            return parsedString;
        }

        /// <summary>
        /// First turns "&lt;br /&gt;", "&lt;br/&gt;" and "&lt;br&gt;" (any case) into newlines,
        /// then deletes every "&lt;...&gt;" span, and only then decodes entities. Example:
        /// "Hi&lt;BR/&gt;&lt;b&gt;there&lt;/b&gt;" becomes "Hi\nthere". An unmatched "&lt;" ends
        /// the stripping and leaves the rest as is. Because decoding comes last,
        /// "&amp;lt;b&amp;gt;" survives as visible "&lt;b&gt;".
        /// </summary>
        private string parseHTMLTags(string i_HTMLMessage)
        {
            string parsedString = i_HTMLMessage;

            int start = 0;
            int end = 0;

            System.Text.RegularExpressions.Regex br = new System.Text.RegularExpressions.Regex("<br />", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            parsedString = br.Replace(parsedString, "\n");

            br = new System.Text.RegularExpressions.Regex("<br/>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            parsedString = br.Replace(parsedString, "\n");


            br = new System.Text.RegularExpressions.Regex("<br>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            parsedString = br.Replace(parsedString, "\n");

            
            while ((start = parsedString.IndexOf('<')) != -1)
            {
                end = parsedString.IndexOf('>', start);
                if (end == -1)
                {
                    break;
                }

                parsedString = parsedString.Remove(start, ((end - start) + 1));
            }

            parsedString = HttpUtility.HtmlDecode(parsedString);
            // HtmlDecode is followed by an explicit "&apos;" replacement, so that entity is also
            // turned into an apostrophe.
            parsedString = parsedString.Replace("&apos;", "'");
            return parsedString;
        }


        /// <summary>
        /// A null or empty password makes this return without doing anything: the state is
        /// unchanged and no timer starts. Otherwise the timer is created once, reused, and
        /// restarted for a fresh 120-second window on every attempt, before the connect command is
        /// built on the queue.
        /// </summary>
        protected override void doConnect(Dictionary<string, string> i_Credentials)
        {
            string username = UsernameFromCredentials(i_Credentials);
            string password = PasswordFromCredentials(i_Credentials);
            if (!string.IsNullOrEmpty(password))
            {
                m_Actions.RegisterSyncAction(() =>
                    {
                        if (m_LoginTimeoutTimer == null)
                        {
                            m_LoginTimeoutTimer = new ExtendedTimer();
                            m_LoginTimeoutTimer.IntervalMilli = 120000;
                            m_LoginTimeoutTimer.OnTimer = loginTimeoutTimerTick;
                        }

                        m_LoginTimeoutTimer.StartIn(120000);
                        authorizeAccountAsync(username, password);
                    });
                
            }
        }

        private void authorizeAccountAsync(string i_Username, string i_DecyptedPassword)
        {
            CheckSync();
            PurplizerServiceModel.State = IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.Connecting;
            Model.ConnectionStatus = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.Connecting;
            i_Username = i_Username.Replace(" ", "");
            if (!string.IsNullOrEmpty(PurplizerNetworkUsernameSuffix))
            {
                i_Username += PurplizerNetworkUsernameSuffix;
            }

            // Hash password is needed only for services that get the password hashed.
            //  Otherwise, the pasword is acting as sercret.
            // This flag true -> need to send the hashed value to the purplizer. Else use plain password
            if ((this.Flags & IxneVia.BL.Interfaces.Enums.eAccountServiceFlags.HashPassword) ==
                IxneVia.BL.Interfaces.Enums.eAccountServiceFlags.HashPassword)
            {
                i_DecyptedPassword = IxneVia.Client.CommonUtils.SharedFramework.Utils.MD5HashUTF8(i_DecyptedPassword);
            }

            string reply = ServiceName + "-Account-Connect-" + PurplizerActionIndex();

            string connectionAction = string.Format("Action AccountConnect user={0} password={1} network={2} State={3}", i_Username, m_PurplizerService.ParsePurplizerToSafeString(i_DecyptedPassword), m_PurplizerNetworkID, reply);

            m_Actions.RegisterAsyncAction(() =>
                {
                    Dictionary<string, string> additionalConnectionDetailsBlocking = GetAdditionalConnectionDetailsBlocking();
                    string host = null;
                    string port = null;
                    if (additionalConnectionDetailsBlocking != null)
                    {
                        if (additionalConnectionDetailsBlocking.ContainsKey("host"))
                        {
                            host = additionalConnectionDetailsBlocking["host"];
                        }
                        if (additionalConnectionDetailsBlocking.ContainsKey("port"))
                        {
                            port = additionalConnectionDetailsBlocking["port"];
                        }
                    }
                    if (!string.IsNullOrEmpty(host))
                    {
                        m_ExpectedHost = host;
                        connectionAction += " host=" + host;
                    }
                    if (!string.IsNullOrEmpty(port))
                    {
                        connectionAction += " port=" + port;
                    }

                    //Some methods in this class can only be invoked on the action queue.
                    //this method is invoked by a sync action, and then it registers an async action,
                    //but the reason why we don't just register the lines we register as an async action,
                    //but instead create a sync action in that async action, is because we need to make sure
                    //that the lines with which we used the additional information provided above (which we only got async)
                    //are executed on the action queue as a sync action.
                    m_Actions.RegisterSyncAction(() => 
                    {
                        // Stored lowercased because the notification handler lowercases only the
                        // incoming name. It is set immediately before writing, so notifications
                        // for this login are accepted from then on.
                        m_ExpectedUsername = i_Username.ToLower();
                        m_PurplizerService.WriteLine_OMT(connectionAction);
                    });
                }, false);
        }

        /// <summary>
        /// Strips suffixes from the saved settings line rather than from the displayed text. It
        /// sends the result only when stripping changed something, and through SetMoodText it saves
        /// the clean line back. Exceptions are logged and swallowed, so disconnect paths calling it
        /// keep going.
        /// </summary>
        internal void UnSetMoodTextSuffix()
        {
            CheckSync();

            try
            {
                if (Model != null && Model.IsConnected && Model.LoggedInUser != null && !string.IsNullOrEmpty(Model.LoggedInUser.MoodText))
                {
                    string moodText = AccountServiceManager.GetIMServiceStatusLine(ServiceName);
                    string currMoodText = MoodTextHelper.GetCleanMoodTextWithoutSuffixes(moodText);

                    if (!moodText.Equals(currMoodText))
                    {
                        SetMoodText(currMoodText);
                    }
                }
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "", false);
            }
        }

        protected bool isSetToPromoteIxnevia()
        {
            // Promotion applies only when the service has the PromoteIxnevia feature and its
            // settings entry, matched by ServiceName, opts in.
            if ((IMServiceFeatures & eIMServiceFeatures.PromoteIxnevia) == eIMServiceFeatures.PromoteIxnevia)
            {
                // A missing settings entry gives null and the method returns false; if several
                // entries share the ServiceName, only the first one counts.
                List<UsingIxneviaData> usingIxneviaSettingsData = Framework.Settings.SettingsBL.StaticGeneral.UsingIxneviaSettingsData.Value;

                UsingIxneviaData serviceSettings = usingIxneviaSettingsData.FirstOrDefault(item => item.ServiceName == ServiceName);

                if (serviceSettings != null && serviceSettings.IsParticipatingInPromo)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// The timer callback is marshalled onto the queue. Stopping the timer makes the timeout
        /// fire once per connect attempt. The reconnect list is not touched.
        /// </summary>
        private void loginTimeoutTimerTick(object i_Sender, EventArgs i_Args)
        {
            m_Actions.RegisterSyncAction(() =>
                {
                    m_LoginTimeoutTimer.Stop();
                    internalDisconnect_OMT(IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.AuthenticationFailed);
                });
        }

        protected bool supportsMoodText()
        {
            return (IMServiceFeatures & eIMServiceFeatures.MoodText) == eIMServiceFeatures.MoodText;
        }

        private bool supportsOnlineStatus()
        {
            return (IMServiceFeatures & eIMServiceFeatures.OnlineStatus) == eIMServiceFeatures.OnlineStatus;
        }

        /// <summary>
        /// Order matters. The mood-text suffix is removed while LoggedInUser is still set and the
        /// model still connected. Buddies, the waiting list and queued actions are then cleared.
        /// The logged-in user and connection status are reset next, and State is set last.
        /// BuddyListRceived is cleared without raising BuddyListReceivedChanged.
        /// </summary>
        internal void internalDisconnect_OMT(IxneVia.BL.Interfaces.Enums.ePurplizerServiceState i_MoveToState)
        {
            CheckSync();

            if (supportsMoodText() && Model.LoggedInUser != null)
            {
                UnSetMoodTextSuffix();
            }

            this.BuddyListRceived = false;
            PurplizerServiceModel.Buddies.Clear();
            if (BuddiesWaitingForMyAuthorization != null)
            {
                BuddiesWaitingForMyAuthorization.Clear();
            }

            //Clears all actions in queue and clears memory of purple actions to prevent memory leaks.
            Actions.NewIncarnation();

            PurplizerServiceModel.internalSetLoggedInUser(null);
            Model.ConnectionStatus = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.NotConnected;
            PurplizerServiceModel.State = i_MoveToState;
        }

        /// <summary>
        /// Post-increments an instance counter; the value becomes the last part of a State tag such
        /// as ServiceName + "-Action-SendMessage-7", which replies echo back.
        /// </summary>
        public int PurplizerActionIndex()
        {
            return m_PurplizerActionIndex++;
        }

        internal PurplizerIOService PurplizerService
        {
            get { return m_PurplizerService; }
        }

        /// <summary>
        /// Delegates to the queue's check; every _OMT method and callback here calls it to require
        /// the queue's sync context.
        /// </summary>
        public void CheckSync()
        {
            m_Actions.CheckSync();
        }

        /// <summary>
        /// Exceptions left unhandled by the queue end here and are only logged, so the queue's
        /// owner is not notified.
        /// </summary>
        private void errorOccurred(Exception e)
        {
            s_Logger.LogInfo("Error occured: " + e.ToLongString());
        }

        /// <summary>
        /// Builds the room through the subclass factory and optionally registers it in ChatRooms,
        /// where the message and typing callbacks look rooms up by the sender's AccountID.
        /// Exceptions are rethrown to the caller.
        /// </summary>
        public override IChatRoom CreateChatRoom(BOCDictionary<IChattable> i_Participants, bool i_AddToChatRoomsList)
        {
            IChatRoom chatRoom = null;
            try
            {
                chatRoom = CreateNewChatRoom(i_Participants);
                if (i_AddToChatRoomsList)
                {
                    ChatRooms.Add(chatRoom);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return (chatRoom);
        }

        public override IChatMessage CreateChatMessage(string i_Message, IChatRoom i_ChatRoom, IChattable i_Buddy, eTypingState i_TypingState)
        {
            return new PurplizerChatMessageBase(i_Message, i_ChatRoom, i_Buddy) { TypingState = i_TypingState };
        }

        /// <summary>
        /// Only writes the AccountBuddies command and returns without calling i_AsyncCallback. It
        /// requires a logged-in user, and the list is delivered later through
        /// PurplizerService_ReplyDataReceived.
        /// </summary>
        public override void PopulateBuddiesAsync(AsyncCallback i_AsyncCallback)
        {
            s_Logger.LogInfo("Async invoking of purplizer buddies fetching");

            string reply = ServiceName + "-Account-Buddies-" + PurplizerActionIndex();
            m_PurplizerService.WriteLine_OMT(string.Format(@"Action AccountBuddies user={0} network={1} State={2}", Model.LoggedInUser.AccountID, m_PurplizerNetworkID, reply));
        }

        /// <summary>
        /// Looks the key up in Buddies only, so accounts waiting in
        /// BuddiesWaitingForMyAuthorization are not found. The callbacks above treat a null result
        /// as an unknown account.
        /// </summary>
        public override ICSAccount GetAccount(string i_ContactKey)
        {
            CheckSync();

            return Buddies[i_ContactKey];
        }

        public override void SendFriendshipRequest(string i_AccountId, string i_PersonalMessage)
        {
            // Appends the suffix, so "bob" with suffix "@x" is requested as "bob@x". AddBuddy_OMT
            // itself sends its argument unchanged.
            AddBuddy_OMT(i_AccountId + (!string.IsNullOrEmpty(PurplizerNetworkUsernameSuffix) ? PurplizerNetworkUsernameSuffix : ""));
        }

        /// <summary>
        /// Changes the status only when the service supports online status and is connected. It
        /// writes the command first, then updates the local logged-in account without waiting for a
        /// reply.
        /// </summary>
        public override void SetOnlineStatus(IxneVia.BL.Interfaces.Enums.eOnlineStatus i_OnlineStatus)
        {
            CheckSync();

            if (supportsOnlineStatus() && Model.IsConnected)
            {
                SetOnlineStatusInPurplizer(i_OnlineStatus);
                (Model.LoggedInUser as PurplizerAccountBase).SetOnlineStatus_OMT(i_OnlineStatus);
            }
        }

        public void SetOnlineStatusInPurplizer(IxneVia.BL.Interfaces.Enums.eOnlineStatus i_OnlineStatus)
        {
            // AvailableMobile is sent as Available. Enum values go out as their names through
            // string.Format.
            if (i_OnlineStatus == IxneVia.BL.Interfaces.Enums.eOnlineStatus.AvailableMobile)
            {
                i_OnlineStatus = IxneVia.BL.Interfaces.Enums.eOnlineStatus.Available;
            }
            string reply = ServiceName + "-Action-OnlineStatus-" + PurplizerActionIndex();

            PurplizerService.WriteLine_OMT(string.Format(@"Action AccountOnlineStatus user={0} OnlineStatus={1} network={2} State={3}", PurplizerServiceModel.LoggedInUser.AccountID, i_OnlineStatus, m_PurplizerNetworkID, reply));
        }

        /// <summary>
        /// Authorizing uses the same AccountAddBuddy command as AddBuddy_OMT with a different State
        /// tag. The request is removed from the waiting list and announced as handled immediately,
        /// not when a reply arrives.
        /// </summary>
        public override void AuthorizeBuddy(ICSAccount i_Account)
        {
            CheckSync();

            string reply = ServiceName + "-Action-AuthorizeBuddy-" + PurplizerActionIndex();
            m_PurplizerService.WriteLine_OMT(string.Format(@"Action AccountAddBuddy user={0} Buddy={1} network={2} State={3}", Model.LoggedInUser.AccountID, i_Account.AccountID, m_PurplizerNetworkID, reply));

            BuddiesWaitingForMyAuthorization.Remove(i_Account);
            onNotification_FriendRequestHandeledEvent(new AccountEventArgs() { Account = i_Account });
        }

        /// <summary>
        /// Removes the request and raises the same handled event as AuthorizeBuddy, so listeners
        /// see both outcomes through one notification.
        /// </summary>
        public override void DenyBuddy(ICSAccount i_Account)
        {
            CheckSync();

            string reply = ServiceName + "-Action-DenyBuddy-" + PurplizerActionIndex();
            m_PurplizerService.WriteLine_OMT(string.Format(@"Action AccountDenyBuddy user={0} Buddy={1} network={2} State={3}", Model.LoggedInUser.AccountID, i_Account.AccountID, m_PurplizerNetworkID, reply));

            BuddiesWaitingForMyAuthorization.Remove(i_Account);
            onNotification_FriendRequestHandeledEvent(new AccountEventArgs() { Account = i_Account });
        }
        
        /// <summary>
        /// True once the last buddy of a list reply has been added. internalDisconnect_OMT resets
        /// it without raising BuddyListReceivedChanged, and purplizerBuddyAdded_cb checks it before
        /// treating an addition as an answered request.
        /// </summary>
        public bool BuddyListRceived { get; set; }
        public event EventHandler BuddyListReceivedChanged;
        private void onBuddyListReceived()
        {          
            if (BuddyListReceivedChanged != null)
            {
                BuddyListReceivedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stores the credentials, then starts the connect directly. Unlike doConnect, it skips the
        /// empty-password check and the login timeout timer, and must be called from the queue's
        /// sync context.
        /// </summary>
        public virtual void AuthorizeClientLogin(string i_Login, string i_Password)
        {
            CheckSync();

            temporarilyStoreCredentials(i_Login, i_Password, null);
            authorizeAccountAsync(i_Login, i_Password);
        }

        /// <summary>
        /// Null whenever Model is not a PurplizerServiceModelBase; the constructor's model factory
        /// guarantees the type for this class.
        /// </summary>
        public PurplizerServiceModelBase PurplizerServiceModel
        {
            get
            {
                return Model as PurplizerServiceModelBase;
            }
        }

        /// <summary>
        /// Sends the username unchanged; callers needing the network suffix go through
        /// SendFriendshipRequest.
        /// </summary>
        public void AddBuddy_OMT(string i_BuddyUsername)
        {
            CheckSync();

            string reply = ServiceName + "-Action-AddBuddy-" + PurplizerActionIndex();
            m_PurplizerService.WriteLine_OMT(string.Format(@"Action AccountAddBuddy user={0} Buddy={1} network={2} State={3}", Model.LoggedInUser.AccountID, i_BuddyUsername, m_PurplizerNetworkID, reply));
        }

        /// <summary>
        /// The text is HTML-encoded by htmlEncode and then made safe for the command line. It
        /// requires a logged-in user; delivery is not tracked beyond the State tag.
        /// </summary>
        public void SendMessageToAccount_OMT(IChatMessage I_Message, ICSAccount i_PurplizerAccount)
        {
            CheckSync();

            string reply = ServiceName + "-Action-SendMessage-" + PurplizerActionIndex();
            string message = I_Message.Text;
            message = htmlEncode(message);
            message = m_PurplizerService.ParsePurplizerToSafeString(message);

            m_PurplizerService.WriteLine_OMT(string.Format(@"Action AccountSendMessage user={0} Buddy={1} Message={2} network={3} State={4}", Model.LoggedInUser.AccountID, i_PurplizerAccount.AccountID, message, m_PurplizerNetworkID, reply));
        }

        /// <summary>
        /// MinValue means "no recent Typing sent", so the next Typing state goes out immediately.
        /// </summary>
        DateTime m_LastTypingStateSet = DateTime.MinValue;

        public void SetTypingState_OMT(IChatRoom i_ChatRoom, eTypingState i_TypingState, ICSAccount i_PurplizerAccount)
        {
            CheckSync();
            if (Model != null && Model.LoggedInUser != null && i_PurplizerAccount != null)
            {
                //If the typing state is 'typing' and less than 9 seconds,
                //elapsed since the last time this command was sent, it will
                //not be sent - this has to do with the fact the we think
                //that too many such commands were being sent from the client
                if (i_TypingState == eTypingState.Typing)
                {
                    // Example: Typing sent at t=0 s; another Typing at t=5 s is dropped; one at
                    // t=10 s is sent. Any non-Typing state is always sent and resets the timer, so
                    // the next Typing after it goes out at once.
                    if (DateTime.Now - m_LastTypingStateSet < TimeSpan.FromSeconds(9))
                    {
                        return;
                    }
                }
                
                string reply = ServiceName + "-Action-AccountTypingState-" + PurplizerActionIndex();
                // The default covers any eTypingState value not listed in the switch, which is
                // then sent as not typing.
                string typingState = "PURPLE_NOT_TYPING";
                switch (i_TypingState)
                {
                    case eTypingState.NotTyping:
                        typingState = "PURPLE_NOT_TYPING";
                        break;
                    case eTypingState.Typing:
                        typingState = "PURPLE_TYPING";
                        break;
                    case eTypingState.Typed:
                        typingState = "PURPLE_TYPED";
                        break;
                }
                var toSend = string.Format("Action AccountTypingState user={0} Buddy={1} TypingState={2} network={3} State={4}", Model.LoggedInUser.AccountID, i_PurplizerAccount.AccountID, typingState, m_PurplizerNetworkID, reply);
                s_Logger.LogVerbose(toSend);
                m_PurplizerService.WriteLine_OMT(toSend);


                if (i_TypingState == eTypingState.Typing)
                {
                    //We just sent the command to purple, when that happens,
                    //we set the time it was sent in a member
                    //The purpose will be explained in the start of the method
                    m_LastTypingStateSet = DateTime.Now;
                }
                else
                {
                    m_LastTypingStateSet = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// "&amp;" is replaced first so the entities added afterwards aren't encoded a second time.
        /// Example: a&lt;b &amp; "c" becomes a&amp;lt;b &amp;amp; &amp;quot;c&amp;quot;.
        /// </summary>
        private string htmlEncode(string i_Message)
        {
            i_Message = i_Message.Replace("&", "&amp;");
            i_Message = i_Message.Replace("'", "&apos;");
            i_Message = i_Message.Replace("\"", "&quot;");
            i_Message = i_Message.Replace("<", "&lt;");
            i_Message = i_Message.Replace(">", "&gt;");

            return i_Message;
        }

        public void SetMoodText(string i_Mood)
        {
            SetMoodText(i_Mood, true);
        }

        /// <summary>
        /// Does nothing, not even saving, unless mood text is supported and the service is
        /// connected. The settings keep the text as given, while the logged-in user and the server
        /// get the text with the promotion suffix when isSetToPromoteIxnevia is true.
        /// </summary>
        public virtual void SetMoodText(string i_Mood, bool i_SaveMoodtextToSettings)
        {
            CheckSync();

            if (supportsMoodText() && Model.IsConnected)
            {
                string moodText = i_Mood;

                if (isSetToPromoteIxnevia())
                {
                    moodText = MoodTextHelper.ConvertToUsingIxneviaMoodText(i_Mood);
                }

                if (i_SaveMoodtextToSettings)
                {
                    AccountServiceManager.SetIMServiceStatusLine(ServiceName, i_Mood);
                }

                Model.LoggedInUser.MoodText = moodText;
                SetMoodTextInPurplizer(moodText);
            }
        }

        /// <summary>
        /// HTML-encodes first and then applies the command-line safe conversion. It requires a
        /// logged-in user and does not call CheckSync itself.
        /// </summary>
        internal void SetMoodTextInPurplizer(string i_Moodtext)
        {
            string reply = ServiceName + "-Action-StatusLine-" + PurplizerActionIndex();
            i_Moodtext = PurplizerService.ParsePurplizerToSafeString(HttpUtility.HtmlEncode(i_Moodtext));
            PurplizerService.WriteLine_OMT(string.Format(@"Action AccountStatusLine user={0} StatusLine={1} network={2} State={3}", PurplizerServiceModel.LoggedInUser.AccountID, i_Moodtext, m_PurplizerNetworkID, reply));
        }

        /// <summary>
        /// With promotion on, existing suffixes are stripped before the promotion is applied again,
        /// so the text carries a single promotion. With promotion off, the suffix is removed from
        /// the saved line through UnSetMoodTextSuffix.
        /// </summary>
        public void UpdateMoodTextAccordingToSettings_OMT()
        {
            CheckSync();

            if (supportsMoodText())
            {
                if (isSetToPromoteIxnevia())
                {
                    //Ixnevia is allowed to promote, happens when the service is restarted maybe,
                    //or when the service gets connected for the first time (when the service is connected,
                    //it calls to read the saved status and the UpdateMoodTextAccordingToSettings_OMT method)
                    if (Model.LoggedInUser != null && !string.IsNullOrEmpty(Model.LoggedInUser.MoodText))
                    {
                        //make sure that the new text actually contains the ixnevia promotion, sometimes
                        //the text we display in the action bar doesn't include the promotions
                        string currMoodText = Model.LoggedInUser.MoodText;
                        currMoodText = MoodTextHelper.ConvertToUsingIxneviaMoodText(MoodTextHelper.GetCleanMoodTextWithoutSuffixes(currMoodText));

                        SetMoodText(currMoodText);
                    }
                }
                else
                {
                    UnSetMoodTextSuffix();
                }
            }
        }

        /// <summary>
        /// The reply's State contains "Action-BuddyAvatar", which
        /// PurplizerService_ReplyDataReceived handles by setting the buddy's avatar path, or by
        /// ignoring an "Error Buddy-50" reply.
        /// </summary>
        public void GetBuddyAvatar(ICSAccount i_Account)
        {
            string reply = ServiceName + "-Action-BuddyAvatar-" + PurplizerActionIndex();

            PurplizerService.WriteLine_OMT(string.Format(@"Action BuddyAvatar user={0} Buddy={1} network={2} State={3}", PurplizerServiceModel.LoggedInUser.AccountID, i_Account.AccountID, m_PurplizerNetworkID, reply));
        }

        /// <summary>
        /// Runs as a queued sync action. The disconnect command and the settings reset are sent
        /// only when a user is logged in, while the local teardown through internalDisconnect_OMT
        /// always runs and ends in Disconnected.
        /// </summary>
        protected override void doDisconnect()
        {
            Actions.RegisterSyncAction(() =>
                {
                    PurplizerServiceModel.State = IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.Disconnecting;
                    string reply = ServiceName + "-Account-Disconnect-" + PurplizerActionIndex();
                    if (Model.LoggedInUser != null)
                    {
                        PurplizerService.WriteLine_OMT(string.Format(@"Action AccountDisconnect user={0} network={1} State={2}", Model.LoggedInUser.AccountID, m_PurplizerNetworkID, reply));

                        if (supportsMoodText())
                        {
                            //Applied at this point to make sure IxneVia Global moodtext setting is not set anymore
                            AccountServiceManager.ResetIMServiceStatusLine(ServiceName);
                        }
                    }
                    internalDisconnect_OMT(IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.Disconnected);
                });
        }

        /// <summary>
        /// The default returns null, so no host or port is added. Overrides run on an async queue
        /// action and may block; the "host" and "port" keys are the only ones read.
        /// </summary>
        protected virtual Dictionary<string, string> GetAdditionalConnectionDetailsBlocking()
        {
            return null;
        }

        /// <summary>
        /// No-op hook, invoked through the dispatcher once a full buddy list has been loaded.
        /// </summary>
        protected virtual void FetchAdditionalInfoOnBuddiesAsync(BOCDictionary<ICSAccount> i_Buddies)
        {

        }

        /// <summary>
        /// No-op hook, called after sign-in, buddy additions, status and status-line changes and
        /// friend requests, so subclasses can load more data for those accounts.
        /// </summary>
        protected virtual void FetchAdditionalInfoOnAccountAsync(ICSAccount i_AccountID)
        {

        }
    }
}
