/*
 * Runs the Purplizer process through a wrapper, sends it text commands and turns its output lines
 * into reply and notification events. Outgoing commands go through WriteLine_OMT, which writes at
 * once while the process is running. Otherwise it starts the process and queues the command until
 * the status handler sees Running and replays the queue. Each output line is sorted by its prefix:
 * Reply and Notify lines are parsed by fetchParams into trees of PurplizerDataNode and raised as
 * events, while error and start-up lines are only logged. Separately, services that lost their
 * connection are kept in a list and signed in again by a timer whose delay grows with each tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils;
using IxneVia.BL.Interfaces.Synchronization;

namespace IxneVia.Client.BL.PurplizerAdapters
{
    /// <summary>
    /// Carries one parsed reply to ReplyDataReceived subscribers.
    /// </summary>
    public class PurplizerReplyDataEventArgs : EventArgs
    {
        public PurplizerReplyData PurplizerReplyData { get; set; }
    }

    public class PurplizerNotificationDataEventArgs : EventArgs
    {
        public PurplizerNotificationData PurplizerNotificationData { get; set; }

        /// <summary>
        /// ExpectedUsername and NetworkID come from the Account and Network parameters of the
        /// notification, and are empty strings when those keys are absent.
        /// </summary>
        public string ExpectedUsername { get; set; }
        public string NetworkID { get; set; }
    }

    public class PurplizerIOService
    {
        /// <summary>
        /// Prefixes and key names of the incoming line format. A line counts as a reply only if it
        /// begins with Reply=" including the quote.
        /// </summary>
        private const string k_PurplizerAPI_Reply            = "Reply";
        private const string k_PurplizerAPI_Notify           = "Notify";
        private const string k_PurplizerAPI_State            = "State";
        public const string k_PurplizerBuddyNotAuthorizedMoodText  = "not authorized";
        public const string k_PurplizerBuddyNotAuthorizedSignal    = "no";

        //Actions
        public const string k_ActionAccountConnect          =  "Action AccountConnect user={0} password={1} network={2} State={3}";
        /// <summary>
        /// Composite format strings for outgoing commands. The placeholder indices fix the argument
        /// order, for example user, password, network, State for connect. The fields are
        /// space-separated key=value tokens, the same layout fetchParams reads from incoming lines.
        /// </summary>
        public const string k_ActionAccountDisconnect       =  "Action AccountDisconnect user={0} network={1} State={2}";
        public const string k_ActionAccountBuddies          =  "Action AccountBuddies user={0} network={1} State={2}";
        public const string k_ActionAccountStatusLine       =  "Action AccountStatusLine user={0} StatusLine={1} network={2} State={3}";
        public const string k_ActionAccountOnlineStatus     =  "Action AccountOnlineStatus user={0} OnlineStatus={1} network={2} State={3}";
        public const string k_ActionAccountSendMessage      =  "Action AccountSendMessage user={0} Buddy={1} Message={2} network={3} State={4}";
        public const string k_ActionAccountTypingState      =  "Action AccountTypingState user={0} Buddy={1} TypingState={2} network={3} State={4}";
        public const string k_ActionAccountAddBuddy      	 =  "Action AccountAddBuddy user={0} Buddy={1} network={2} State={3}";
        public const string k_ActionAccountDenyBuddy      	 =  "Action AccountDenyBuddy user={0} Buddy={1} network={2} State={3}";
        
        public const string k_ActionBuddyAvatar             =  "Action BuddyAvatar user={0} Buddy={1} network={2} State={3}";        
        
        /// <summary>
        /// Keys looked up in parsed Params dictionaries. Network and Account are read in the data
        /// handler to fill the notification event args.
        /// </summary>
        public const string k_ParameterNetwork              = "Network";
        public const string k_ParameterAccount              = "Account";
        public const string k_ParameterDisplayName          = "DisplayName";
        public const string k_ParameterOnlineStatus         = "OnlineStatus";
        public const string k_ParameterSender               = "Sender";
        public const string k_ParameterMessage              = "Message";
        public const string k_ParameterBuddy                = "Buddy";
        public const string k_ParameterAlias                = "Alias";
        public const string k_ParameterAskMessage           = "AskMessage";
        public const string k_ParameterPreviousOnlineStatus = "PreviousOnlineStatus";
        public const string k_ParameterStatusLine           = "StatusLine";
        public const string k_ParameterIconPath             = "IconPath";
        public const string k_ParameterReasonID             = "ReasonID";
        public const string k_ParameterDisconnectReason     = "DisconnectReason";
        public const string k_ParameterTypingState          = "TypingState";
        public const string k_ParameterAuthorized           = "Authorized";
        public const string k_ParameterConnectionServerPort = "port";
        public const string k_ParameterConnectionServerHost = "host"; 

        //Notifications
        public const string k_NotificationIDAccount                      = "NotifyAccount";
        /// <summary>
        /// A notification ID is the first space-separated token of a Notify line, and the action
        /// constants below match its second token.
        /// </summary>
        public const string k_NotificationIDBuddy                        = "NotifyBuddy";

        public const string k_NotificationAccountActionSignedOn          = "SignedOn";
        public const string k_NotificationAccountActionSignedOff         = "SignedOff";
        public const string k_NotificationAccountActionDisconnectReason  = "DisconnectReason";
        public const string k_NotificationAccountActionMessageReceived   = "MessageReceived";
        public const string k_NotificationAccountActionFriendRequest     = "FriendRequest";

        public const string k_NotificationBuddyActionChangedOnlineStatus = "ChangedOnlineStatus";
        public const string k_NotificationBuddyActionChangedStatusLine   = "ChangedStatusLine";
        public const string k_NotificationBuddyActionChangedIcon         = "ChangedIcon";
        public const string k_NotificationBuddyActionChangedAlias        = "ChangedAlias";
        public const string k_NotificationBuddyActionAdded               = "Added";
        public const string k_NotificationBuddyActionTypingState         = "TypingState";

        /// <summary>
        /// Lines starting with these prefixes are logged as errors rather than parsed.
        /// </summary>
        public const string k_ActionGeneralError                         = "ActionError";
        public const string k_NotificationGeneralError                   = "NotificationError";

        public const string k_ErrorBuddyAvatar                           = "Error Buddy-50";
        
        private readonly static ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Created with the constructor's synchronization context. Process status changes are
        /// registered on it through RegisterSyncAction, and exceptions its dispatcher does not
        /// handle are passed to errorOccurred.
        /// </summary>
        private readonly ActionQueue m_Actions;

        private PurpelizerInputOutputWrapper m_InputOutputWrapper = null;

        //Controller controls and updates this model
        private readonly PurplizerIOModel m_PurplizerModel = null;

        /// <summary>
        /// Commands written while the process is not running. They are kept in order and replayed
        /// once it reports Running, and the list is cleared whenever the process is started.
        /// </summary>
        private IList<string> m_PurplizerCommandsQueue;

        private const string k_PurplizerDebugReg = "EnablePurpDebug";

        /// <summary>
        /// Bounds in milliseconds for the random first reconnect delay, 40 to 90 seconds. The
        /// maximum is also the unit that the delay multiplier scales on each later tick.
        /// </summary>
        private const int k_PurplizerReconnectMinimumWaitTimeInMilli = 40000;
        private const int k_PurplizerReconnectMaximumWaitTimeInMilli = 90000;

        /// <summary>
        /// Grows by one on each reconnect tick while it is at most 30, so it tops out at 31. This
        /// class only ever increases it.
        /// </summary>
        private int m_PurplizerReconnectDelayMultiplier = 1;

        /// <summary>
        /// if during the client lifetime, we lost connection to one or more IM clients
        /// and we'll be required to reconnect to them, we will use the same request that was sent to purplizer when we signed in
        /// and we will OT-send to them the same request when needed, after a RANDOM period of time.
        /// The RANDOM period is needed so if many users will loose connection to Purplizer (i.e. during blockade),
        /// all of them will not send the same command at precisely the same time to the service (i.e. YAHOO) -
        /// a fact that should drop the command...
        /// </summary>
        private ExtendedTimer m_ReconnectToServicesTimer;
        /// <summary>
        /// Services waiting to be signed in again. A service is never added twice, and the timer is
        /// stopped whenever the list becomes empty.
        /// </summary>
        private IList<PurplizerServiceBase> m_ReconnectToServiceRequests;

        /// <summary>
        /// Builds the action queue first so that errors from its dispatcher are logged, then the
        /// model bound to this service, the reconnect timer and the wrapper with its three event
        /// handlers. Nothing here calls Start on the wrapper; that happens through
        /// StartPurplizerProcess, directly or from WriteLine_OMT.
        /// </summary>
        public PurplizerIOService(ISynchronizationContext i_SyncContext)
        {
            m_Actions = new ActionQueue(i_SyncContext, typeof(PurplizerIOService).Name, false);
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) => errorOccurred(args.Exception);

            m_PurplizerModel = new PurplizerIOModel(this);

            // Given the minimum interval here, but AddIMToReconnectList passes its own random
            // delay to StartIn.
            m_ReconnectToServicesTimer = new ExtendedTimer()
            {
                IntervalMilli = k_PurplizerReconnectMinimumWaitTimeInMilli,
                OnTimer = reconnectToServicesTimerTick
            };
            m_ReconnectToServiceRequests = new List<PurplizerServiceBase>();

            m_InputOutputWrapper = new PurpelizerInputOutputWrapper();

            m_InputOutputWrapper.DataReceived += new PurpelizerDataReceivedEventHandler(m_ConsoleInputOutputWrapper_DataReceived);
            m_InputOutputWrapper.ProcessStatusChanged += new EventHandler(m_InputOutputWrapper_ProcessStatusChanged);
            m_InputOutputWrapper.DebugOutReceived += new PurpelizerDataReceivedEventHandler(m_InputOutputWrapper_DebugOutReceived);
            m_PurplizerCommandsQueue = new List<string>();
        }     

        /// <summary>
        /// Detaches the data and status handlers from the wrapper when this object is finalized.
        /// </summary>
        ~PurplizerIOService()
        {
            if (m_InputOutputWrapper != null)
            {
                m_InputOutputWrapper.DataReceived -= m_ConsoleInputOutputWrapper_DataReceived;
                m_InputOutputWrapper.ProcessStatusChanged -= m_InputOutputWrapper_ProcessStatusChanged;
            }
        }

        /// <summary>
        /// Starts the timer only when the list is empty before this call, with a delay drawn from
        /// 40000 up to but not including 90000 ms. Later additions therefore join the pending round
        /// instead of restarting it.
        /// </summary>
        public void AddIMToReconnectList(PurplizerServiceBase i_ServiceBase)
        {
            //Firstly, we need to start the timer, when we'll add the first service;
            if (m_ReconnectToServiceRequests.Count == 0)
            {
                int randomNumberMilli = new Random().Next(k_PurplizerReconnectMinimumWaitTimeInMilli, k_PurplizerReconnectMaximumWaitTimeInMilli);
                m_ReconnectToServicesTimer.StartIn(randomNumberMilli);
            }

            if (!m_ReconnectToServiceRequests.Contains(i_ServiceBase))
            {
                m_ReconnectToServiceRequests.Add(i_ServiceBase);
            }
        }

        /// <summary>
        /// Stops the timer once the last service is removed. Removing a service that is not in the
        /// list changes nothing, except that Stop is called again if the list is already empty.
        /// </summary>
        public void RemoveIMFromReconnectList(PurplizerServiceBase i_ServiceBase)
        {
            m_ReconnectToServiceRequests.Remove(i_ServiceBase);
            //Secondly, we need to stop the timer, when we'll get to 0 clients to reconnect
            if (m_ReconnectToServiceRequests.Count == 0)
            {
                m_ReconnectToServicesTimer.Stop();
            }
        }

        /// <summary>
        /// While services are pending, each tick sets the interval to the multiplier times 90000 ms
        /// and then raises the multiplier. The first tick sets 90000 ms, the second 180000 ms, and
        /// so on up to 31 × 90000 = 2790000 ms. Every listed service is then asked to SignIn. The
        /// tick removes none, so a service is retried on later ticks until
        /// RemoveIMFromReconnectList takes it out.
        /// </summary>
        private void reconnectToServicesTimerTick(object i_Sender, EventArgs i_Args)
        {
            if (m_ReconnectToServiceRequests.Count == 0)
            {
                m_ReconnectToServicesTimer.Stop();
            }
            else
            {
                m_ReconnectToServicesTimer.IntervalMilli = m_PurplizerReconnectDelayMultiplier * k_PurplizerReconnectMaximumWaitTimeInMilli;
                if(m_PurplizerReconnectDelayMultiplier <= 30)
                {
                    m_PurplizerReconnectDelayMultiplier++;
                }
            }
            // In the empty case the timer is stopped first, and this loop then has nothing to
            // visit.
            foreach (PurplizerServiceBase purplizerServiceBase in m_ReconnectToServiceRequests)
            {
                s_Logger.LogInfo("Reconnecting to " + purplizerServiceBase.PrettyServiceName + " after unexpected lost of connection");
                purplizerServiceBase.SignIn();
            }
        }
       
        /// <summary>
        /// Resets the model state to Unknown and drops any queued commands before starting the
        /// wrapper. WriteLine_OMT calls this before queuing its own command, so that command
        /// survives the clear. A start failure sets the state to NotRunning and is only logged.
        /// </summary>
        public void StartPurplizerProcess()
        {
            try
            {
                //Check if Purplizer Debug enabled => disbaled by default
                bool isPurplizerLoggingEnabled = LogWritter.GetDebugLogEnabledFor(k_PurplizerDebugReg);

                //Setting some default values, it will be changed later.
                PurplizerModel.State = ePurplizerServiceProceeState.Unknown;
                m_PurplizerCommandsQueue.Clear();
                
                m_InputOutputWrapper.Start(isPurplizerLoggingEnabled);
            }
            catch (Exception ex)
            {
                PurplizerModel.State = ePurplizerServiceProceeState.NotRunning;
                s_Logger.LogError("Unable to launch Purplizer process: " + ex);
            }
        }

        /// <summary>
        /// Begins with CheckSync on the action queue, before touching the wrapper or the command
        /// list. While the process is Loading the command is only queued, because a start is
        /// already under way. In any other non-running state the process is started and the command
        /// queued, to be sent when the status handler sees Running.
        /// </summary>
        public void WriteLine_OMT(string i_Input)
        {
            CheckSync();     
            if (m_InputOutputWrapper.PurplizerProcessState == ePurplizerProcessState.Running)
            {
                m_InputOutputWrapper.WriteLine(i_Input);
            }
            else
            {
                if (m_InputOutputWrapper.PurplizerProcessState != ePurplizerProcessState.Loading)
                {
                    StartPurplizerProcess();
                }
                m_PurplizerCommandsQueue.Add(i_Input);
            }        
        }

        private void m_InputOutputWrapper_DebugOutReceived(object sender, PurpelizerDataReceivedEventArgs e)
        {
            s_Logger.LogInfo(e.Data);
        }

        //No need for sync/unsyc
        private void m_InputOutputWrapper_ProcessStatusChanged(object sender, EventArgs e)
        {
            // The handling is registered on the action queue rather than done inline. On Running,
            // the queued commands are replayed in order through WriteLine_OMT, which now writes
            // them straight away, and the list is then cleared. States not listed here, such as
            // Loading, leave the model state unchanged.
            m_Actions.RegisterSyncAction(() => 
            {
                if (m_InputOutputWrapper.PurplizerProcessState == ePurplizerProcessState.Running)
                {
                    m_PurplizerModel.State = ePurplizerServiceProceeState.Running;
                    foreach (string s in m_PurplizerCommandsQueue)
                    {
                        WriteLine_OMT(s);
                    }

                    m_PurplizerCommandsQueue.Clear();
                }
                else if (m_InputOutputWrapper.PurplizerProcessState == ePurplizerProcessState.NotRunning)
                {
                    m_PurplizerModel.State = ePurplizerServiceProceeState.NotRunning;
                }
                else if (m_InputOutputWrapper.PurplizerProcessState == ePurplizerProcessState.NotFound)
                {
                    m_PurplizerModel.State = ePurplizerServiceProceeState.NotFound;
                }
            });
        }

        /// <summary>
        /// Handles raw data from purplizer standard output.
        /// Will be dispatched to the controller in the right thread.
        /// </summary>
        /// <param name="e"></param>
        //No need for sync/unsyc       
        private void m_ConsoleInputOutputWrapper_DataReceived(object sender, PurpelizerDataReceivedEventArgs e)
        {            
            // Each non-empty line is classified by how it starts. A line such as Reply="Ok"
            // State="3" yields reply Ok and state 3. Because Ok contains no '=', fetchParams
            // stores it as the single entry ReplyValue. A reply with empty text is logged as
            // invalid. Events are raised directly from here, not through the action queue.
            s_Logger.LogVerbose("\n" + "Data In - " + e.Data + "\n");
            if (!string.IsNullOrEmpty(e.Data))
            {
                if (e.Data.StartsWith(k_PurplizerAPI_Reply + @"=" + '"'))
                {
                    string reply = extractValueFromQuotesSeperatedKeys(e.Data, k_PurplizerAPI_Reply);
                    string state = extractValueFromQuotesSeperatedKeys(e.Data, k_PurplizerAPI_State);

                    if (!string.IsNullOrEmpty(reply))
                    {
                        PurplizerReplyData purplizerReplyData = new PurplizerReplyData()
                        {
                            State = state,
                            Reply = reply
                        };

                        purplizerReplyData.PurplizerData = new PurplizerDataNode() { Params = fetchParams(reply) };

                        onReplyDataReceived_NOMT(purplizerReplyData);
                    }
                    else
                    {
                        s_Logger.LogError("Received invalid data from Purplizer: " + e.Data);
                    }
                }
                else if (e.Data.StartsWith(k_PurplizerAPI_Notify))
                {
                    // A Notify line is split at its first two spaces. NotifyAccount SignedOn
                    // Network=x Account=y gives the ID NotifyAccount, the action SignedOn and the
                    // parameter text Network=x Account=y.
                    int keyEndIndex    = e.Data.IndexOf(" ");
                    string notifyKey   = e.Data.Substring(0, keyEndIndex);

                    if (!string.IsNullOrEmpty(notifyKey))
                    {
                        int actionEndIndex        = e.Data.IndexOf(" ", keyEndIndex + 1);
                        string notifyActionKey    = e.Data.Substring(keyEndIndex + 1, actionEndIndex - keyEndIndex - 1);

                        PurplizerNotificationData purplizerNotificationData = new PurplizerNotificationData()
                        {
                            NotificationAction = notifyActionKey,
                            NotificationID     = notifyKey                           
                        };

                        string notificationFormat = e.Data.Substring(actionEndIndex + 1, e.Data.Length - actionEndIndex - 1);

                        purplizerNotificationData.PurplizerData = new PurplizerDataNode() { Params = fetchParams(notificationFormat) };

                        // Network and Account default to empty strings when fetchParams found no
                        // such key or returned null after a parse failure.
                        string network = string.Empty;
                        string username = string.Empty;
                        if (purplizerNotificationData.PurplizerData.Params != null)
                        {
                            if (purplizerNotificationData.PurplizerData.Params.ContainsKey(k_ParameterNetwork))
                            {
                                network = purplizerNotificationData.PurplizerData.Params[k_ParameterNetwork].Data;
                            }

                            if (purplizerNotificationData.PurplizerData.Params.ContainsKey(k_ParameterAccount))
                            {
                                username = purplizerNotificationData.PurplizerData.Params[k_ParameterAccount].Data;
                            }
                        }

                        onNotificationDataReceived_NOMT(purplizerNotificationData, network, username);
                    }
                    else
                    {
                        s_Logger.LogError("Received invalid data from Purplizer: " + e.Data);
                    }
                }
                else if (e.Data.StartsWith(k_ActionGeneralError))
                {
                    s_Logger.LogError("Last command to Purplizer resulted in error: " + e.Data);
                }
                else if (e.Data.StartsWith(k_NotificationGeneralError) &&
                            !e.Data.Contains("BuddyNotifyTyping"))// to handle General Notification Error. Notify Error Buddy - 50 : Colud not set the Buddy Icon (buddy not online)
                {                   
                    s_Logger.LogError("General notification error received: " + e.Data);
                }
                else if (e.Data.StartsWith("libpurple initialized"))
                {
                    s_Logger.LogInfo(e.Data);
                }
                else
                {
                    // Reached by any unrecognized line, including notification errors that mention
                    // BuddyNotifyTyping, since the condition above excludes them.
                    s_Logger.LogError("Received invalid data from Purplizer: " + e.Data);
                }
            }
        }       

        /// <summary>
        /// Returns the text between Key=" and the next quote that is not preceded by a backslash,
        /// leaving escape sequences in place. For Reply="a\"b" State="1", the quote after the
        /// backslash is skipped and Reply yields a\"b. For Reply="" the result is empty, because
        /// the character checked before the closing quote is the opening quote itself.
        /// </summary>
        private static string extractValueFromQuotesSeperatedKeys(string i_Data, string i_Key)
        {
            string keyWithEqualsAndQuote = i_Key + "=\"";

            int replyStartIndex  = i_Data.IndexOf(keyWithEqualsAndQuote, 0) + keyWithEqualsAndQuote.Length;
            int replyEndIndex    = 0;

            int curQuoteToCheckIfVirtual = replyStartIndex - 1;

            string curCharCharAfterQuote;

            // The search starts one past the opening quote. When the quote found is preceded by a
            // backslash, the search resumes after it and replyEndIndex is reset to 0 so the loop
            // runs again.
            while (replyEndIndex == 0)
            {
                replyEndIndex = i_Data.IndexOf("\"", curQuoteToCheckIfVirtual + 1);
                curCharCharAfterQuote = i_Data.Substring(replyEndIndex - 1, 1);

                if (curCharCharAfterQuote.Equals(@"\"))
                {
                    curQuoteToCheckIfVirtual = replyEndIndex;
                    replyEndIndex = 0;
                }
            }

            string value = i_Data.Substring(replyStartIndex, replyEndIndex - replyStartIndex);

            return value;
        }

        /// <summary>
        /// Parses space-separated key=value pairs into a dictionary of nodes, so spaces inside
        /// values must arrive escaped as \s, as ParsePurplizerToSafeString produces them. For
        /// Network=x Account=y, the first '=' is at 7 and the next space at 9, giving Network → x.
        /// The next key runs from 10 to the '=' at 17; the space search then returns -1, so the
        /// value y runs to the end and the loop stops. Any exception, such as a duplicate key in
        /// Dictionary.Add, is logged and yields null.
        /// </summary>
        private Dictionary<string, PurplizerDataNode> fetchParams(string i_Parameters)
        {
            try
            {
                Dictionary<string, PurplizerDataNode> params_ = new Dictionary<string, PurplizerDataNode>();

                int fromIndex  = 0;
                int toIndex    = 0;

                // Index of the separator after the previous value, or 0 before the first pair. The
                // next key starts one character past it.
                int previousParameterCloserBracket = 0;

                while (toIndex != -1)
                {
                    fromIndex = i_Parameters.IndexOf('=', toIndex);
                    // When no '=' is left the scan ends. An '=' at index 0 also ends it, since no
                    // key could come before it.
                    if (fromIndex <= 0)
                    {
                        break;
                    }

                    toIndex = i_Parameters.IndexOf(' ', fromIndex);

                    string key;
                    // The first key starts at 0. Every later key starts one past the previous
                    // value's end, which is the separating space.
                    if (previousParameterCloserBracket == 0)
                    {
                        key = i_Parameters.Substring(0, fromIndex - previousParameterCloserBracket);
                    }
                    else
                    {
                        key = i_Parameters.Substring(previousParameterCloserBracket + 1,
                                                     fromIndex - previousParameterCloserBracket  - 1);
                    }

                    // A value counts as a list only when '{' comes right after the '='. A brace
                    // found further on belongs to some later value and is ignored here.
                    int curCharListIndex = i_Parameters.IndexOf('{', fromIndex);

                    if (curCharListIndex == fromIndex + 1)
                    {
                        bool virtualMemberFound = true;
                        int realListOpenerCheckIndex = curCharListIndex;
                        // Looks for the first '}' not preceded by a backslash, so for
                        // Buddies={a=1|b=2} the text a=1|b=2 goes to fetchListPurplizerDataNode.
                        // If there is no closing brace the index stays -1; the Substring below
                        // then throws and the catch returns null.
                        while (virtualMemberFound)
                        {
                            realListOpenerCheckIndex = i_Parameters.IndexOf('}', realListOpenerCheckIndex + 1);

                            if (realListOpenerCheckIndex == -1)
                            {
                                break;
                            }

                            string curChar = i_Parameters.Substring(realListOpenerCheckIndex - 1, 1);

                            if (!curChar.Equals(@"\"))
                            {
                                virtualMemberFound = false;
                            }
                            else
                            {
                                toIndex = realListOpenerCheckIndex + 1;
                            }

                            if (toIndex >= i_Parameters.Length)
                            {
                                s_Logger.LogInfo("Unable to find list closing char '}' for purplizer parameter: " + i_Parameters);
                                break;
                            }
                        }

                        string listParams = i_Parameters.Substring(fromIndex + 2,
                                                                     realListOpenerCheckIndex - fromIndex - 2);

                        params_.Add(key, new PurplizerDataNode() { Data = null, ListPurplizerDataNode = fetchListPurplizerDataNode(listParams) });
                        // Parsing resumes from the character after the closing brace, so the next
                        // key begins just after that separator.
                        toIndex = realListOpenerCheckIndex + 1;
                    }
                    else
                    {
                        string value;
                        // The last pair has no space after it, so its value runs to the end of the
                        // string.
                        if (toIndex == -1)
                        {
                            value = i_Parameters.Substring(fromIndex + 1, i_Parameters.Length - fromIndex - 1);
                        }
                        else
                        {
                            value = i_Parameters.Substring(fromIndex + 1, toIndex - fromIndex - 1);
                        }

                        // Only plain values are unescaped here. List text is split first, and each
                        // item's values are unescaped in that item's own fetchParams call.
                        value = parsePurplizerFromSafeString(value);
                                               
                        params_.Add(key, new PurplizerDataNode() { Data = value, Params = null });
                    }

                    previousParameterCloserBracket = toIndex;
                }

                // Text with no key=value pairs, such as a bare reply, is kept whole under the key
                // ReplyValue, so callers still receive a one-entry dictionary.
                if (params_.Count == 0)
                {
                    params_.Add("ReplyValue", new PurplizerDataNode() { Data = i_Parameters });
                }

                return params_;
            }            
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "Unable to parse params for current reply: " + i_Parameters, false);
                return null;
            }
        }

        /// <summary>
        /// Maps the escape sequences of the line format back to their characters, so a\sb\=c
        /// becomes a b=c.
        /// </summary>
        private string parsePurplizerFromSafeString(string i_Value)
        {
            string s = i_Value;

            s = s.Replace(@"\s", " ");          
            s = s.Replace("\\\"", "\"");
            s = s.Replace(@"\|", "|");
            s = s.Replace(@"\=", "=");
            s = s.Replace(@"\{", "{");
            s = s.Replace(@"\}", "}");
            s = s.Replace(@"\\", @"\");                
            s = s.Replace(@"\n", "\n"); //For future use AKA Buddy AboutMe msg
            
            return s;
        }

        public PurplizerIOModel PurplizerModel
        {
            get
            {
                return m_PurplizerModel;
            }
        }

        /// <summary>
        /// Escapes the characters the line format uses as syntax: a space separates pairs, '='
        /// splits a key from its value, braces mark out lists and '|' separates list items.
        /// Backslashes are doubled first so that the backslashes added by the later replacements
        /// are not doubled again. For example, a b=c becomes a\sb\=c.
        /// </summary>
        public string ParsePurplizerToSafeString(string i_Value)
        {
            string s = i_Value;

            //Make sure '\' will be first!!!!
            s = s.Replace(@"\", @"\\");
            s = s.Replace(" ", @"\s");
            s = s.Replace("\"", "\\\"");
            s = s.Replace("|", @"\|");
            s = s.Replace("=", @"\=");
            s = s.Replace("{", @"\{");
            s = s.Replace("}", @"\}");
            s = s.Replace("\n", @"\n"); //For future use AKA Buddy AboutMe msg

            return s;
        }

        /// <summary>
        /// Splits list text at each '|' not preceded by a backslash and parses every item with
        /// fetchParams. a=1|b=2 gives two nodes whose Params hold a → 1 and b → 2, and an item with
        /// no '=' becomes a node with one ReplyValue entry.
        /// </summary>
        private PurplizerDataNode[] fetchListPurplizerDataNode(string i_ListData)
        {            
            IEnumerable<string> curPartitial = SplitEX(i_ListData, "|", '\\');
            string[] listItems = curPartitial.ToArray<string>();
            PurplizerDataNode[] params_ = new PurplizerDataNode[listItems.Length];

            for (int i = 0; i < listItems.Length; i++)
            {
                string listItem = listItems[i];
                params_[i] = new PurplizerDataNode() { Params = fetchParams(listItem) };
            }

            return params_;
        }

        /// <summary>
        /// Lazily yields the segments between separators and skips any separator whose preceding
        /// character is the escape character; that escape character stays in the segment. a|b\|c|d
        /// yields a, b\|c and d. An empty input yields one empty string, and a trailing separator
        /// yields a final empty segment.
        /// </summary>
        public static IEnumerable<string> SplitEX(string i_Input, string i_Separator, char i_EscapeCharacter)
        {
            int startOfSegment = 0, index = 0;
            while (index < i_Input.Length)
            {
                index = i_Input.IndexOf(i_Separator, index);
                // IndexOf returns -1 when no separator remains. The index > 0 test keeps that
                // case, and a separator at position 0, from reading before the start of the
                // string.
                if (index > 0 && i_Input[index - 1] == i_EscapeCharacter)
                {
                    index += i_Separator.Length;
                    continue;
                }
                if (index == -1)
                    break;

                yield return i_Input.Substring(startOfSegment, index - startOfSegment);
                index += i_Separator.Length;
                startOfSegment = index;
            }
            yield return i_Input.Substring(startOfSegment);
        }

        private Dictionary<string, string> parseReplyAndData(string i_Data)
        {
            Dictionary<string, string> dicRes = new Dictionary<string, string>();

            return dicRes;
        }

        /// <summary>
        /// Occurs when reply data from purplazer received
        /// </summary>
        public event EventHandler<PurplizerReplyDataEventArgs> ReplyDataReceived;

        /// <summary>
        /// fire when reply data from purplazer received
        /// </summary>
        /// <param name="i_ReplyData"></param>
        private void onReplyDataReceived_NOMT(PurplizerReplyData i_ReplyData)
        {
            m_Actions.CheckAsync();

            // Called straight from the data handler rather than through the action queue, so
            // subscribers run on whichever thread invoked that handler, once m_Actions.CheckAsync
            // has been called.
            if (ReplyDataReceived != null)
            {
                ReplyDataReceived(this, new PurplizerReplyDataEventArgs { PurplizerReplyData = i_ReplyData });
            }
        }
        
        /// <summary>
        /// Occurs when notification data from purplazer received
        /// </summary>
        public event EventHandler<PurplizerNotificationDataEventArgs> NotificationDataReceived;

        /// <summary>
        /// fire when notification data from purplazer received
        /// </summary>
        /// <param name="i_NotificationData"></param>
        private void onNotificationDataReceived_NOMT(PurplizerNotificationData i_NotificationData, string i_Network, string i_Username)
        {
            m_Actions.CheckAsync();

            if (NotificationDataReceived != null)
            {
                // NetworkID and ExpectedUsername are the Network and Account values extracted in
                // the data handler, or empty strings.
                NotificationDataReceived(this, new PurplizerNotificationDataEventArgs { PurplizerNotificationData = i_NotificationData, NetworkID = i_Network, ExpectedUsername = i_Username });
            }
        }

        internal ActionQueue Actions
        {
            get { return m_Actions; }
        }

        /// <summary>
        /// Wired in the constructor to the action queue's unhandled dispatcher exceptions. They are
        /// logged and not rethrown.
        /// </summary>
        private void errorOccurred(Exception e)
        {
            s_Logger.LogError("Error occured: " + e.ToLongString());
        }

        /// <summary>
        /// Delegates to the action queue. WriteLine_OMT calls this before doing anything else.
        /// </summary>
        public void CheckSync()
        {
            m_Actions.CheckSync();
        }

        /// <summary>
        /// Maps online-status text to eOnlineStatus. DoNotDisturb becomes Busy, and any unlisted
        /// text, including null, becomes Unknown.
        /// </summary>
        internal static eOnlineStatus ParseOnlineStatus(string i_OnlineStatusStr)
        {
            eOnlineStatus onlineStatus = eOnlineStatus.Unknown;

            switch (i_OnlineStatusStr)
            {
                case "Online":
                    onlineStatus = eOnlineStatus.Online;
                    break;
                case "Offline":
                    onlineStatus = eOnlineStatus.Offline;
                    break;
                case "DoNotDisturb":
                    onlineStatus = eOnlineStatus.Busy;
                    break;
                case "Away":
                    onlineStatus = eOnlineStatus.Away;
                    break;
                case "Unknown":
                default:
                    onlineStatus = eOnlineStatus.Unknown;
                    break;
            }

            return onlineStatus;
        }

        /// <summary>
        /// Maps disconnect-reason text to eDisconnectError. Any value other than the five mapped
        /// names, including null, becomes Unknown.
        /// </summary>
        internal static eDisconnectError ParseDisconnectReason(string i_DisconnectError)
        {
            eDisconnectError onlineStatus = eDisconnectError.Unknown;
            switch (i_DisconnectError)
            {
                case "AuthenticationFailed":
                    onlineStatus = eDisconnectError.AuthenticationFailed;
                    break;
                case "EncryptionError":
                    onlineStatus = eDisconnectError.EncryptionError;
                    break;
                case "InvalidUsername":
                    onlineStatus = eDisconnectError.InvalidUsername;
                    break;
                case "LoggedInOnOtherMachine":
                    onlineStatus = eDisconnectError.LoggedInOnOtherMachine;
                    break;
                case "NetworkError":
                    onlineStatus = eDisconnectError.NetworkError;
                    break;
                case "UknownConnectionError":
                default:
                    onlineStatus = eDisconnectError.Unknown;
                    break;
            }

            return onlineStatus;
        }
    }
}
