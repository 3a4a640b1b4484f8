using IxneVia.BL.Interfaces.Synchronization;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Ixnevia.Extensions;
using Ixnevia.Notifications;
using Ixnevia.Social;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Service;
using Ixnevia.Social.Common.Share;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.BaseAdapters;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Services;
using IxneVia.BL.Interfaces.Services.Settings;
using IxneVia.Kernel32;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL.ODKv2.Managers;

namespace IxneVia.Client.BL.TeamSpeakAdapters
{
    public class TeamSpeakService : ServiceBase
    {
        public static string TeamSpeak32BitProcessLocation { get; set; }
        public static string TeamSpeak64BitProcessLocation { get; set; }

        public bool ToggleShow { get; set; }
        public bool ShouldReshowUponToggle { get; set; }
        private DateTime m_LastTSLanuch = DateTime.MinValue;
        private const int k_TSIntervalBetweenLaunch = 3;

        private const string k_TS3RegistryKeySuffix = "SOFTWARE\\TeamSpeak 3 Client\\";
        private const string k_TS3RegistryKeySuffix32 = "SOFTWARE\\Wow6432Node\\TeamSpeak 3 Client\\";
        
        private const string k_TS3RegistryValue = "InstallLocation";
        private bool m_WaitingForInjection;
        public bool WaitingForInjection
        {
            get { return m_WaitingForInjection; }
        }

        private string m_TSBinLocation;
        private bool m_InjectToTS3ClientWhenLaunched = false;
        internal const string k_TS3_32BitProcessName = "ts3client_win32.exe";
        internal const string k_TS3_64BitProcessName = "ts3client_win64.exe";
        internal const string k_TS_IxneviaHelperProcessName = "IxneviaTSHelper.exe";
        private bool m_AlreadyInitialized = false;

        private string m_TeamSpeakRunningProcess;
        private OWProcessInfo m_currentlyRunningTSProcess;
        private static readonly string[] k_TSWindowClassName = new string[] { "QWidget", "Qt5QWindowIcon" };
        private const string k_TSWindowWindowName = "TeamSpeak 3";

        
        private const string kTeamspeakUID = "jnabojaampcpfclojlbildognlnebnhfhibiielh";

        private ISynchronizationContext m_SyncContext;
        
        private TeamSpeakModel m_TeamSpeakModel
        {
            get
            {
                return Model as TeamSpeakModel;
            }
        }

        private TS3ClientAPI TS3ClientAPI;

        private ExtendedTimer m_ProcessLoadingTimeoutTimer;
        private ExtendedTimer m_TeamSpeakDelayedLoadingTimer;
        private ExtendedTimer m_WakeUpTSTimer;
        private bool m_RunTeamSpeakAfterInjection;

        public event EventHandler<TeamSpeakAccountChannelStatusEventArgs> AccountChannelStatusChanged;
        public event EventHandler<EventArgs> TSProcessLaunched;
        private void onAccountChannelStatusChanged(TeamSpeakAccountChannelStatusEventArgs i_Args)
        {
            CheckSync();
            if (LogHelper.LogVerboseEnabled)
            {
                s_Logger.LogVerbose("AccountChannelStatusChanged: " + i_Args.TeamSpeakAccount.DisplayName + ", Action: " + i_Args.TeamSpeakAccountChannelStatus.ToString());
            }
            AccountChannelStatusChanged?.Invoke(this, i_Args);
        }

        public event EventHandler<AccountEventArgs> AccountStartedTalking;
        private void onAccountStartedTalking(AccountEventArgs i_Args)
        {
            CheckSync();
            if (LogHelper.LogVerboseEnabled)
            {
                s_Logger.LogVerbose("AccountStartedTalking: " + i_Args.Account.DisplayName);
            }
            AccountStartedTalking?.Invoke(this, i_Args);
        }

        public event EventHandler<PokeClientEventArgs> ClientPoked;
        private void onPokeClient(PokeClientEventArgs i_Args)
        {
            CheckSync();
            if (LogHelper.LogVerboseEnabled)
            {
                s_Logger.LogVerbose("PokeClient: {0}:'{1}'", i_Args.Account.DisplayName, i_Args.Message);
            }
            ClientPoked?.Invoke(this, i_Args);
        }
        
        public event EventHandler<TeamSpeakTextMessageEventArgs> TextMessageReceived;
        private void onTextMessageReceived(TeamSpeakTextMessageEventArgs i_Args)
        {
            CheckSync();
            s_Logger.LogVerbose("TextMessageReceived: {0}:'{1}'", i_Args.Account.DisplayName, i_Args.Message);
            TextMessageReceived?.Invoke(this, i_Args);
        }

        public event EventHandler DisconnectedFromTeamSpeak;
        private void onDisconnected()
        {
            CheckSync();
            DisconnectedFromTeamSpeak?.Invoke(this, new EventArgs());
        }

        public event EventHandler ConnectingTeamSpeak;

        public TeamSpeakService(ISocialSettingsService settingsService, IIxneviaServerService serverService, ISynchronizationContext i_SyncContext)
            : base(settingsService, serverService)
        {
            m_SyncContext = i_SyncContext;
            // Sync and async actions run through this queue on the given context. Its unhandled
            // exceptions are only logged.
            m_Actions = new ActionQueue(i_SyncContext, typeof(TeamSpeakService).Name);
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) =>
            {
                s_Logger.LogInfo("Unhandeled exception occurred", args.Exception);
            };
            Model = new TeamSpeakModel(this);
        }

        private void OverlayService_ForegroundChanged(object sender, ForegroundChangedEventArgs e)
        {
            // Leaving the foreground clears the game flag. Entering it recomputes the flag from
            // the current game.
            if (!e.IsInForeground)
            {
                m_Actions.RegisterSyncAction(() =>
                {
                    s_Logger.LogVerbose("Reseting current game suppports TS3 Feature flag"); 
                    TeamSpeakModel.CurrentGameNotSupportsTS3 = false;
                });
            }
            else
            {
                SetTS3DisableFlagAccordingToCurrentPlayedGame();
            }
        }

        private void GamesManager_GameExecuted(GameInfo i_GameInfo)
        {
            SetTS3DisableFlagAccordingToCurrentPlayedGame();
        }

        public void SetTS3DisableFlagAccordingToCurrentPlayedGame()
        {
            m_Actions.RegisterSyncAction(() =>
            {
                GameInfo CurrentlyPlayedGame = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
                // With no current game, the flag keeps its previous value.
                if (CurrentlyPlayedGame != null)
                {
                    s_Logger.LogVerbose("Current game: " + CurrentlyPlayedGame.GameTitle + " (" + CurrentlyPlayedGame.ID + ") - TS3 Feature is disabled = " + CurrentlyPlayedGame.DisableFeature_TS3);
                    TeamSpeakModel.CurrentGameNotSupportsTS3 = CurrentlyPlayedGame.DisableFeature_TS3;
                }    
            });
        }

