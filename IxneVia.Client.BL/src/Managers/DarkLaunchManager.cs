/*
 * Runs a simulated chat session whose behaviour comes from parameters the server sends. Initialize
 * creates two non-reentrant timers and starts only the two-hour parameter timer. Each parameter
 * tick fetches the parameters, then parses them on the sync queue into per-session fields such as
 * user type, servers, session length, roster size and probabilities. It starts the two-minute
 * simulation timer only when Darklaunch is "on" and a session name is set. Simulation ticks
 * reconnect to a random server while disconnected, and while connected they send friend requests,
 * mood changes and messages by random draw. endSession stops the simulation, signs out, audits the
 * session and resets the session fields.
 */
using System;
using System.Linq;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.PurplizerAdapters;
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Enums;
using System.Threading;
using IxneVia.Client.BL.Framework.Settings;

namespace IxneVia.Client.BL.Managers
{
    public class DarkLaunchManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private ExtendedTimer m_SimulationCycleTimer;
        private ExtendedTimer m_XMPPParamsCycleTimer;
        /// <summary>
        /// DateTime.MaxValue, which endSession sets, turns off the expiry check in
        /// simulationCycleTick until the next parse sets a real end time.
        /// </summary>
        private DateTime m_EndSessionTime;
        private DateTime m_SessionStartTime;
        private ActionQueue m_Actions;
        private double m_ProbabiltyStatusChange;
        private double m_ProbabiltySendOnlineMessage;
        private double m_ProbabiltySendOfflineMessage;
        private string[] m_ServersList;
        /// <summary>
        /// Becomes true once a fetched friend list has at least 50 entries. Until then, every
        /// roster top-up fetches the list again. endSession resets it.
        /// </summary>
        private bool last50LoginsCached = false;
        private string[] m_Last50Logins;
        private int m_RosterSize;
        private int m_FriendRequestsMaximumBulkSize;
        /// <summary>
        /// Counts consecutive disconnected ticks. Connecting or ending the session resets it. Ticks
        /// with counts 0 to 5 each try to reconnect, and the seventh disconnected tick ends the
        /// session.
        /// </summary>
        private int m_ReconnectRetries;
        private int m_MinimumSessionTimeInMins;
        private int m_MaximumSessionTimeInMins;

        private string m_UserType = "";
        /// <summary>
        /// Empty means no active session. A simulation tick that sees it empty ends the session and
        /// does nothing else.
        /// </summary>
        private string m_CurrentDarkLaunchSessionName = "";
        private Random m_Random = new Random();

        public PurplizerServiceBase PurplizerServiceBase
        {
            get;
            set;
        }

        public DarkLaunchManager(IxneVia.BL.Interfaces.Synchronization.ISynchronizationContext i_SyncContext)
        {
            m_Actions = new ActionQueue(i_SyncContext, typeof(DarkLaunchManager).Name);

            m_Actions.ThreadDispatcherUnhandledException += (s, e) =>
            {
                LogInfo("Error occured: " + e.Exception.ToLongString());
            };
        }

        /// <summary>
        /// Must run before any tick or shutdown event, because endSession stops
        /// m_SimulationCycleTimer and would fail while the timer is null.
        /// </summary>
        public void Initialize()
        {
            m_SimulationCycleTimer = new ExtendedTimer()
            {
                AllowReentrant = false,
                OnTimer = (sender, e) => { simulationCycleTick(); },
                IntervalMilli = 120000,
            };

            m_XMPPParamsCycleTimer = new ExtendedTimer()
            {
                AllowReentrant = false,
                OnTimer = (sender, e) => { paramsCycleTick(); },
                IntervalMilli = 120000 * 60, //2 hours
            };

            LoginSession.Instance.IxneviaShutsDown += Instance_IxneviaShutsDown;
            m_XMPPParamsCycleTimer.StartNow();
        }

        /// <summary>
        /// Stops the parameter timer. endSession stops the simulation timer.
        /// </summary>
        private void Instance_IxneviaShutsDown(object sender, EventArgs e)
        {
            m_XMPPParamsCycleTimer.Stop();
            endSession();
        }

