/*
 * Bridges a TeamSpeak 3 client, reached through a LorriFen.TSWapper COM object, to the
 * application. It connects, watches the link, mirrors the current server, channel and channel
 * members, and raises events for member changes, text messages, pokes and connection status. The
 * OnTS handlers copy data out of COM objects on the calling thread, release those objects, and
 * queue most state changes through m_Actions. ConnectToClient starts the session and arms a
 * watcher timer. Failures go through HandleComException, which drops the wrapper, resets session
 * state and retries a limited number of times. TCUser and the EventArgs classes carry member and
 * message data to listeners.
 */
using IxneVia.BL.Interfaces.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.SharedFramework;
using System.Runtime.InteropServices;
using System.Windows;
using System.Runtime.Serialization.Json;
using System.Diagnostics;
using System.Timers;
using System.ComponentModel;
using System.Web.UI;
using IxneVia.BL.Interfaces.DataStructures;
using LorriFen;
using IxneVia.Client.CommonUtils.Logging;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.TeamSpeakAdapters
{
    /// <summary>
    /// Event data pairing a TeamSpeakAccount with a channel status value.
    /// </summary>
    public class TeamSpeakAccountChannelStatusEventArgs : EventArgs
    {
        public TeamSpeakAccount TeamSpeakAccount { get; set; }
        public eTeamSpeakAccountChannelStatus TeamSpeakAccountChannelStatus { get; set; }
    }

    public partial class TS3ClientAPI : IDisposable
    {
        /// <summary>
        /// HandleComException retries ConnectToClient only while the incremented m_ReconnectCounter
        /// is at most this value. A successful OnTSConnectedToClient resets the counter.
        /// </summary>
        private const int MAX_RECONNECT_TRIES = 2;
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// All callbacks enqueue their updates here with RegisterSyncAction. The updates to
        /// ChannelList, the channel name and the status then run through this queue rather than on
        /// the thread that delivered the callback.
        /// </summary>
        protected IxneVia.Client.CommonUtils.SharedFramework.ActionQueue m_Actions;
        internal ActionQueue Actions
        {
            get { return m_Actions; }
        }

        /// <summary>
        /// Polls the helper every 5000 ms. It is non-reentrant, so a slow probe is never overlapped
        /// by the next tick. It is not started by the constructor.
        /// </summary>
        private ExtendedTimer m_TSHelperProcessWatcher;

        /// <summary>
        /// These hold the identity of the session last reported by the wrapper, and 0 means none.
        /// Callbacks compare incoming server ids against m_CurrentServerConnectionID to ignore
        /// other servers.
        /// </summary>
        private ulong m_CurrentServerConnectionID;
        private ulong m_CurrentChannelID;
        private ulong m_CurrentClientID;
        private string m_CurrentClientName;
        private string m_CurrentServerName;
        /// <summary>
        /// Counts consecutive recovery attempts. HandleComException increments it and a successful
        /// connect callback sets it back to 0.
        /// </summary>
        private int m_ReconnectCounter;
        /// <summary>
        /// Creates the action queue, an empty member list and the idle watcher timer. It also kills
        /// helper processes when the WPF application exits, which means Application.Current must be
        /// non-null when this runs.
        /// </summary>
        public TS3ClientAPI(ISynchronizationContext i_SyncContext)
        {
            m_ReconnectCounter = 0;
            m_Actions = new IxneVia.Client.CommonUtils.SharedFramework.ActionQueue(i_SyncContext, typeof(TS3ClientAPI).Name, true);
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) =>
            {
                s_Logger.LogError("TS3ClientAPI Unhandeled exception occurred: " + args.Exception?.ToString());
            };
            ChannelList = new BOCDictionary<TCUser>();

            m_TSHelperProcessWatcher = new ExtendedTimer() { AllowReentrant = false, IntervalMilli = 5000, OnTimer = (sender, e) => checkTSIxneviaHelperProcess() };
            Application.Current.Exit += (a, b) => KillTsHelper();
        }

        /// <summary>
        /// Releases the wrapper once; m_Disposed makes later calls no-ops. The finalizer also calls
        /// this, so ClearTSComObject can run on the finalizer thread.
        /// </summary>
        public virtual void Dispose()
        {
            if (!m_Disposed)
            {
                ClearTSComObject();

                m_Disposed = true;
            }
        }
        ~TS3ClientAPI()
        {
            Dispose();
        }

        #region New TSWapper

        /// <summary>
        /// Lazily created wrapper. Code that must not create one as a side effect reads this field
        /// directly instead of the property.
        /// </summary>
        private LorriFen.TSWapper m_TSComObject;
        /// <summary>
        /// Reading this property creates the wrapper through InitTSTSComObject when the field is
        /// null. So even queries such as TSBinLocation or IsTSRunning can bring a new wrapper into
        /// existence.
        /// </summary>
        private LorriFen.TSWapper TSComObject
        {
            get
            {
                if (m_TSComObject == null)
                {
                    InitTSTSComObject();
                }
                return m_TSComObject;
            }
        }


        /// <summary>
        /// Id of the current process. ConnectToClient fills it and each watcher probe passes it to
        /// InitializeTSConnection.
        /// </summary>
        private uint m_ProcessHanlde;

        /// <summary>
        /// Returns the location reported by the wrapper. A null or empty result still discards the
        /// wrapper and is returned as is. An exception discards the wrapper and yields
        /// string.Empty.
        /// </summary>
        public string TSBinLocation
        {
            get
            {
                try
                {
                    var loc = TSComObject.GetTSBinLocation();
                    if (string.IsNullOrEmpty(loc))
                    {
                        ClearTSComObject();
                    }
                    return loc;
                }
                catch (Exception)
                {
                    ClearTSComObject();
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Asks the wrapper to launch the client. A non-zero return is only logged and the
        /// connection status is not touched. An exception discards the wrapper.
        /// </summary>
        public void RunTSClient(bool inGame)
        {
            try
            {
                var res = TSComObject.RunClient(inGame);
                if (res != 0)
                {
                    s_Logger.LogError("RunTSClient error: " + res.ToString());
                }
            }
            catch (Exception e)
            {
                s_Logger.LogError("RunTSClient exception: " + e.ToString());
                ClearTSComObject();
            }
        }

        /// <summary>
        /// True only when the wrapper reports the client running. A false answer or an exception
        /// discards the wrapper. Because the getter creates a wrapper on demand, the null check
        /// only matters if creation leaves the field null.
        /// </summary>
        public bool IsTSRunning
        {
            get
            {
                try
                {
                    if (TSComObject == null) return false;
                    var res = TSComObject.IsClientRunning();
                    if (!res)
                    {
                        ClearTSComObject();
                    }
                    return res;
                }
                catch (Exception)
                {
                    ClearTSComObject();
                }
                return false;
            }
        }

        /// <summary>
        /// Central recovery path: drop the wrapper and clear the session with server id 0. If the
        /// status is already Disconnected, as after DisconnectFromClient or OnTSConnectionLost, it
        /// stops there. Otherwise it sets ConnectionError and stops the watcher. ConnectToClient
        /// can proceed in that state because IsConnecting does not count ConnectionError. With the
        /// limit of 2, failures one and two retry (counter 1 and 2). The third failure raises the
        /// counter to 3 and leaves the status at ConnectionError.
        /// </summary>
        private void HandleComException()
        {
            try
            {
                ClearTSComObject();

                resetConnection(0);

                if (TCConnectionStatus == eTCConnectionStatus.Disconnected)
                    return;

                TCConnectionStatus = eTCConnectionStatus.ConnectionError;
                m_TSHelperProcessWatcher.Stop();

                if (++m_ReconnectCounter <= MAX_RECONNECT_TRIES)
                {
                    s_Logger.LogInfo("TS connection  helper error.. try to reconnect: " + m_ReconnectCounter.ToString());
                    // The retry always asks for the in-game mode, whatever mode the first connect
                    // used.
                    ConnectToClient(true);
                }

            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("TS HandleComException error", ex);
                m_TSHelperProcessWatcher.Stop();
                TCConnectionStatus = eTCConnectionStatus.ConnectionError;
            }
        }

        /// <summary>
        /// Called from outside when the helper process exits. Recovery runs only if a wrapper
        /// exists, so an exit after disconnect is ignored.
        /// </summary>
        public void HandleHelperProcessQuit()
        {
            s_Logger.LogInfo(string.Format("HandleHelperProcessQuit: [{0}]", m_TSComObject != null));
            if (m_TSComObject != null)
            {
                HandleComException();
            }

        }

        /// <summary>
        /// Kills every process named IxneviaTSHelper and waits up to 100 ms for each. It ignores
        /// per-process errors and any outer failure, so application shutdown is never interrupted
        /// by this handler.
        /// </summary>
        private void KillTsHelper()
        {
            try
            {

                var helperProcesses = Process.GetProcessesByName("IxneviaTSHelper");
                if (helperProcesses != null)
                {
                    foreach (var process in helperProcesses)
                    {
                        try
                        {
                            process.Kill();
                            process.WaitForExit(100);
                        }
                        catch (Win32Exception winException)
                        {

                        }
                        catch (InvalidOperationException invalidException)
                        {

                        }
                    }

                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Watcher tick. With no wrapper it stops the timer and returns. Otherwise it calls
        /// InitializeTSConnection again in in-game mode and ignores the return code, so only an
        /// exception counts as failure. ConnectToClient arms the first tick 10000 ms after a
        /// connect starts. If the status is still Connecting at that tick, no connect callback
        /// arrived in time and recovery is queued.
        /// </summary>
        private void checkTSIxneviaHelperProcess()
        {
            try
            {
                if (m_TSComObject == null)
                {
                    m_TSHelperProcessWatcher.Stop();
                    return;
                }
                m_TSComObject.InitializeTSConnection(m_ProcessHanlde, true);
                if (TCConnectionStatus == eTCConnectionStatus.Connecting)
                {
                    // Recovery is queued so that it runs on the action queue, not on the timer
                    // thread.
                    m_Actions.RegisterSyncAction(() => { HandleComException(); });
                }
            }
            catch (Exception e)
            {
                s_Logger.LogError("checkTSIxneviaHelperProcess failed!, " + e.ToString());
                // The queued recovery swallows its own exceptions, so a failing recovery cannot
                // become an unhandled exception on the queue.
                m_Actions.RegisterSyncAction(() =>
                {
                    try
                    {
                        HandleComException();
                    }
                    catch
                    {

                    }
                });
            }

        }

        #region TS Callbacks

        /// <summary>
        /// The watcher is stopped at once on the callback thread so no probe races the teardown.
        /// The queued part drops the wrapper, clears the session and ends at Disconnected. With
        /// that status, a later HandleComException returns early instead of retrying.
        /// </summary>
        private void OnTSConnectionLost()
        {
            s_Logger.LogInfo("OnTSConnectionLost");
            m_TSHelperProcessWatcher.Stop();
            m_Actions.RegisterSyncAction(() =>
            {

                s_Logger.LogInfo("OnTSConnectionLost");
                ClearTSComObject();

                resetConnection(0);
                TCConnectionStatus = eTCConnectionStatus.Disconnected;
            });
        }

        /// <summary>
        /// Talk state is applied only to members already in ChannelList for the current server;
        /// unknown clients are ignored.
        /// </summary>
        private void OnTSTalkStatusChangeEvent(ulong serverId, ulong ClientId, bool isTalking, bool isWhisper)
        {
            m_Actions.RegisterSyncAction(() =>
            {
                if (serverId == m_CurrentServerConnectionID)
                {
                    TCUser TCClient = this.ChannelList.FirstOrDefault(user => user.clientId == ClientId);
                    if (TCClient != null)
                    {
                        TCClient.IsTalking = isTalking;
                        onTCUserChanged(TCClient, eTCUserChangedReason.PropertiesChanged);
                    }
                }
            });
        }

        /// <summary>
        /// Messages whose sender id equals our own client id are dropped before queuing. The check
        /// reads m_CurrentClientID on the calling thread.
        /// </summary>
        private void OnTSTextMessageEvent(ulong serverId, short targetMode, ulong toId, ulong fromId, string fromName, string message)
        {
            //ignore our own messages..
            if (m_CurrentClientID == fromId)
                return;

            m_Actions.RegisterSyncAction(() =>
            {
                // Server id and target mode are narrowed to uint and client ids to ushort, which
                // keeps only the low 16 bits; for example, 70000 becomes 4464. The invoker unique
                // identifier is passed as an empty string.
                onTCTextMessageEvent((uint)serverId, (ControllDllWrapper.TextMessageTargetMode)(uint)targetMode, (ushort)toId, (ushort)fromId, fromName, "", message);
            });
        }

        /// <summary>
        /// Pokes are forwarded for any server without comparing serverId to the current one.
        /// </summary>
        private void OnTSClientPokeEvent(ulong serverId, ulong fromClientId, string pokerName, string message)
        {
            m_Actions.RegisterSyncAction(() =>
            {
                onTCPokeClientEvent(pokerName, message, fromClientId);
            });
        }

        /// <summary>
        /// Only a disconnect from the current server matters. resetConnection(serverId) keeps that
        /// server id but clears the client, channel and member list. The status drops back to
        /// ConnectedToTeamSpeak rather than Disconnected.
        /// </summary>
        private void OnTSServerDisconnected(ulong serverId)
        {
            m_Actions.RegisterSyncAction(() =>
            {
                if (m_CurrentServerConnectionID == serverId)
                {
                    resetConnection(serverId);
                    this.TCConnectionStatus = eTCConnectionStatus.ConnectedToTeamSpeak;
                }
            });
        }

        /// <summary>
        /// Stores the session fields immediately on the callback thread. If the client sits in a
        /// channel (non-zero id), it queues three steps: set the channel name, empty the member
        /// list, and request the member list. The reply arrives in OnTSChannelClientList. A request
        /// failure inside the queued action goes through recovery. A failure reading serverInfo is
        /// only logged.
        /// </summary>
        private void OnTSServerConnected(LorriFen.TSServerInfo serverInfo)
        {
            try
            {
                m_CurrentServerConnectionID = serverInfo.serverId;
                m_CurrentChannelID = serverInfo.ChannelId;
                m_CurrentClientID = serverInfo.ClientId;
                m_CurrentClientName = serverInfo.ClientName;
                m_CurrentServerName = serverInfo.ServerName;
                string channelName = serverInfo.ChannelName;
                if (m_CurrentChannelID != 0)
                {
                    m_Actions.RegisterSyncAction(() =>
                    {
                        this.CurrentChannelName = channelName;

                        this.ChannelList.Clear();


                        try
                        {
                            TSComObject.RequestChannelClientList(m_CurrentServerConnectionID, m_CurrentChannelID);
                        }
                        catch (Exception ex)
                        {
                            s_Logger.LogError("RequestChannelClientList Error: ", ex.ToString());
                            HandleComException();
                        }

                    });
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogError("OnTSServerConnected: {0}", ex.Message);
            }
            finally
            {
                // serverInfo is released here whatever happens. That is why everything the queued
                // lambda needs is copied into fields and locals first, since the lambda runs after
                // the release.
                Marshal.ReleaseComObject(serverInfo);
            }
        }


        /// <summary>
        /// Result of the connection attempt started by ConnectToClient. On success it sets
        /// ConnectedToTeamSpeak, clears the retry count and starts the watcher at once. On failure
        /// it sets ConnectionError and drops the wrapper without further retries. Only a failure to
        /// enqueue is caught here.
        /// </summary>
        private void OnTSConnectedToClient(bool success, ulong error, string errorMsg)
        {
            s_Logger.LogInfo(string.Format("OnTSConnectedToClient: {0}-{1}-{2}", success, error, errorMsg));
            try
            {

                m_Actions.RegisterSyncAction(() =>
                {
                    if (success)
                    {
                        this.TCConnectionStatus = eTCConnectionStatus.ConnectedToTeamSpeak;
                        m_ReconnectCounter = 0;
                        m_TSHelperProcessWatcher.StartNow();
                    }
                    else
                    {

                        s_Logger.LogError("Error connecting to TS3 {0}-{1}", error, errorMsg);
                        this.TCConnectionStatus = eTCConnectionStatus.ConnectionError;
                        ClearTSComObject();

                    }
                });

            }
            catch (Exception ex)
            {
                s_Logger.LogError("OnTSConnectedToClient Error:", ex.ToString());
            }


        }

        /// <summary>
        /// Updates for other servers are ignored. A non-zero TalkPower is taken as talking. Values
        /// are copied before clientInfo is released in finally. The queued update touches only
        /// members already listed, and it raises PropertiesChanged even when no value changed.
        /// Exceptions here are swallowed without logging.
        /// </summary>
        private void OnTSClientUpdated(LorriFen.TSClientInfo clientInfo)
        {
            try
            {
                if (clientInfo.serverId != m_CurrentServerConnectionID)
                {
                    return;
                }

                uint clientId = clientInfo.Id;
                bool IsTalking = clientInfo.TalkPower != 0;
                bool IsAway = clientInfo.IsAway;
                string NickName = clientInfo.Name;
                bool IsInputMuted = clientInfo.InputMuted;
                bool IsOutputMuted = clientInfo.OutputMuted;
                m_Actions.RegisterSyncAction(() =>
                {
                    TCUser TCClient = this.ChannelList.FirstOrDefault(user => user.clientId == clientId);
                    if (TCClient != null)
                    {
                        TCClient.IsTalking = IsTalking;
                        TCClient.IsAway = IsAway;
                        TCClient.NickName = NickName;
                        TCClient.IsInputMuted = IsInputMuted;
                        TCClient.IsOutputMuted = IsOutputMuted;

                        onTCUserChanged(TCClient, eTCUserChangedReason.PropertiesChanged);
                    }
                });

            }
            catch (Exception ex)
            {
            }
            finally
            {
                Marshal.ReleaseComObject(clientInfo);
            }
        }

        /// <summary>
        /// Re-requests server info and the member list for the current ids. The replies arrive
        /// through OnTSRequestServerInfo and OnTSChannelClientList. Any exception starts recovery.
        /// </summary>
        private void RequestNewChannelInfo()
        {
            try
            {
                this.TSComObject.RequestServerInfo(m_CurrentServerConnectionID);
                this.TSComObject.RequestChannelClientList(m_CurrentServerConnectionID, m_CurrentChannelID);
            }
            catch (Exception ex)
            {
                s_Logger.LogError("RequestNewChannelInfo: ", ex.ToString());
                HandleComException();
            }
        }

        /// <summary>
        /// Moves are handled only for the current server. When our own client moves, the session is
        /// cleared, the new channel id is stored, and fresh info is requested. Moves of other
        /// clients go to handleClientMoved with the id narrowed to ushort.
        /// </summary>
        private void OnTSClientMoveEvent(ulong serverId, ulong ClientId, ulong oldChannelId, ulong newChannelId, string ClientName, string message)
        {
            m_Actions.RegisterSyncAction(() =>
            {
                if (serverId == m_CurrentServerConnectionID)
                {
                    if (ClientId == m_CurrentClientID)
                    {
                        resetConnection(serverId);
                        // This must follow resetConnection, which zeroes m_CurrentChannelID. In
                        // the other order the requests would go out for channel 0 and
                        // OnTSRequestServerInfo would reject the reply.
                        this.m_CurrentChannelID = newChannelId;

                        RequestNewChannelInfo();
                    }
                    else
                    {
                        handleClientMoved(serverId, (ushort)ClientId, oldChannelId, newChannelId, ClientName);
                    }

                }
            });
        }

        /// <summary>
        /// Builds a separate list on the callback thread, copying and releasing each COM entry. The
        /// queued part adds only the entries ChannelList does not already contain, then sets
        /// ConnectedToChannel. Nothing is removed here; earlier steps clear the list before each
        /// request. An exception while reading the list starts recovery on the calling thread.
        /// </summary>
        private void OnTSChannelClientList(LorriFen.ClientListResult clientList)
        {
            var channelList = new BOCDictionary<TCUser>();
            try
            {
                uint ClientListCount = clientList.count;
                for (ushort i = 0; i < ClientListCount; i++)
                {
                    LorriFen.TSClientInfo client = clientList[i];
                    TCUser TCClient = new TCUser
                    {
                        clientId = (ushort)client.Id,
                        IsAway = client.IsAway,
                        NickName = client.Name,
                        ClientTalkPower = (int)client.TalkPower,
                        IsInputMuted = client.InputMuted,
                        IsOutputMuted = client.OutputMuted,
                        IsTalking = client.TalkPower != 0,
                    };
                    // A failing Add is logged and that entry is skipped. The entry's COM object is
                    // released either way.
                    try
                    {
                        channelList.Add(TCClient);
                    }
                    catch (Exception e)
                    {
                        s_Logger.LogError("OnTSChannelClientList error: " + e.ToString());
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(client);
                    }

                }

                m_Actions.RegisterSyncAction(() =>
                {
                    try
                    {
                        // Any failure while merging is swallowed, so the status still advances to
                        // ConnectedToChannel.
                        foreach (var client in channelList)
                        {
                            if (!ChannelList.ContainsItem(client))
                            {
                                ChannelList.Add(client);
                            }
                        }
                    }
                    catch
                    {

                    }

                    this.TCConnectionStatus = eTCConnectionStatus.ConnectedToChannel;
                });
            }
            catch (Exception ex)
            {
                s_Logger.LogError(string.Format("OnTSChannelClientList error: {0}", ex.ToString()));
                HandleComException();
            }
            finally
            {
                // A full collection runs before the list object is released. Errors from either
                // step are only logged.
                try
                {
                    GC.Collect();
                    Marshal.ReleaseComObject(clientList);
                }
                catch (Exception e)
                {
                    s_Logger.LogErrorEx("GC.Collect error", e);
                }

            }
        }

        /// <summary>
        /// Accepts the reply only if both the server and channel ids match the current session.
        /// Replies for a channel we have since left are dropped. A match refreshes the client id
        /// and names, and the channel name is set through the queue so its change event fires
        /// there.
        /// </summary>
        private void OnTSRequestServerInfo(LorriFen.TSServerInfo serverInfo)
        {
            try
            {
                if (m_CurrentServerConnectionID != serverInfo.serverId ||
                    m_CurrentChannelID != serverInfo.ChannelId)
                {
                    return;
                }
                m_CurrentServerConnectionID = serverInfo.serverId;
                m_CurrentChannelID = serverInfo.ChannelId;
                m_CurrentClientID = serverInfo.ClientId;
                m_CurrentClientName = serverInfo.ClientName;
                m_CurrentServerName = serverInfo.ServerName;
                string channelName = serverInfo.ChannelName;
                m_Actions.RegisterSyncAction(() =>
                {
                    this.CurrentChannelName = channelName;
                });
            }
            catch (Exception ex)
            {
                s_Logger.LogError(string.Format("OnTSRequestServerInfo Error: {0}", ex.ToString()));
            }
            finally
            {
                Marshal.ReleaseComObject(serverInfo);
            }
        }

        #endregion TS Callbacks
        #endregion New TSWapper
        #region Events

        #region TCUserChanged

        /// <summary>
        /// Raised synchronously on whichever thread calls onTCUserChanged, which is mostly the
        /// action queue.
        /// </summary>
        public event EventHandler<TCUserChangedEventArgs> TCUserChanged;
        private void onTCUserChanged(TCUser i_TCUser, eTCUserChangedReason i_TCUserChangedReason)
        {
            if (TCUserChanged != null)
            {
                TCUserChanged(this, new TCUserChangedEventArgs()
                {
                    TCUser = i_TCUser,
                    TCUserChangedReason = i_TCUserChangedReason
                });
            }
        }

        #endregion

        #region CurrentChannelNameChanged

        public event EventHandler CurrentChannelNameChanged;
        private void onCurrentChannelNameChanged()
        {
            if (CurrentChannelNameChanged != null)
            {
                CurrentChannelNameChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region TCConnectionStatusChanged

        public event EventHandler TCConnectionStatusChanged;
        /// <summary>
        /// Unlike the other events, this one is posted asynchronously to the GUI thread at Normal
        /// priority, and handler exceptions are logged. The event carries no value, so a handler
        /// reads TCConnectionStatus when it runs, which may already differ from the value that
        /// caused it.
        /// </summary>
        private void onTCConnectionStatusChanged()
        {
            RunOnGUI.RunGUIAsync(() =>
            {
                try
                {
                    if (TCConnectionStatusChanged != null)
                    {
                        TCConnectionStatusChanged(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("onTCConnectionStatusChanged error", ex);
                }
            }, DispatcherPriority.Normal, true);
        }

        #endregion

        #region OnTCPokeClientEvent

        public event EventHandler<TCPokeEventEventArgs> TCPokeClientEvent;
        /// <summary>
        /// The poker id is narrowed from ulong to uint.
        /// </summary>
        private void onTCPokeClientEvent(string i_TCPokerName, string i_TCPokeMessage, ulong i_TCPokeClietnId)
        {
            if (TCPokeClientEvent != null)
                TCPokeClientEvent(this, new TCPokeEventEventArgs
                {
                    PokerName = i_TCPokerName,
                    Message = i_TCPokeMessage,
                    PokerId = (uint)i_TCPokeClietnId
                });
        }

        #endregion

        #region OnTCTextMessageEvent

        public event EventHandler<TCTextMessageEventArgs> TCTextMessageEvent;
        /// <summary>
        /// ServerName is filled only when serverId equals the current server, otherwise it is
        /// empty. ChannelId and ChannelName are taken from the current channel whenever the target
        /// mode is channel, otherwise they are 0 and empty.
        /// </summary>
        private void onTCTextMessageEvent(uint serverId, ControllDllWrapper.TextMessageTargetMode i_TargetMode, ushort i_ToClientID, ushort i_FromClientID, string i_FromName, string i_InvokerUniqueIdentifier, string i_Message)
        {
            if (TCTextMessageEvent != null)
                TCTextMessageEvent(this, new TCTextMessageEventArgs
                {
                    FromClientID = i_FromClientID,
                    FromName = i_FromName,
                    InvokerUniqueIdentifier = i_InvokerUniqueIdentifier,
                    Message = i_Message,
                    TargetMode = i_TargetMode,
                    ToClientID = i_ToClientID,
                    ServerId = serverId,
                    ServerName = serverId == m_CurrentServerConnectionID ? m_CurrentServerName : string.Empty,
                    ChannelId = i_TargetMode == ControllDllWrapper.TextMessageTargetMode.TextMessageTarget_CHANNEL ? (uint)m_CurrentChannelID : 0,
                    ChannelName = i_TargetMode == ControllDllWrapper.TextMessageTargetMode.TextMessageTarget_CHANNEL ? m_CurrentChannelName : string.Empty
                });
        }

        #endregion
        #endregion Events

        #region Public Properties

        /// <summary>
        /// Members of the current channel. resetConnection and OnTSServerConnected clear it, and
        /// OnTSChannelClientList and handleClientMoved fill it. As a public field, every listener
        /// sees this same instance.
        /// </summary>
        public BOCDictionary<TCUser> ChannelList;

        private string m_CurrentChannelName;
        /// <summary>
        /// Raises CurrentChannelNameChanged synchronously, and only when the value actually
        /// differs.
        /// </summary>
        public string CurrentChannelName
        {
            get { return m_CurrentChannelName; }
            set
            {
                if (m_CurrentChannelName != value)
                {
                    m_CurrentChannelName = value;
                    onCurrentChannelNameChanged();
                }
            }
        }

        private eTCConnectionStatus m_TCConnectionStatus;
        /// <summary>
        /// Logs and raises TCConnectionStatusChanged only on a real change; assigning the current
        /// value does nothing.
        /// </summary>
        public eTCConnectionStatus TCConnectionStatus
        {
            get { return m_TCConnectionStatus; }
            set
            {
                if (m_TCConnectionStatus != value)
                {
                    m_TCConnectionStatus = value;
                    s_Logger.LogInfo("TS Connection status changed: " + value.ToString());
                    onTCConnectionStatusChanged();
                }
            }
        }



        #endregion

        #region Public Methods

        /// <summary>
        /// True when a wrapper exists and the status is Connecting, ConnectedToTeamSpeak or
        /// ConnectedToChannel. ConnectionError, ConnectionPluginError and Disconnected all allow a
        /// new connect. Taking the lock again inside ConnectToClient is fine because Monitor locks
        /// are reentrant.
        /// </summary>
        private bool IsConnecting()
        {
            lock (this)
            {
                if (m_TSComObject == null) return false;
                return (TCConnectionStatus == eTCConnectionStatus.Connecting ||
                        TCConnectionStatus == eTCConnectionStatus.ConnectedToChannel ||
                        TCConnectionStatus == eTCConnectionStatus.ConnectedToTeamSpeak);
            }
        }
        /// <summary>
        /// Serialized on this instance. It refuses while a connect is active or established. It
        /// discards any old wrapper so that TSComObject builds a fresh one. A non-zero init code
        /// means ConnectionPluginError and an exception means ConnectionError. A zero code only
        /// means Connecting, and success or failure arrives later in OnTSConnectedToClient. The
        /// watcher's first tick 10000 ms later catches a connect that never completes.
        /// </summary>
        public void ConnectToClient(bool inGame)
        {
            lock (this)
            {
                if (IsConnecting())
                {
                    s_Logger.LogInfo("Try to connect TS3 twice..");
                    return;
                }

                m_ProcessHanlde = (uint)Process.GetCurrentProcess().Id;


                try
                {
                    ClearTSComObject();
                    var returnCode = TSComObject.InitializeTSConnection(m_ProcessHanlde, inGame);
                    if (returnCode != 0)
                    {
                        s_Logger.LogError(string.Format("Error connecting to TS3 [{0}]", returnCode));
                        ClearTSComObject();
                        TCConnectionStatus = eTCConnectionStatus.ConnectionPluginError;
                    }
                    else
                    {
                        m_TSHelperProcessWatcher.Stop();
                        TCConnectionStatus = eTCConnectionStatus.Connecting;
                        m_TSHelperProcessWatcher.StartIn(10000);
                        s_Logger.LogInfo("Connecting to TS3.");
                    }
                }
                catch (Exception e)
                {
                    s_Logger.LogError("Connecting to TS3 failed: ", e.ToString());
                    TCConnectionStatus = eTCConnectionStatus.ConnectionError;
                    ClearTSComObject();
                }
            }

        }

        /// <summary>
        /// Does nothing without a wrapper or when already Disconnected. The watcher, session state
        /// and wrapper are cleared right away, but Disconnected is set through the queue. Until the
        /// queue runs, the old status remains while the wrapper is gone, and IsConnecting already
        /// returns false.
        /// </summary>
        public void DisconnectFromClient()
        {
            if (m_TSComObject == null || TCConnectionStatus == eTCConnectionStatus.Disconnected)
            {
                return;
            }
            m_TSHelperProcessWatcher.Stop();
            resetConnection(0);

            ClearTSComObject();
            m_Actions.RegisterSyncAction(() =>
            {
                TCConnectionStatus = eTCConnectionStatus.Disconnected;
            });
        }

        /// <summary>
        /// Sends to one client on the current server. A non-zero code is logged and returned cast
        /// to eClientCAPIErrors. An exception starts recovery and returns ERROR_capi_unknown.
        /// </summary>
        public ControllDllWrapper.eClientCAPIErrors RequestSendPrivateTextMessageInCurrentServer(string i_Message, ushort i_TargetClientID)
        {
            try
            {
                var result = TSComObject.SendClientTextMessage(m_CurrentServerConnectionID, i_TargetClientID, i_Message);
                if (result != 0)
                    s_Logger.LogError(string.Format("RequestSendPrivateTextMessageInCurrentServer result error code: {0}", result));

                return (ControllDllWrapper.eClientCAPIErrors)result;
            }
            catch (Exception ex)
            {
                s_Logger.LogError(string.Format("RequestSendPrivateTextMessageInCurrentServer error: {0}", ex.ToString()));
                HandleComException();
                return ControllDllWrapper.eClientCAPIErrors.ERROR_capi_unknown;
            }
        }

        /// <summary>
        /// Same result contract as the private message sender, but the target server and channel
        /// come from the caller rather than the current session.
        /// </summary>
        public ControllDllWrapper.eClientCAPIErrors RequestSendChannelTextMessage(string i_Message, ulong i_TargetServerID, ushort i_TargetChannelID)
        {
            try
            {
                var result = TSComObject.SendChannelTextMessage(i_TargetServerID, i_TargetChannelID, i_Message);
                if (result != 0)
                    s_Logger.LogError(string.Format("RequestSendChannelTextMessage result error code: {0}", result));

                return (ControllDllWrapper.eClientCAPIErrors)result;
            }
            catch (Exception ex)
            {
                s_Logger.LogError(string.Format("RequestSendChannelTextMessage error: {0}", ex.ToString()));
                HandleComException();
                return ControllDllWrapper.eClientCAPIErrors.ERROR_capi_unknown;
            }
        }

        /// <summary>
        /// Same result contract, sending to the whole target server.
        /// </summary>
        public ControllDllWrapper.eClientCAPIErrors RequestSendServerTextMessage(string i_Message, ulong i_TargetServerID)
        {
            try
            {
                var result = TSComObject.SendServerTextMessage(i_TargetServerID, i_Message);
                if (result != 0)
                    s_Logger.LogError(string.Format("SendServerTextMessage result error code: {0}", result));
                return (ControllDllWrapper.eClientCAPIErrors)result;
            }
            catch (Exception ex)
            {
                s_Logger.LogError(string.Format("RequestSendServerTextMessage error: {0}", ex.ToString()));
                HandleComException();
                return ControllDllWrapper.eClientCAPIErrors.ERROR_capi_unknown;
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Clears the session. Passing 0 forgets the server entirely. Passing the current id keeps
        /// the server but drops the client id, channel id, names and members. The property
        /// assignment raises the channel-name event, and the field write that follows changes
        /// nothing further.
        /// </summary>
        private void resetConnection(ulong i_CurrentServerConnectionID)
        {
            m_CurrentServerConnectionID = i_CurrentServerConnectionID;
            m_CurrentClientID = 0;
            m_CurrentChannelID = 0;
            this.CurrentChannelName = string.Empty;
            m_CurrentServerName = string.Empty;
            this.m_CurrentChannelName = string.Empty;
            this.ChannelList.Clear();
        }

        /// <summary>
        /// True only when the wrapper accepts the request with code 0. An exception starts recovery
        /// and returns false.
        /// </summary>
        private bool RequestClientInfo(ulong serverId, ulong clientId)
        {
            bool res = false;
            try
            {
                res = TSComObject.RequestClientInfo(serverId, clientId) == 0;
            }
            catch (Exception ex)
            {
                s_Logger.LogError("RequestNewChannelInfo: ", ex.ToString());
                HandleComException();
            }
            return res;
        }

        /// <summary>
        /// A client entering our channel is looked up and, if unknown, created from the id and
        /// name. It is added only when the info request succeeds, yet EnteredChannel is raised
        /// either way. A client leaving our channel gets LeftChannel raised before it is removed,
        /// so handlers can still find it in ChannelList.
        /// </summary>
        private void handleClientMoved(ulong serverConnectionHandlerID, ushort clientID, ulong oldChannelID, ulong newChannelID, string clientName)
        {

            if (newChannelID == m_CurrentChannelID)
            {
                TCUser client = this.ChannelList.FirstOrDefault(user => user.clientId == clientID);
                if (client == null)
                {
                    //Client doesn't exist - add him to the list
                    client = new TCUser { clientId = clientID, NickName = clientName };
                    if (RequestClientInfo(serverConnectionHandlerID, clientID))
                    {
                        this.ChannelList.Add(client);
                    }
                }
                onTCUserChanged(client, eTCUserChangedReason.EnteredChannel);
            }
            else if (oldChannelID == m_CurrentChannelID) // The user was in our channel and left
            {
                TCUser client = this.ChannelList.FirstOrDefault(user => user.clientId == clientID);
                if (this.ChannelList.Contains(client))
                {
                    onTCUserChanged(client, eTCUserChangedReason.LeftChannel);
                    this.ChannelList.Remove(client);
                }
            }
        }

        /// <summary>
        /// Relies on the declared order of eTCConnectionStatus. It is true for the values above
        /// Disconnected up to and including ConnectedToChannel, and only while a wrapper exists.
        /// </summary>
        internal bool IsConnected()
        {
            if (m_TSComObject == null) return false;
            return TCConnectionStatus > eTCConnectionStatus.Disconnected
                && TCConnectionStatus <= eTCConnectionStatus.ConnectedToChannel;
        }

        #endregion Private Methods
        /// <summary>
        /// Set by Dispose so that repeated or finalizer calls release the wrapper only once.
        /// </summary>
        protected bool m_Disposed;
        private bool _didinit;
    }

    /// <summary>
    /// Observable channel member. Each setter raises PropertyChanged with the property's name, and
    /// only when the value changes, so repeated identical updates are silent.
    /// </summary>
    public class TCUser : INotifyPropertyChanged, IUniqueObject
    {
        private string m_NickName;
        public string NickName
        {
            get { return m_NickName; }
            set
            {
                if (m_NickName != value)
                {
                    m_NickName = value;
                    onPropertyChanged(new PropertyChangedEventArgs("NickName"));
                }
            }
        }

        private bool m_IsTalking;
        public bool IsTalking
        {
            get { return m_IsTalking; }
            set
            {
                if (m_IsTalking != value)
                {
                    m_IsTalking = value;
                    onPropertyChanged(new PropertyChangedEventArgs("IsTalking"));
                }
            }
        }

        private bool m_IsAway;
        public bool IsAway
        {
            get { return m_IsAway; }
            set
            {
                if (m_IsAway != value)
                {
                    m_IsAway = value;
                    onPropertyChanged(new PropertyChangedEventArgs("IsAway"));
                }
            }
        }

        private bool m_IsInputMuted;
        public bool IsInputMuted
        {
            get { return m_IsInputMuted; }
            set
            {
                if (m_IsInputMuted != value)
                {
                    m_IsInputMuted = value;
                    onPropertyChanged(new PropertyChangedEventArgs("IsInputMuted"));
                }
            }
        }

        private bool m_IsOutputMuted;
        public bool IsOutputMuted
        {
            get { return m_IsOutputMuted; }
            set
            {
                if (m_IsOutputMuted != value)
                {
                    m_IsOutputMuted = value;
                    onPropertyChanged(new PropertyChangedEventArgs("IsOutputMuted"));
                }
            }
        }

        private int m_ClientTalkPower;
        public int ClientTalkPower
        {
            get
            {
                return m_ClientTalkPower;
            }
            set
            {
                if (m_ClientTalkPower != value)
                {
                    m_ClientTalkPower = value;
                    onPropertyChanged(new PropertyChangedEventArgs("ClientTalkPower"));
                }
            }
        }

        public ushort clientId
        {
            get;
            set;
        }

        public override string ToString()
        {
            return NickName.ToString();
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(PropertyChangedEventArgs i_PropertyChangedEventArgs)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, i_PropertyChangedEventArgs);
            }
        }

        #endregion


        /// <summary>
        /// Unique key built from clientId as a decimal string; for example, id 42 gives "42". Two
        /// TCUser objects with the same id share a key.
        /// </summary>
        public object Key
        {
            get { return clientId.ToString(); }
        }
    }

    /// <summary>
    /// Carries the member and whether it entered, left or changed properties.
    /// </summary>
    public class TCUserChangedEventArgs : EventArgs
    {
        public TCUser TCUser { get; set; }
        public eTCUserChangedReason TCUserChangedReason { get; set; }
    }

    /// <summary>
    /// PokerId holds the sender's client id narrowed to uint.
    /// </summary>
    public class TCPokeEventEventArgs : EventArgs
    {
        public string PokerName { get; set; }
        public string Message { get; set; }

        public uint PokerId { get; set; }
    }

    /// <summary>
    /// ToClientID and FromClientID come from 16-bit ids. ChannelId and ChannelName are set only for
    /// channel-targeted messages. InvokerUniqueIdentifier arrives empty from OnTSTextMessageEvent.
    /// </summary>
    public class TCTextMessageEventArgs : EventArgs
    {
        public ControllDllWrapper.TextMessageTargetMode TargetMode { get; set; }
        public uint ToClientID { get; set; }
        public uint FromClientID { get; set; }
        public string FromName { get; set; }
        public string InvokerUniqueIdentifier { get; set; }
        public string Message { get; set; }

        public uint ChannelId { get; set; }
        public string ChannelName { get; set; }

        public uint ServerId { get; set; }
        public string ServerName { get; set; }
    }
}