        protected override void doDisconnect()
        {
            CheckSync();
            TS3ClientAPI.DisconnectFromClient();
        }

        public void ShutDown()
        {
            try
            {
                this.Disconnect();
            }
            catch
            {
            }
        }

        protected override void PerformSingleShareRetry(ShareHandlerBase context)
        {
            throw new NotSupportedException();
        }

        public override bool PerformUserLogin()
        {
            throw new NotSupportedException();
        }

	    public bool RequestSendPrivateTextMessage(String i_Message, ICSAccount i_ICSAccount)
	    {
            // AccountID must parse as UInt16, or this throws. Values above 65535 or non-numeric
            // IDs fail.
            return TS3ClientAPI.RequestSendPrivateTextMessageInCurrentServer(i_Message, UInt16.Parse(i_ICSAccount.AccountID)) == ControllDllWrapper.eClientCAPIErrors.ERROR_ok;
	    }

	    public bool RequestSendChannelTextMessage(String i_Message, int i_TargetServerID, int i_TargetChannelID)
	    {
            // The channel cast keeps the low 16 bits, so 70000 becomes 4464. A negative server ID
            // wraps around as UInt64.
            return TS3ClientAPI.RequestSendChannelTextMessage(i_Message, (UInt64)i_TargetServerID, (UInt16)i_TargetChannelID) == ControllDllWrapper.eClientCAPIErrors.ERROR_ok;
	    }

	    public bool RequestSendServerTextMessage(String i_Message, int i_TargetServerID)
	    {
            return TS3ClientAPI.RequestSendServerTextMessage(i_Message, (UInt64)i_TargetServerID) == ControllDllWrapper.eClientCAPIErrors.ERROR_ok;
	    }

        #region IxneVia Api

        private void initControlDLL()
        {
            TS3ClientAPI = new TS3ClientAPI(m_SyncContext);
            TS3ClientAPI.CurrentChannelNameChanged += TS3ClientAPI_CurrentChannelNameChanged;
            TS3ClientAPI.TCConnectionStatusChanged += TS3ClientAPI_TCConnectionStatusChanged;
            TS3ClientAPI.ChannelList.CollectionChanged += ChannelList_CollectionChanged;
            TS3ClientAPI.TCUserChanged += TS3ClientAPI_TCUserChanged;
            TS3ClientAPI.TCPokeClientEvent += TS3ClientAPI_TCPokeClientEvent;
            TS3ClientAPI.TCTextMessageEvent += TS3ClientAPI_TCTextMessageEvent;
        }

        private void TS3ClientAPI_TCTextMessageEvent(object sender, TCTextMessageEventArgs e)
        {
            // A sender not in Buddies gets a throwaway account only for private messages. That
            // account is never added to Buddies. Channel and server messages from unknown senders
            // are dropped.
            TeamSpeakAccount account = TeamSpeakModel.Buddies.FirstOrDefault((o) => o.AccountID == e.FromClientID.ToString()) as TeamSpeakAccount;

            if (account == null && e.TargetMode == ControllDllWrapper.TextMessageTargetMode.TextMessageTarget_CLIENT)
            {
                account = new TeamSpeakAccount(this, e.FromClientID.ToString(), e.FromName, false);
            }

            if (account != null)
            {
                this.onTextMessageReceived(new TeamSpeakTextMessageEventArgs()
                {
                    Account = account,
                    Message = e.Message,
                    Channel = new TeamSpeakChannel((Int32)e.ChannelId, e.ChannelName),
                    Server = new TeamSpeakServer((Int32)e.ServerId, e.ServerName),
                    TargetMode = (TeamSpeakTextMessageTargetMode)e.TargetMode
                });
            }
        }

        private void TS3ClientAPI_TCPokeClientEvent(object sender, TCPokeEventEventArgs e)
        {
            // Pokes from a client not in Buddies are dropped without notice.
            TeamSpeakAccount account = TeamSpeakModel.Buddies.FirstOrDefault((o) => o.AccountID == e.PokerId.ToString()) as TeamSpeakAccount;
            if (account != null)
            {
                this.onPokeClient(new PokeClientEventArgs()
                {
                    Account = account,
                    Message = e.Message
                });
            }
        }

        private void TS3ClientAPI_TCUserChanged(object sender, TCUserChangedEventArgs e)
        {
            // Updates for clients not in Buddies are ignored, including enter and leave reasons.
            TeamSpeakAccount account = TeamSpeakModel.Buddies.FirstOrDefault((o) => o.AccountID == e.TCUser.clientId.ToString()) as TeamSpeakAccount;
            if (account != null)
            {
                switch (e.TCUserChangedReason)
                {
                    case eTCUserChangedReason.PropertiesChanged:
                        {
                            account.DisplayName = e.TCUser.NickName;
                            bool wasTalking = account.IsTalking;
                            account.IsTalking = e.TCUser.IsTalking;
                            // The event fires only on a change from not talking to talking.
                            // Repeated property updates while talking raise nothing.
                            if (!wasTalking && e.TCUser.IsTalking)
                            {
                                onAccountStartedTalking(new AccountEventArgs()
                                {
                                    Account = account
                                });
                            }
                            account.IsAway = e.TCUser.IsAway;
                            account.IsInputMuted = e.TCUser.IsInputMuted;
                            account.IsOutputMuted = e.TCUser.IsOutputMuted;
                            account.ClientTalkPower = e.TCUser.ClientTalkPower;
                        }
                        break;
                    case eTCUserChangedReason.EnteredChannel:
                        this.onAccountChannelStatusChanged(new TeamSpeakAccountChannelStatusEventArgs()
                        {
                            TeamSpeakAccount = account,
                            TeamSpeakAccountChannelStatus = eTeamSpeakAccountChannelStatus.Entered
                        });
                        break;
                    case eTCUserChangedReason.LeftChannel:
                        this.onAccountChannelStatusChanged(new TeamSpeakAccountChannelStatusEventArgs()
                        {
                            TeamSpeakAccount = account,
                            TeamSpeakAccountChannelStatus = eTeamSpeakAccountChannelStatus.Left
                        });
                        // On leaving while talking, IsTalking is set to false first. Listeners
                        // then get a started-talking event for an account that is no longer
                        // talking, and should read it as a stop.
                        if (e.TCUser.IsTalking)
                        {
                            account.IsTalking = false;
                            // fake start talking then stop
                            onAccountStartedTalking(new AccountEventArgs()
                            {
                                Account = account
                            });
                        }
                        break;
                }
            }
        }