        /// <summary>
        /// The blocking fetch runs on the timer's thread, and only the parsing and session changes
        /// run as a sync action. When the "Darklaunch" key is missing, nothing changes and a
        /// running session continues.
        /// </summary>
        private void paramsCycleTick()
        {
            try
            {
                JavaScriptObject jsonParams = LoginSession.Instance.IxneviaService.GetXMPPParamsBlocking();

                m_Actions.RegisterSyncAction(() =>
                {
                    if (jsonParams != null && jsonParams.ContainsKey("Darklaunch"))
                    {
                        // Any value other than "on", compared ignoring case, ends the session.
                        if (jsonParams["Darklaunch"].ToString().ToLower() == "on")
                        {
                            try
                            {
                                parseDarkLaunchParams(jsonParams);
                            }
                            catch (Exception e)
                            {
                                LogInfo("Unable to parse xmpp dark launch json params: " + e);
                                endSession();
                                return;
                            }

                            // Parsing may have ended the session and cleared the name, and in that
                            // case the simulation timer is not started.
                            if (!string.IsNullOrEmpty(m_CurrentDarkLaunchSessionName))
                            {
                                m_SimulationCycleTimer.StartNow();
                            }
                        }
                        else
                        {
                            endSession();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LogInfo("Unable to parse xmpp dark launch json params: " + ex);
            }
        }

        private void simulationCycleTick()
        {
            m_Actions.RegisterSyncAction(() =>
            {
                // Ends the session when none is active or when no chat service has been set.
                if (string.IsNullOrEmpty(m_CurrentDarkLaunchSessionName) || PurplizerServiceBase == null)
                {
                    endSession();
                    return;
                }

                if (PurplizerServiceBase.Model.ConnectionStatus == eCSConnectionStatus.DISCONNECTING || 
                    PurplizerServiceBase.Model.ConnectionStatus == eCSConnectionStatus.DISCONNECTED)
                {
                    //Server disconnected
                    if (m_ReconnectRetries > 5)
                    {
                        endSession();
                        return;
                    }

                    // Random.Next excludes its upper bound, so the index ranges over all servers
                    // in the list, from 0 to Count - 1.
                    int randomIndex = m_Random.Next(0, m_ServersList.Count());
                    (PurplizerServiceBase as IxneVia.Client.BL.IxneviaChatAdapters.IxneviaChatService).PurplizerNetworkServer = m_ServersList[randomIndex];
                    // Logs in again under the OW_Name setting and counts the attempt.
                    PurplizerServiceBase.AuthorizeClientLogin(SettingsBL.StaticGeneral.OW_Name, "DARK_LAUNCH_PASSWORD_PLACEHOLDER");
                    m_ReconnectRetries++;
                }
                else if (PurplizerServiceBase.Model.ConnectionStatus == eCSConnectionStatus.CONNECTED)
                {
                    //Client is connected to the server
                    m_ReconnectRetries = 0;

                    // Applies the deadline set at parse time. The check runs only while connected,
                    // so a session can outlive its deadline while reconnecting.
                    if ((m_EndSessionTime != DateTime.MaxValue) && (DateTime.Now > m_EndSessionTime))
                    {
                        endSession();
                        return;
                    }

                    //Fetch roster
                    if (PurplizerServiceBase.Buddies != null && PurplizerServiceBase.Buddies.Count <= m_RosterSize)
                    {
                        int amountOfBuddiesToFetch = m_RosterSize - PurplizerServiceBase.Buddies.Count;
                        m_Actions.RegisterAsyncAction(() =>
                        {
                            if (!last50LoginsCached || m_Last50Logins == null)
                            {
                                // The service call blocks, so it runs in the async action, and the
                                // friend requests go back to the sync queue.
                                m_Last50Logins = LoginSession.Instance.IxneviaService.GetXMPPFriendListBlocking();
                            }

                            if (m_Last50Logins.Length > 49)
                            {
                                last50LoginsCached = true;
                            }

                            m_Actions.RegisterSyncAction(() =>
                            {
                                // The loop is bounded by the bulk size, the shortfall and the list
                                // length. For example, a bulk size of 3, a shortfall of 5 and a
                                // list of 50 send at most 3 requests. It skips the logged-in
                                // user's own name, ignoring case, and names already in the roster,
                                // which are compared with case-sensitive equality.
                                for (int i = 0; i < Math.Min(Math.Min(m_FriendRequestsMaximumBulkSize, amountOfBuddiesToFetch), m_Last50Logins.Length); i++)
                                {
                                    if (m_Last50Logins[i].ToLower() != PurplizerServiceBase.Model.LoggedInUser.DisplayName.ToLower())
                                    {
                                        var lastUser = PurplizerServiceBase.Buddies.FirstOrDefault(buddy => buddy.DisplayName == m_Last50Logins[i]);

                                        if (lastUser == null)
                                        {
                                            PurplizerServiceBase.SendFriendshipRequest(m_Last50Logins[i], "");
                                        }
                                    }
                                }
                            });
                        });
                    }

                    // NextDouble returns a value in [0, 1), so a probability of 0.2 changes the
                    // mood on about one tick in five.
                    double random = m_Random.NextDouble();

                    //Set status
                    if (random <= m_ProbabiltyStatusChange)
                    {
                        PurplizerServiceBase.SetMoodText("Dark Launch! (" + random + ")");
                    }

                    //Send message to online buddy
                    random = m_Random.NextDouble();
                    // The condition random >= 1 - p also has chance p. For example, p = 0.1 passes
                    // for draws in [0.9, 1).
                    if (random >= (1 - m_ProbabiltySendOnlineMessage))
                    {
                        if (PurplizerServiceBase.Buddies.Count > 0)
                        {
                            // Always picks the first online buddy, so the same buddy receives
                            // messages while they stay online.
                            var onlineBuddy = PurplizerServiceBase.Buddies.FirstOrDefault(buddy => buddy.OnlineStatus == eOnlineStatus.ONLINE);
                            if (onlineBuddy != null)
                            {
                                PurplizerServiceBase.SetTypingState_OMT(null, eTypingState.STARTED_TYPING, onlineBuddy);
                                // Sends the typing indicator, waits two seconds in an async
                                // action, then sends the message and stops typing on the sync
                                // queue.
                                m_Actions.RegisterAsyncAction(() =>
                                {
                                    Thread.Sleep(2000);
                                    m_Actions.RegisterSyncAction(() =>
                                    {
                                        PurplizerServiceBase.SetTypingState_OMT(null, eTypingState.STARTED_TYPING, onlineBuddy);

                                        PurplizerChatMessageBase probe_message = new PurplizerChatMessageBase("Dark launch random message - Dark launch random message - Dark launch random message -" + random, null, PurplizerServiceBase.Model.LoggedInUser as IChattable);
                                        PurplizerServiceBase.SendMessageToAccount_OMT(probe_message, onlineBuddy);
                                        PurplizerServiceBase.SetTypingState_OMT(null, eTypingState.STOPPED_TYPING, onlineBuddy);
                                    });
                                }
                                );
                            }
                        }
                    }

                    //Send message to offline buddy
                    random = m_Random.NextDouble();
                    // Offline buddies get the message at once, with no typing indicator.
                    if (random <= m_ProbabiltySendOfflineMessage)
                    {
                        if (PurplizerServiceBase.Buddies.Count > 0)
                        {
                            var offlineBuddy = PurplizerServiceBase.Buddies.FirstOrDefault(buddy => buddy.OnlineStatus == eOnlineStatus.OFFLINE);
                            if (offlineBuddy != null)
                            {
                                PurplizerChatMessageBase probe_message = new PurplizerChatMessageBase("Dark launch random offline message - " + random, null, PurplizerServiceBase.Model.LoggedInUser as IChattable);
                                PurplizerServiceBase.SendMessageToAccount_OMT(probe_message, offlineBuddy);
                            }
                        }
                    }
                }
            });
        }

        private void parseDarkLaunchParams(JavaScriptObject json)
        {
            string darkLaunchSessionName;
            if (json.ContainsKey("DarklaunchSession"))
            {
                darkLaunchSessionName = json["DarklaunchSession"].ToString();

                // A session name that differs, ignoring case, from the running session ends that
                // session and skips the rest of the parse. When the key is absent, the current
                // name is kept.
                if(!string.IsNullOrEmpty(m_CurrentDarkLaunchSessionName) && !(m_CurrentDarkLaunchSessionName.ToLower().Equals(darkLaunchSessionName.ToLower())))
                {
                    endSession();
                    return;
                }

                m_CurrentDarkLaunchSessionName = darkLaunchSessionName;
            }

            JavaScriptObject usertypeObject = (JavaScriptObject)json["UserTypes"];

            // Picks a user type by subtracting each probability from one draw until the draw goes
            // negative. For example, probabilities 0.3 and 0.7 with a draw of 0.5 give 0.2 and
            // then -0.5, which selects the second type. If the draw never goes negative,
            // m_UserType keeps its earlier value.
            double random = m_Random.NextDouble();

            for (int i = 0; i < usertypeObject.Count; i++)
            {
                var currentKVP = usertypeObject.ElementAt(i);

                double currentProbability = (double)(currentKVP.Value as JavaScriptObject)["Probability"];
                random -= currentProbability;

                if (random < 0)
                {
                    m_UserType = usertypeObject.ElementAt(i).Key.ToString();
                    break;
                }
            }

            JavaScriptArray servers = (JavaScriptArray)json["Servers"];

            m_ServersList = new string[servers.Count];

            for (int i = 0; i < servers.Count; i++)
            {
                m_ServersList[i] = (servers[i] as JavaScriptObject)["Address"].ToString();
            }

            JavaScriptObject userType = usertypeObject[m_UserType] as JavaScriptObject;

            if (userType != null)
            {
                userType["MinimumSessionTimeInMins"].GetType();
                m_MinimumSessionTimeInMins = Convert.ToInt32(userType["MinimumSessionTimeInMins"]);
                m_MaximumSessionTimeInMins = Convert.ToInt32(userType["MaximumSessionTimeInMins"]);

                // Random.Next excludes the maximum, so 10 and 20 give 10 to 19 minutes. A minimum
                // above the maximum throws, and the caller then ends the session.
                int sessionTimeInMins = m_Random.Next(m_MinimumSessionTimeInMins, m_MaximumSessionTimeInMins);
                m_EndSessionTime = DateTime.Now.AddMinutes(sessionTimeInMins);
                m_SessionStartTime = DateTime.Now;

                // A maximum of 0 turns off the session. endSession then replaces the end time just
                // set with MaxValue.
                if (m_MaximumSessionTimeInMins == 0)
                {
                    endSession();
                    return;
                }

                m_ProbabiltyStatusChange = Convert.ToDouble(userType["ProbabilityStatusChange"]);

                JavaScriptObject roster = userType["Roster"] as JavaScriptObject;

                int minimumRosterSize = Convert.ToInt32(roster["MinimumRosterSize"]);
                int maximumRosterSize = Convert.ToInt32(roster["MaximumRosterSize"]);
                // As with session length, the roster target excludes its maximum.
                m_RosterSize = m_Random.Next(minimumRosterSize, maximumRosterSize);

                m_FriendRequestsMaximumBulkSize = Convert.ToInt32(roster["FriendRequestsMaximumBulkSize"]);

                JavaScriptObject messages = userType["Messages"] as JavaScriptObject;

                m_ProbabiltySendOnlineMessage = Convert.ToDouble(messages["ProbabilitySendMessageToOnlineBuddy"]);
                m_ProbabiltySendOfflineMessage = Convert.ToDouble(messages["ProbabilitySendMessageToOfflineBuddy"]);
            }
        }

        /// <summary>
        /// Callers run it on shutdown, on a parse failure, on "off", on a session name change,
        /// after too many retries and at expiry.
        /// </summary>
        private void endSession()
        {
            m_SimulationCycleTimer.Stop();

            // Signs out only when a user is logged in.
            if (PurplizerServiceBase != null && PurplizerServiceBase.Model != null && PurplizerServiceBase.Model.LoggedInUser != null)
            {
                PurplizerServiceBase.SignOut();
            }

            if (!string.IsNullOrEmpty(m_CurrentDarkLaunchSessionName))
            {
                // Audits the planned length, not the time that actually passed. The end time is
                // taken just before the start time, so a pick of 15 minutes gives slightly under
                // 15, which the ceiling rounds back to 15.
                int sessionTimeInMins = (int)Math.Ceiling((m_EndSessionTime - m_SessionStartTime).TotalMinutes);

                IxneVia.Client.BL.Framework.Logging.GAnalyticsAuditerHelper.AuditEvent(
                    "DL Session - " + m_CurrentDarkLaunchSessionName,
                    "User Type - " + m_UserType, 
                    sessionTimeInMins, 
                    IxneVia.Client.CommonUtils.GAuditing.eEventCategories.DarkLaunch);
            }

            m_EndSessionTime = DateTime.MaxValue;

            m_CurrentDarkLaunchSessionName = "";
            m_ReconnectRetries = 0;
            last50LoginsCached = false;
        }

        /// <summary>
        /// Also receives errors from the action queue, which are logged at info level.
        /// </summary>
        public static void LogInfo(string i_Message, params object[] i_Args)
        {
            s_Logger.LogInfo(i_Message, i_Args);
        }

        public static void LogVerbose(string i_Message, params object[] i_Args)
        {
            s_Logger.LogVerbose(i_Message, i_Args);
        }

    }
}