        private void ChannelList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                    case NotifyCollectionChangedAction.Add:
                    // Only TCUser items become accounts. Other item types are skipped.
                    foreach (var item in e.NewItems)
                    {
                        if (item is TCUser)
                        {
                            var account = new TeamSpeakAccount(this, (item as TCUser).clientId.ToString(), (item as TCUser).NickName, false);
                            account.IsAway = (item as TCUser).IsAway;
                            account.IsInputMuted = (item as TCUser).IsInputMuted;
                            account.IsOutputMuted = (item as TCUser).IsOutputMuted;
                            account.ClientTalkPower = (item as TCUser).ClientTalkPower;

                            TeamSpeakModel.Buddies.Add(account);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removal matches by client ID. An unknown ID does nothing.
                    foreach (var item in e.OldItems)
                    {
                        if (item is TCUser)
                        {
                            TeamSpeakAccount account = TeamSpeakModel.Buddies.FirstOrDefault((o) => o.AccountID == (item as TCUser).clientId.ToString()) as TeamSpeakAccount;
                            if (account != null)
                            {
                                TeamSpeakModel.Buddies.Remove(account);
                            }
                        }
                    }

                    break;

                // Reset clears all buddies, since it carries no item lists.
                case NotifyCollectionChangedAction.Reset:
                    TeamSpeakModel.Buddies.Clear();
                    break;
            }
        }

        private void TS3ClientAPI_TCConnectionStatusChanged(object sender, EventArgs e)
        {
            // Connecting is raised on the calling thread before the model is updated
            // asynchronously on the GUI thread.
            if (TS3ClientAPI.TCConnectionStatus == eTCConnectionStatus.Connecting)
            {
                ConnectingTeamSpeak?.Invoke(this, EventArgs.Empty);
            }

            // The status is read again inside the GUI action, so it may be newer than the status
            // that raised this event.
            RunOnGUI.RunGUIAsync(()=>
            {
                try
                {
                    switch (TS3ClientAPI.TCConnectionStatus)
                    {
                        case eTCConnectionStatus.Connecting:
                            Model.ConnectionStatus = eCSConnectionStatus.Connecting;
                            TeamSpeakModel.State = eTeamSpeakState.Connecting;
                            
                            break;

                        case eTCConnectionStatus.ConnectedToTeamSpeak:
                            // The bin location is taken from the API only once. Later connections
                            // keep the first value.
                            if (m_TSBinLocation == null)
                            {
                                m_TSBinLocation = TS3ClientAPI.TSBinLocation;
                            }
                            // Being connected with no tracked process means the client was not
                            // seen starting. The window is woken and a forced launch is sent, then
                            // one more wake is tried 5000 ms later.
                            if (m_currentlyRunningTSProcess == null)
                            {
                                TryWakeUpTS3Window();
                                LaunchTeamSpeakProcess(true);

                                // Any earlier wake timer is stopped first, so only one delayed
                                // wake is pending.
                                if (m_WakeUpTSTimer != null)
                                {
                                    m_WakeUpTSTimer.Stop();
                                }

                                m_WakeUpTSTimer  = new ExtendedTimer
                                {
                                    IntervalMilli = 5000,
                                    OnTimer = (sender1, e1) =>
                                    {
                                        // The timer stops itself, so the 5000 ms wake fires once,
                                        // and the wake runs on the action queue.
                                        m_WakeUpTSTimer.Stop();
                                        m_Actions.RegisterSyncAction(() =>
                                        {
                                            TryWakeUpTS3Window();
                                        });
                                    }
                                };
                                m_WakeUpTSTimer.StartIn(5000);
                            }
                            // This relies on the status enum's order. Only statuses below Running
                            // are raised, so Injected and other higher statuses are kept.
                            if (TeamSpeakModel.TeamSpeakProcessStatus < eTeamSpeakProcessStatus.Running)
                            {
                                TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.Running;
                                if (m_ProcessLoadingTimeoutTimer != null)
                                {
                                    m_ProcessLoadingTimeoutTimer.Stop();
                                }
                                // The bin location is passed as the process name, so
                                // m_TeamSpeakRunningProcess holds whatever the API reported.
                                HandleTS3ProcessLaunched_OMT(m_TSBinLocation);
                            }
                           
                            Model.ConnectionStatus = eCSConnectionStatus.Connected;
                            TeamSpeakModel.State = eTeamSpeakState.Connected;
                            break;

                        case eTCConnectionStatus.ConnectedToChannel:
                            Model.ConnectionStatus = eCSConnectionStatus.Connected;
                            TeamSpeakModel.State = eTeamSpeakState.ConnectedToChannel;
                            break;

                        // Disconnect and connection error both clear the injection wait, so
                        // WaitingForInjection never stays set after the link drops.
                        case eTCConnectionStatus.Disconnected:
                            TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.NotRunning;
                            Model.ConnectionStatus = eCSConnectionStatus.Disconnected;
                            TeamSpeakModel.State = eTeamSpeakState.Disconnected;
                            m_WaitingForInjection = false;
                            break;

                        case eTCConnectionStatus.ConnectionError:
                            m_WaitingForInjection = false;
                            Model.ConnectionStatus = eCSConnectionStatus.Disconnected;
                            TeamSpeakModel.State = eTeamSpeakState.ConnectionError;
                            TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.ErrorWhileTryingToRunProcess;
                            break;

                        // A plugin error still counts as Connected for the base model. Only the
                        // TeamSpeak-specific state shows the error.
                        case eTCConnectionStatus.ConnectionPluginError:
                            Model.ConnectionStatus = eCSConnectionStatus.Connected;
                            TeamSpeakModel.State = eTeamSpeakState.ConnectionPluginError;
                            TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.RunningWithPluginError;
                            break;
                    }
                }
                catch(Exception ex)
                {
                    s_Logger.LogErrorEx("TS3ClientAPI_TCConnectionStatusChanged error", ex);
                }
            });

        }

        private void TS3ClientAPI_CurrentChannelNameChanged(object sender, EventArgs e)
        {
            if (TeamSpeakModel != null)
            {
                TeamSpeakModel.CurrentChannel = TS3ClientAPI.CurrentChannelName;
            }
        }

        private void connectToTS3Client()
        {
            if (LoginSession.Instance.OverlayService.OverlayStarted)
            {
                if (ShouldConnectToTeamspeak())
                {
                    //Connect to the TS3 Client.
                    TS3ClientAPI.ConnectToClient(true);
                }
            }
            else
            {
                // Removing first keeps the handler subscribed once, however often this runs before
                // the overlay starts.
                LoginSession.Instance.OnOverlayReady -= Instance_OnOverlayReady;
                LoginSession.Instance.OnOverlayReady += Instance_OnOverlayReady;
            }
        }

        private void Instance_OnOverlayReady(object sender, EventArgs e)
        {
            try
            {
                // The handler unsubscribes itself, so the deferred connect is tried once per
                // registration.
                LoginSession.Instance.OnOverlayReady -= Instance_OnOverlayReady;
                Dispatcher disp = Dispatcher.CurrentDispatcher;
                disp?.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        connectToTS3Client();
                    }
                    catch
                    {
                    }
                }));
            }
            catch
            {
            }
        }

        #endregion IxneVia Api

        #region Private Methods

        #region Registry V

        /// <summary>
        /// Sources are read in this order: the 64-bit machine key, then the WOW6432 machine key,
        /// then the user key, then the 64-bit registry views of the machine and user keys. Each
        /// found path overwrites the location for its bitness, so later sources win.
        /// </summary>
        public static void DetectTS3InstallLocation()
        {
            object value = null;
            try
            {
                s_Logger.LogInfo("Checking TS in registry LocalMachine 64bit: " + k_TS3RegistryKeySuffix);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(k_TS3RegistryKeySuffix, false))
                {
	                if (key != null)
	                {
	                    value = key.GetValue(k_TS3RegistryValue);
	                    if (value == null)
	                    {
	                        value = key.GetValue(String.Empty);
	                    }
	                }
                }
                // The WOW6432Node key is read only when the plain machine key gave nothing.
                if ( value == null )
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(k_TS3RegistryKeySuffix32, false))
                    {
                        if (key != null)
                        {
                            value = key.GetValue(k_TS3RegistryValue);
                            if (value == null)
                            {
                                value = key.GetValue(String.Empty);
                            }
                        }
                    }
                }
                if (value != null)
                {
                    string sProcKey = getFullTS3ProcessPathIfExists(value.ToString());
                    if (!String.IsNullOrEmpty(sProcKey))
                    {
                        setTeamSpeakProcessLocation(sProcKey);
                    }
                }

                s_Logger.LogInfo("Checking TS in registry CurrentUser 32bit: " + k_TS3RegistryKeySuffix);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(k_TS3RegistryKeySuffix, false))
                {
                     if (key != null)
                     {
                         value = key.GetValue(k_TS3RegistryValue);
                         if (value == null)
                         {
                             value = key.GetValue(String.Empty);
                         }
                     }
                }
                if (value != null)
                {
                    string sProcUser = getFullTS3ProcessPathIfExists(value.ToString());
                    if (!String.IsNullOrEmpty(sProcUser))
                    {
                        setTeamSpeakProcessLocation(sProcUser);
                    }
                }

                s_Logger.LogInfo("Checking TS in registry LocalMachine 64bit: " + k_TS3RegistryKeySuffix);
                value = RegistryHelper.RegistryWOW6432.GetRegKey64(RegistryHelper.RegHive.HKEY_LOCAL_MACHINE, k_TS3RegistryKeySuffix, k_TS3RegistryValue);
                if (String.IsNullOrEmpty((string)value))
                {
                    value = RegistryHelper.RegistryWOW6432.GetRegKey64(RegistryHelper.RegHive.HKEY_LOCAL_MACHINE, k_TS3RegistryKeySuffix, String.Empty);
                }
                if (value != null)
                {
                    string sProcMach = getFullTS3ProcessPathIfExists(value.ToString());
                    if (!String.IsNullOrEmpty(sProcMach))
                    {
                        setTeamSpeakProcessLocation(sProcMach);
                    }
                }
                s_Logger.LogInfo("Checking TS in registry CurrentUser 64bit: " + k_TS3RegistryKeySuffix);
                value = RegistryHelper.RegistryWOW6432.GetRegKey64(RegistryHelper.RegHive.HKEY_CURRENT_USER, k_TS3RegistryKeySuffix, k_TS3RegistryValue);
                if (String.IsNullOrEmpty((string)value))
                {
                    value = RegistryHelper.RegistryWOW6432.GetRegKey64(RegistryHelper.RegHive.HKEY_CURRENT_USER, k_TS3RegistryKeySuffix, String.Empty);
                }
                if (value != null)
                {
                    string sProcUser64 = getFullTS3ProcessPathIfExists(value.ToString());
                    if (!String.IsNullOrEmpty(sProcUser64))
                    {
                        setTeamSpeakProcessLocation(sProcUser64);
                    }
                    else
                    {
                        // Clearing the value makes the final log appear only when the last source
                        // produced an executable path.
                        value = null;
                    }
                }
                if (value != null)
                {
                    s_Logger.LogInfo("Team speak full path found: " + value.ToString());
                }
            }
            catch (Exception e)
            { // We might not be allowed to read external process registry key.
                LoginSession.Instance.TeamSpeakService.handleCatchFromInstance("Unable to read teamspeak install dir from the registry", e);
            }
        }

        /// <summary>
        /// A path is assigned only if it contains one of the two executable names, checking the
        /// 32-bit name first. Any other path is ignored.
        /// </summary>
        private static void setTeamSpeakProcessLocation(string i_FullPath)
        {
            if (i_FullPath.Contains(k_TS3_32BitProcessName))
            {
                TeamSpeak32BitProcessLocation = i_FullPath;
            }
            else
            {
                if (i_FullPath.Contains(k_TS3_64BitProcessName))
                {
                    TeamSpeak64BitProcessLocation = i_FullPath;
                }
            }
        }

        /// <summary>
        /// True when either bitness has a path. This reflects only the last detection run.
        /// </summary>
        public static bool IsTS3Installed()
        {
            return !String.IsNullOrEmpty(TeamSpeak32BitProcessLocation) || !String.IsNullOrEmpty(TeamSpeak64BitProcessLocation);
        }

        /// <summary>
        /// When both executables exist in the folder, the 32-bit one is returned. When neither
        /// exists, the result is an empty string, not null.
        /// </summary>
        private static string getFullTS3ProcessPathIfExists(string i_Path)
        {
            string retValue = String.Empty;
            string check32Proc = Path.Combine(i_Path, k_TS3_32BitProcessName);
            s_Logger.LogInfo("Searching Ts3 process in: " + check32Proc);

            if (File.Exists(check32Proc))
            {
                retValue = check32Proc;
            }
            else
            {
                string check64Proc = Path.Combine(i_Path, k_TS3_64BitProcessName);
                s_Logger.LogInfo("Searching Ts3 process in: " + check64Proc);
                if (File.Exists(check64Proc))
                {
                    retValue = check64Proc;
                }
            }
            return retValue;
        }

        #endregion Registry ^
        
        /// <summary>
        /// A missing key or value gives team 0. Convert.ToInt32 throws on a value that is not
        /// numeric.
        /// </summary>
        private int getTeamId()
        {
	        using (RegistryKey owHKCU = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\LogIxnevia"))
	        {
		        var owLti = owHKCU?.GetValue("OWLTI");
		        if (owLti == null)
		        {
			        // team 0 do not attribute any value to this
			        return 0;
		        }
		        return Convert.ToInt32(owLti);
            }
        }

        /// <summary>
        /// Only text before the first '|' is parsed, as space-separated key=value pairs. sign &gt;
        /// 1 means keys must be at least 2 characters, so "a=1" is skipped. A repeated key throws
        /// in Add, which is caught and logged, so the first value wins. For example, "ab=x\sy
        /// cd=1|rest" gives {ab:"x y", cd:"1"}.
        /// </summary>
        private static IDictionary<string, string> parseArguments(string i_ClientString)
        {
            IDictionary<string, string> Result = new Dictionary<string, string>();
            string sSplitLine = String.Empty;
            if (i_ClientString.Contains('|'))                
            {
                sSplitLine = i_ClientString.Substring(0, i_ClientString.IndexOf('|'));
            }
            else
            {
                sSplitLine = i_ClientString;
            }

            string[] sParts = sSplitLine.Split(' ');
            foreach (string sPart in sParts)
            {
                try
                {
                    int sign = sPart.IndexOf('=');

                    if (sign > 1)
                    {
                        var key = sPart.Substring(0, sign);
                        var value = sPart.Substring(sign + 1, sPart.Length - sign - 1);
                        Result.Add(key, parseTSstring(value));
                    }
                }
                catch (Exception exp)
                {
                    s_Logger.LogVerbose(
                          "Unable to parse argument from TS response: " + sPart + "\n" +
                          "Exception: " + exp.ToLongString() + "\n" +
                          "Full response from TS:\n" + i_ClientString + "\n\n");
                }
            }

            return Result;
        }

        private static String parseTSstring(string i_Response)
        {
            _ = string.Empty;
            // This undoes the client's escapes in this order: \s to space, \/ to slash, \\ to
            // backslash, \p to pipe. For example, "a\sb\pc" becomes "a b|c".
            string sResponse = i_Response.Replace("\\s", " ").Replace("\\/", "/").Replace("\\\\", @"\").Replace("\\p", "|");
            return sResponse;
        }

        public void CheckSync()
        {
        }

        private void handleCatchFromInstance(string i_Message, Exception e)
        {
	        s_Logger.HandleCatch(e, i_Message);
        }

        #endregion Private Methods
        #region Public Api
        
        public TeamSpeakModel TeamSpeakModel
        {
            get { return Model as TeamSpeakModel; }
        }

        public BOCDictionary<ICSAccount> Buddies
        {
            get { return m_TeamSpeakModel.Buddies; }
        }

        /// <summary>
        /// Each name is looked up without ".exe", as GetProcessesByName requires. A running 32-bit
        /// client is preferred over a 64-bit one.
        /// </summary>
        private OWProcessInfo GetTSProcessInfo()
        {
            var fullprocess32Bit = k_TS3_32BitProcessName.Split('.');
            var tsProcesses32Bit = FindProcessByName(fullprocess32Bit[0]);

            var fullprocess64Bit = k_TS3_64BitProcessName.Split('.');
            var tsProcesses64Bit = FindProcessByName(fullprocess64Bit[0]);

            return tsProcesses32Bit ?? tsProcesses64Bit;
        }

        /// <summary>
        /// Only the first matching process is reported, with ".exe" appended back to its name.
        /// </summary>
        private OWProcessInfo FindProcessByName(string name)
        {
            var tsProcesses = Process.GetProcessesByName(name);
            if (tsProcesses == null || tsProcesses.Length == 0)
            {
                return null;
            }

            return new OWProcessInfo
            {
                Name =  tsProcesses[0].ProcessName + ".exe",
                ID = (uint)tsProcesses[0].Id
            };
        }
        
        /// <summary>
        /// When the client is already Loading, Running or Injected, the service only connects. It
        /// never launches a second client from this path.
        /// </summary>
        public void CheckAndTryLaunchTeamSpeakProcess()
        {
            // The bin location is refreshed from the API on every call, so it can be null here.
            m_TSBinLocation = TS3ClientAPI.TSBinLocation;
            if (TeamSpeakModel.TeamSpeakProcessStatus == eTeamSpeakProcessStatus.Loading ||
                TeamSpeakModel.TeamSpeakProcessStatus == eTeamSpeakProcessStatus.Running ||
                TeamSpeakModel.TeamSpeakProcessStatus == eTeamSpeakProcessStatus.Injected)
            {
                s_Logger.LogInfo("TeamSpeakService - connect to Ts client " + TeamSpeakModel.TeamSpeakProcessStatus.ToString());
                connectToTS3Client();
                return;
            }

            // TS bin loaction could come from TS process or from TS registry location
            if (string.IsNullOrEmpty(m_TSBinLocation) && string.IsNullOrEmpty(TeamSpeak64BitProcessLocation) && string.IsNullOrEmpty(TeamSpeak32BitProcessLocation))
            {
                TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.NotInstalled;
                return;
            }

            TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.Loading;

            // A window that answers the wake means the client is already up. The delayed timer
            // forces a launch 20000 ms later unless something stops it.
            if (TryWakeUpTS3Window()) // window TS3
            {
                s_Logger.LogInfo("Found TS client window..  so client is already running..");
                initTeamSpeakDelayedLoadingTimer();
                m_TeamSpeakDelayedLoadingTimer.StartIn();
                // Without process info yet, the connection waits for the process-entered
                // notification.
                if (m_currentlyRunningTSProcess != null)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        connectToTS3Client();
                    }));
                }
                else
                {
                    s_Logger.LogInfo("TeamSpeak service waiting for TS process info..");
                }
            }
            else
            {
                // The timeout timer is created once and restarted on each launch attempt.
                if (m_ProcessLoadingTimeoutTimer == null)
                {
                    initProcessLoadingTimeoutTimer();
                }
                m_ProcessLoadingTimeoutTimer.StartIn();

                LaunchTeamSpeakProcess();
            }
        }


        /// <summary>
        /// When the status is already VC100ModuleMissing, it is set to Loading and back after 2000
        /// ms. Observers therefore see a change instead of a repeated value.
        /// </summary>
        private void switchToVCModuleMissingState()
        {
            if (TeamSpeakModel.TeamSpeakProcessStatus == eTeamSpeakProcessStatus.VC100ModuleMissing)
            {
                TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.Loading;

                m_Actions.RegisterAsyncAction(() =>
                {
                    // The sleep runs as an async queue action, so the sync context is not blocked.
                    System.Threading.Thread.Sleep(2000);

                    m_Actions.RegisterSyncAction(() =>
                    {
                        TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.VC100ModuleMissing;
                    });
                }, false);
            }
            else
            {
                TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.VC100ModuleMissing;
            }
        }

        private void wakeUpOrLaunchTeamSpeakProcess()
        {
            TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.Loading;
            if (TryWakeUpTS3Window())
            {
                initTeamSpeakDelayedLoadingTimer();
                m_TeamSpeakDelayedLoadingTimer.StartIn();

            }
            else
            {
                launchTeamSpeakProcess(true, false);
            }
        }

        /// <summary>
        /// The timer is created once and reused by later wake and launch paths.
        /// </summary>
        private void initTeamSpeakDelayedLoadingTimer()
        {
            if (m_TeamSpeakDelayedLoadingTimer != null)
            {
                return;
            }

            m_TeamSpeakDelayedLoadingTimer = new ExtendedTimer
            {
                IntervalMilli = 20000,
                OnTimer = (sender, e) =>
                {
                    // The timer stops itself before queueing, so each StartIn gives at most one
                    // forced launch.
                    m_TeamSpeakDelayedLoadingTimer.Stop();
                    m_Actions.RegisterSyncAction(() =>
                    {
                        launchTeamSpeakProcess(true, false);
                    });
                }
            };
        }

        /// <summary>
        /// After 20000 ms, a status still at Loading with no connection in progress is treated as a
        /// failed start, and the client link is dropped.
        /// </summary>
        private void initProcessLoadingTimeoutTimer()
        {
            m_ProcessLoadingTimeoutTimer = new ExtendedTimer
            {
                IntervalMilli = 20000,
                OnTimer = (sender, e) =>
                {
                    m_ProcessLoadingTimeoutTimer.Stop();
                    m_Actions.RegisterSyncAction(() =>
                    {
                        // A connection in progress suppresses the error, even if it started late.
                        if (TeamSpeakModel.TeamSpeakProcessStatus == eTeamSpeakProcessStatus.Loading &&
                            TS3ClientAPI.TCConnectionStatus != eTCConnectionStatus.Connecting)
                        {
                            TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.ErrorWhileTryingToRunProcess;
                            TS3ClientAPI.DisconnectFromClient();
                        }
                    });
                }
            };

        }

        public void LaunchTeamSpeakProcess()
        {
            LaunchTeamSpeakProcess(false);
        }
        /// <summary>
        /// Public launches never start the timeout timer, so their failures do not change the
        /// process status.
        /// </summary>
        public void LaunchTeamSpeakProcess(bool forceLaunch,string i_ServerURI=null)
        {
            launchTeamSpeakProcess(false, forceLaunch, i_ServerURI);			
		}

        private void launchTeamSpeakProcess( bool i_UseTimeoutTimer, bool i_ForceLaunch, string i_ServerURI = null)
        {
            if (i_UseTimeoutTimer)
            {
                if (m_ProcessLoadingTimeoutTimer == null)
                {
                    initProcessLoadingTimeoutTimer();
                }
                m_ProcessLoadingTimeoutTimer.StartIn();
            }
            try
            {
                IntPtr hTeamSpeak = FindTeamSpeakHandle();
                bool isAlreadyRunning = hTeamSpeak != IntPtr.Zero;
                // A launch without force is refused while the window exists. A forced launch is
                // sent to the running client, for example to pass a server URI.
                if (isAlreadyRunning && !i_ForceLaunch)
                {
                    s_Logger.LogError("LaunchTeamSpeakProcess while TS already running");
                    return;
                }

                if (isAlreadyRunning)
                {
                    // A launch within 3 seconds of the previous one is only logged. It is not
                    // blocked.
                    if ((DateTime.Now - m_LastTSLanuch).TotalSeconds < k_TSIntervalBetweenLaunch)
                    {
                        s_Logger.LogWarning("LaunchTeamSpeakProcess to soon!");
                    }
                }

                string args = string.Empty;
                if (!string.IsNullOrEmpty(i_ServerURI))
                {
                    // The URI is quoted so spaces in it stay one argument.
                    args = "\"" + i_ServerURI + "\"";
                }

                // Open teamspeak in ingame mode
                bool startTsInIngameMode = false;
                // While the overlay is in the foreground, the client is started with -ingame and a
                // hidden window.
                if (LoginSession.Instance.OverlayService.Model.InForeground)
                {
                    startTsInIngameMode = true;
                    s_Logger.LogVerbose("Launching Teamspeak with -ingame flag");
                    args += " -ingame";
                }

                string TSProcessLocation = string.Empty;
                // For a running client, the executable matching its bitness is chosen, comparing
                // names case-insensitively.
                if (hTeamSpeak != IntPtr.Zero && m_currentlyRunningTSProcess != null)
                {
                    if (Path.GetFileName(m_currentlyRunningTSProcess.Name).ToLower().Equals(k_TS3_64BitProcessName.ToLower()) || m_currentlyRunningTSProcess.Name.ToLower().Equals(k_TS3_64BitProcessName.ToLower()))
                    {
                        TSProcessLocation = TeamSpeak64BitProcessLocation;
                    }
                    else
                    {
                        TSProcessLocation = TeamSpeak32BitProcessLocation;
                    }
                }

                // Otherwise the 64-bit path is preferred and the 32-bit path is the fallback.
                if (String.IsNullOrEmpty(TSProcessLocation))
                {
                    TSProcessLocation = (!String.IsNullOrEmpty(TeamSpeak64BitProcessLocation)) ? TeamSpeak64BitProcessLocation
                                                                                               : TeamSpeak32BitProcessLocation;
                }

                if (String.IsNullOrEmpty(TSProcessLocation))
                {
                    s_Logger.LogWarning("Not loading teamspeak - can't find TS process path was null");
                    return;
                }
                s_Logger.LogVerbose("Launching team speak process");
                // The file name and working directory are split from the full path, so the client
                // starts from its install folder.
                ProcessStartInfo procInfo = new ProcessStartInfo(Path.GetFileName(TSProcessLocation), args);
                procInfo.WorkingDirectory = Path.GetDirectoryName(TSProcessLocation);
                if (startTsInIngameMode)
                {
                    procInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                ProcessHelper.Start(procInfo, false);
                // The last-launch time and the event are updated only after the start call
                // returned without throwing.
                m_LastTSLanuch = DateTime.Now;
                
                TSProcessLaunched?.Invoke(this, EventArgs.Empty);
                
                s_Logger.LogVerbose("Successfully launched team speak process");
            }
            catch (Exception e)
            {
                // Only launches that use the timeout timer mark the status as an error and cancel
                // the pending injection.
                if (i_UseTimeoutTimer)
                {
                    m_InjectToTS3ClientWhenLaunched = false;
                    TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.ErrorWhileTryingToRunProcess;
                }
                s_Logger.LogInfo("Unable to launch Team Speak client: " + e.ToLongString());
            }
        }
        
        public void InjectTS3Client()
        {
            s_Logger.LogInfo("InjectTS3Client request");
            bool runTeamSpeakAfterInjection = true;
            // This passes false, so this overload never restores windows or relaunches after
            // injection.
            this.InjectTS3Client(!runTeamSpeakAfterInjection);
        }

        public void InjectTS3Client(bool i_RunTeamSpeakAfterInjection)
        {
            // Injection needs a detected install path for at least one bitness.
            if (String.IsNullOrEmpty(TeamSpeak32BitProcessLocation) && String.IsNullOrEmpty(TeamSpeak64BitProcessLocation))
            {
                return;
            }
            m_RunTeamSpeakAfterInjection = i_RunTeamSpeakAfterInjection;
            // Install detection and the game flag are refreshed before deciding.
            LoginSession.Instance.TeamSpeakService.InitializeTSState();
            if (m_currentlyRunningTSProcess != null)
            {
                GameInfo CurrentlyPlayedGame = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();

                //If we have game info and the TS feature is disabled: don't inject ts3client.
                if (CurrentlyPlayedGame != null && CurrentlyPlayedGame.DisableFeature_TS3)
                {
                    return;
                }
                m_WaitingForInjection = true;
                LoginSession.Instance.ProcessManager.InjectThirdParty(m_currentlyRunningTSProcess);
            }
        }

        #region ProcessManager Communication
        /// <summary>
        /// The timeout is stopped and the status set to Running asynchronously on the GUI thread.
        /// Errors are logged and not rethrown.
        /// </summary>
        public void HandleTS3ProcessLaunched_OMT(string i_ProcessName)
        {
            RunOnGUI.RunGUIAsync(()=>
            {
                try
                {
                    CheckSync();
                    if (m_ProcessLoadingTimeoutTimer != null)
                    {
                        m_ProcessLoadingTimeoutTimer.Stop();
                    }
                    m_TeamSpeakRunningProcess = i_ProcessName;
                    InitializeTSState();
                    TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.Running;
                    // The pending-inject flag is cleared before injecting, so the injection runs
                    // once.
                    if (m_InjectToTS3ClientWhenLaunched)
                    {
                        m_InjectToTS3ClientWhenLaunched = false;
                        m_TeamSpeakDelayedLoadingTimer.Stop();
                        this.InjectTS3Client();
                    }
                }
                catch(Exception ex)
                {
                    s_Logger.LogErrorEx("HandleTS3ProcessLaunched_OMT error", ex);
                }
            });

        }
        /// <summary>
        /// Shows the injected TS3Client windows.
        /// </summary>
        public void ShowInjectedTS3ClientWindows()
        {
            LoginSession.Instance.OverlayService.Control3rdPartyApp("Hhaaaa... How Funny You Are???!", eTPAppAction.Restore);
        }
        /// <summary>
        /// Hides the injected TS3Client windows.
        /// </summary>
        public void HideInjectedTS3ClientWindows()
        {
            LoginSession.Instance.OverlayService.Control3rdPartyApp("Hhaaaa... How Funny You Are???!", eTPAppAction.Minimize);
        }
        /// <summary>
        /// Tries to wake up the TS3 window.
        /// </summary>
        public bool TryWakeUpTS3Window()
        {
            bool bSuccess = true;
            try
            {
                uint wakeupMessage = 0x000D;
                uint SMTO_NORMAL = 0x00000002;
                // SendMessageTimeout takes milliseconds, so 0x3c is 60 ms.
                uint timeout = 0x3c;
                
                IntPtr hWnd = FindTeamSpeakHandle();
                if (hWnd != IntPtr.Zero)
                {
                    IntPtr result;
                    if (User32.SendMessageTimeout(hWnd, wakeupMessage, IntPtr.Zero, IntPtr.Zero, SMTO_NORMAL, timeout, out result) == IntPtr.Zero)
                    {
                        bSuccess = false;
                    }
                }
                else
                {
                    bSuccess = false;
                }
            }
            catch(Exception exp)
            {
                bSuccess = false;
                s_Logger.LogError("Failed to wake TS3Window: ", exp);
            }

            return bSuccess;
        }

        /// <summary>
        /// populates the TS3 handle from the window
        /// </summary>
        /// <returns>the window handle, or IntPtr.Zero if it was not found</returns>
        private static IntPtr FindTeamSpeakHandle()
        {
            var hTeamSpeak = IntPtr.Zero;
            try
            {
                foreach (string classname in k_TSWindowClassName)
                {
                    hTeamSpeak = Kernel32Wrapper.FindWindow(classname, k_TSWindowWindowName);

                    if (hTeamSpeak != IntPtr.Zero)
                    {
                        break;
                    }
                }
            }
            catch(Exception exp)
            {
                s_Logger.LogError("Failed to find teamspeak handler: ", exp);
            }
            return hTeamSpeak;
        }

        /// <summary>
        /// Returns false when no window is found or the window does not answer within 60 ms.
        /// Callers here ignore the result.
        /// </summary>
        private bool sendMessageToTeamSpeakThatOWIsReady()
        {
            bool bSuccess = true;
            uint SMTO_NORMAL = 0x00000002;
            uint timeout = 0x3c;
            s_Logger.LogVerbose("Searching for TS client window name: " + k_TSWindowWindowName + ", Class: " + String.Join(",", k_TSWindowClassName));

            uint WM_USER = 0x0400;
            // WM_USER + 10 is 0x040A.
            uint WM_OW_INITIALIZED = WM_USER + 10;
            IntPtr hWnd = FindTeamSpeakHandle();
            if (hWnd != IntPtr.Zero)
            {
                s_Logger.LogVerbose("Sending WM_USER+10 to teamspeak client");
                IntPtr result;
                if (User32.SendMessageTimeout(hWnd, WM_OW_INITIALIZED, IntPtr.Zero, IntPtr.Zero, SMTO_NORMAL, timeout, out result) == IntPtr.Zero)
                {
                    bSuccess = false;
                }
            }
            else
            {
                bSuccess = false;
            }

            return bSuccess;
        }
        #endregion ProcessManager Communication

        /// <summary>
        /// Connecting requires the plugin extension to be installed and notifications to be enabled
        /// in settings.
        /// </summary>
        public static Boolean ShouldConnectToTeamspeak()
        {
            ExtensionData teamspeakExtension = LoginSession.Instance.ExtensionDataManager.GetExtension(kTeamspeakUID);
            if (teamspeakExtension == null || !teamspeakExtension.IsInstalled)
            {
                return false;
            }

            return (bool)SettingsBL.StaticGeneral.TeamSpeak_AreNotificationsEnabled;
        }
        #endregion Public Api

        /// <summary>
        /// Only the plugin with this UID triggers a reconnect, and only when the client is already
        /// running.
        /// </summary>
        private void ExtensionDataManager_ExtensionInstalled(object sender, ExtensionInstalledEventArgs e)
        {
	        if (e.ExtensionData.Type != ExtensionType.TSPlugin)
	        {
		        return;
	        }
	        if (e.ExtensionData.UID != kTeamspeakUID)
	        {
		        return;
	        }
            // The running check and connect run on a pool thread, and all exceptions are
            // swallowed.
            Task.Run(() =>
            {
                try
                {
                    if (TS3ClientAPI.IsTSRunning)
                    {
                        this.connectToTS3Client();
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Removing this plugin disconnects the service. Disconnect errors are logged and not
        /// rethrown.
        /// </summary>
        private void ExtensionDataManager_ExtensionRemoved(object sender, ExtensionRemovedEventArgs e)
        {
	        if (e.ExtensionData.Type != ExtensionType.TSPlugin)
	        {
		        return;
	        }
	        if (e.ExtensionData.UID != kTeamspeakUID)
	        {
		        return;
	        }

            try
            {
                s_Logger.LogInfo("Teamspeak up removed: disconnecting from TS client");
                this.Disconnect();
            }
            catch (Exception e2)
            {
                s_Logger.LogErrorEx("Teamspeak Disconnect error", e2);
            }
        }

        /// <summary>
        /// The guard makes handler subscription and API creation happen once. Repeated calls do
        /// nothing.
        /// </summary>
        public void InitializeEventsAndControlDLL()
        {
            CheckSync();

            if (!m_AlreadyInitialized)
            {
                m_AlreadyInitialized = true;
                this.initControlDLL();
                LoginSession.Instance.ProcessManager.DecideUnknownProcess += ProcessManager_DecideUnknownProcess;
                LoginSession.Instance.ProcessManager.ProcessStateChanged += ProcessManager_ProcessStateChanged;
                LoginSession.Instance.GamesManager.GameExecuted += GamesManager_GameExecuted;
                LoginSession.Instance.OverlayService.Model.InForegroundChanged += OverlayService_ForegroundChanged;
	            LoginSession.Instance.ExtensionDataManager.ExtensionRemoved += this.ExtensionDataManager_ExtensionRemoved;
				LoginSession.Instance.ExtensionDataManager.ExtensionInstalled += this.ExtensionDataManager_ExtensionInstalled;
                ToggleShow = true;

                // Taken here, on the service's thread: on the pool thread below CurrentDispatcher
                // would be a new dispatcher that never runs what is queued on it.
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                Task.Run(() =>
                {
                    try
                    {
                        if (TS3ClientAPI.IsTSRunning)
                        {
                            dispatcher.BeginInvoke(new Action(() =>
                            {
                                connectToTS3Client();
                            }));
                        }
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// The status shows Initializing at once. Detection and the launch check run on the queue
        /// 2000 ms later.
        /// </summary>
        public void ReInitializeTSState()
        {
            CheckSync();
            TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.Initializing;

            m_Actions.RegisterAsyncAction(() =>
            {
                System.Threading.Thread.Sleep(2000);

                m_Actions.RegisterSyncAction(() =>
                {
                    InitializeTSState();
                    LoginSession.Instance.TeamSpeakService.CheckAndTryLaunchTeamSpeakProcess();
                });
            }, false);
        }

	    /// <summary>
	    /// The game flag is refreshed only while the overlay is in the foreground. Leaving the
	    /// foreground resets it elsewhere.
	    /// </summary>
	    public void InitializeTSState()
        {
            CheckSync();
            DetectTS3InstallLocation();

            if (LoginSession.Instance.OverlayService.Model.InForeground)
            {
                SetTS3DisableFlagAccordingToCurrentPlayedGame();
            }
        }

        private void ProcessManager_ProcessStateChanged(OWProcessInfo i_ProcessInfo, eProcessStateValue i_ProcessState)
        {
            string processOnlyName = Path.GetFileName(i_ProcessInfo.Name);

            if (processOnlyName.Equals(k_TS3_32BitProcessName) || processOnlyName.Equals(k_TS3_64BitProcessName) ||
                processOnlyName.Equals(m_TSBinLocation))
            {
                if (i_ProcessState == eProcessStateValue.Entered)
                {
                    // An elevated client is handled only if this process is elevated too. A
                    // non-elevated client is always handled.
                    bool isAdminEligble = !i_ProcessInfo.IsAdmin || AdminUtil.IsElevated();


                    if (isAdminEligble)
                    {
                        // The connection is attempted before the process is recorded. The
                        // launched-handler then runs asynchronously on the GUI thread with the
                        // file name only.
                        connectToTS3Client();
                        m_currentlyRunningTSProcess = i_ProcessInfo;
                        HandleTS3ProcessLaunched_OMT(Path.GetFileName(i_ProcessInfo.Name));
                    }
                }

                else if (i_ProcessState == eProcessStateValue.ThirdParty)
                {
                    s_Logger.LogInfo("Overlayservice says - TS Client Injected");
                    // Marking the client Injected also ends the wait started in InjectTS3Client.
                    LoginSession.Instance.TeamSpeakService.TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.Injected;
                    m_WaitingForInjection = false;

                    // The flag is consumed here, so one injection request restores the windows and
                    // relaunches at most once.
                    if (m_RunTeamSpeakAfterInjection)
                    {
                        m_RunTeamSpeakAfterInjection = false;
                        LoginSession.Instance.TeamSpeakService.ShowInjectedTS3ClientWindows();
                        // This warns only when a process had been recorded and no 32-bit or 64-bit
                        // client process can be found now. The forced launch below runs either
                        // way.
                        if (!(m_currentlyRunningTSProcess == null || GetTSProcessInfo() != null))
                        {
                            s_Logger.LogWarning("Overlayservice says - Teamspeak Injected but TS process has terminated");
                        }
                        LaunchTeamSpeakProcess(true);
                    }

                    //Tell TS3 OW was injected.
                    sendMessageToTeamSpeakThatOWIsReady();
                }

                else if ((i_ProcessState == eProcessStateValue.Quit) && !(m_currentlyRunningTSProcess == null || i_ProcessInfo.ID != m_currentlyRunningTSProcess.ID))
                {
                    s_Logger.LogInfo("Overlayservice says - Teamspeak process has terminated");
                    m_currentlyRunningTSProcess = null;
                    LoginSession.Instance.TeamSpeakService.TeamSpeakModel.TeamSpeakProcessStatus = eTeamSpeakProcessStatus.NotRunning;
                    LoginSession.Instance.TeamSpeakService.ToggleShow = true;
                }
            }

            // The helper quitting is passed to the client API only while a client process is
            // tracked.
            if (processOnlyName.Equals(k_TS_IxneviaHelperProcessName) &&
                        (i_ProcessState == eProcessStateValue.Quit))
            {
                if (m_currentlyRunningTSProcess != null)
                {
                    TS3ClientAPI.HandleHelperProcessQuit();
                }
            }
        }

        /// <summary>
        /// The client executables and the helper are claimed for manual handling, matching names
        /// case-insensitively. Every other process gets NoUsage.
        /// </summary>
        private eProcessUsageValue ProcessManager_DecideUnknownProcess(OWProcessInfo processInfo)
        {
            string processOnlyName = Path.GetFileName(processInfo.Name).ToLower();

            if (processOnlyName.Equals(k_TS3_32BitProcessName.ToLower()) || processOnlyName.Equals(k_TS3_64BitProcessName.ToLower()) ||
                processOnlyName.Equals(k_TS_IxneviaHelperProcessName.ToLower()))
            {
                return eProcessUsageValue.Manual;
            }
            else
	        {
		        return eProcessUsageValue.NoUsage;
	        }
        }
    }
}
