/*
 * Tracks one voice call or conference across the voice call services and keeps its state: the
 * current participants, the ringing caller with any group it brings, and the remote host when this
 * user is a guest. From that state it derives whether a call is in progress, this user's role and
 * which actions a selection of callables allows. The constructor subscribes to the VoiceCallEvent
 * of each IVoiceCallService registered at that time. Each event goes through a switch that updates
 * the state, then refreshes the push-to-talk binding and re-raises the event. User actions check
 * the same state through the can* predicates before calling the current service, and the nested
 * PTT manager mutes and unmutes that service as the "PTT" hot key goes down and up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Properties;
using IxneVia.Client.BL.SkypeAdapters;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Managers
{
    public class VoiceCallManager : INotifyPropertyChanged
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// PlaceCallsAsync keeps only this many callables from a selection, so picking 6 contacts
        /// calls the first 4 in enumeration order.
        /// </summary>
        public const int k_MaxNumOfCallablesToCall = 4;

        /// <summary>
        /// Central state: IsInProgress is a count above 0, and RoleInConference is Host when the
        /// count is above 1 and no remote host is set. The constructor hooks CollectionChanged so
        /// that any change drops the cached conference chat room.
        /// </summary>
        private readonly BOCDictionary<ICallable> m_CurrentConferenceParticipants = new BOCDictionary<ICallable>();
        private PTTManager m_PTTManager;
        /// <summary>
        /// Created on first access. Building it subscribes to LoginSession's key binding events, so
        /// LoginSession.Instance must be ready before this property is first read, including
        /// through VoiceStreamMode or a voice call event.
        /// </summary>
        public PTTManager PttManager
        {
            get
            {
                if (m_PTTManager == null)
                {
                    m_PTTManager = new PTTManager(this);
                }
                return m_PTTManager;
            }
        }

        /// <summary>
        /// Binds the "PTT" hot key to the overlay in PTT mode and turns key presses into mute
        /// state, a chat room signal and the logged-in user's conference status.
        /// </summary>
        public class PTTManager
        {
            private readonly VoiceCallManager m_VoiceCallManager;

            public PTTManager(VoiceCallManager i_VoiceCallManager)
            {
                m_VoiceCallManager = i_VoiceCallManager;
                // Press and release share one handler, which tells them apart by KeyState.
                LoginSession.Instance.KeyBindingManager.HotKeyPressed += KeyBindingManager_HotKeyPressedReleased;
                LoginSession.Instance.KeyBindingManager.HotKeyReleased += KeyBindingManager_HotKeyPressedReleased;
            }

            /// <summary>
            /// IsInProgress as seen at the previous UpdatePttKeyboardBinding call. The key is bound
            /// only on the step from no call to a call: the first event with participants binds it,
            /// and later events in the same call see true and skip.
            /// </summary>
            private bool m_WasInProgress;

            /// <summary>
            /// Called after every voice call event and when a remote host leaves.
            /// </summary>
            public void UpdatePttKeyboardBinding()
            {
                //If no call is in progress - PTT is deactivated
                if (m_VoiceCallManager.IsInProgress)
                {
                    // In live mode a call in progress leaves the PTT key unbound; in PTT mode the key
                    // is bound once, when the call starts.
                    if (VoiceStreamMode == eVoiceStreamMode.PTTMode && !m_WasInProgress)
                    {
                        // The scope is set on the same hot key object that goes to the overlay.
                        // initPTTMode then mutes the service, so speech passes only while the key
                        // is held.
                        IxneviaHotKey ixneviaHotKey = LoginSession.Instance.KeyBindingManager.GetHotKey("PTT");
                        ixneviaHotKey.HotKeyBindingScope = eHotKeyBindingScope.InGame;
                        LoginSession.Instance.OverlayService.AddOrUpdateHotKey(ixneviaHotKey);
                        initPTTMode();
                    }
                }
                else
                {
                    // Runs on every update while no call is in progress, not only when a call
                    // ends.
                    LoginSession.Instance.KeyBindingManager.GetHotKey("PTT").HotKeyBindingScope = eHotKeyBindingScope.General;
                    LoginSession.Instance.OverlayService.RemoveHotKey("PTT");
                }
                // Must run after the branch above so that the next call can see the transition.
                m_WasInProgress = m_VoiceCallManager.IsInProgress;
            }

            private eVoiceStreamMode m_VoiceStreamMode;
            /// <summary>
            /// Acts only when the value changes, and it binds or unbinds at once, even with no call
            /// in progress. Entering PTT mode mutes the service. Leaving it unmutes the service and
            /// sets the logged-in user back to Idle.
            /// </summary>
            public eVoiceStreamMode VoiceStreamMode
            {
                get { return m_VoiceStreamMode; }
                set
                {
                    if (m_VoiceStreamMode != value)
                    {
                        m_VoiceStreamMode = value;
                        if (m_VoiceStreamMode == eVoiceStreamMode.PTTMode)
                        {
                            IxneviaHotKey ixneviaHotKey = LoginSession.Instance.KeyBindingManager.GetHotKey("PTT");
                            ixneviaHotKey.HotKeyBindingScope = eHotKeyBindingScope.InGame;
                            LoginSession.Instance.OverlayService.AddOrUpdateHotKey(ixneviaHotKey);
                            initPTTMode();
                        }
                        else if (m_VoiceStreamMode == eVoiceStreamMode.LiveMode)
                        {
                            LoginSession.Instance.KeyBindingManager.GetHotKey("PTT").HotKeyBindingScope = eHotKeyBindingScope.General;
                            LoginSession.Instance.OverlayService.RemoveHotKey("PTT");
                            if (m_VoiceCallManager.CurrentVoiceCallService != null)
                            {
                                m_VoiceCallManager.CurrentVoiceCallService.Mute(false);
                                (m_VoiceCallManager.CurrentVoiceCallService.Model.LoggedInUser as ICallable).StatusInConference = eCallableStatuses.Idle;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Does nothing without a current service. With a chat room, it posts the welcome
            /// message, formatted with the logged-in user's display name, and calls
            /// ImprovePTTSignalPing with the room key. It mutes last, so the user starts silent
            /// until the key is pressed.
            /// </summary>
            private void initPTTMode()
            {
                if (m_VoiceCallManager.CurrentVoiceCallService != null)
                {
                    if (m_VoiceCallManager.ActiveConferenceChatRoom != null)
                    {
                        m_VoiceCallManager.ActiveConferenceChatRoom.SendMessage(
                            string.Format(Resources.PTTWelcomeMessage, LoginSession.Instance.SkypeService.Model.LoggedInUser.DisplayName));
                        (m_VoiceCallManager.CurrentVoiceCallService as SkypeService).ImprovePTTSignalPing(m_VoiceCallManager.ActiveConferenceChatRoom.Key.ToString());
                    }
                    m_VoiceCallManager.CurrentVoiceCallService.Mute(true);
                }
            }

            private void KeyBindingManager_HotKeyPressedReleased(object sender, IxneviaHotKeyEventArgs e)
            {
                if (e.IxneviaHotKey.Name == "PTT")
                {
                    // Down activates the key; any other key state deactivates it.
                    PTTActivated = e.KeyState == eKeyState.Down;
                }
            }

            public event EventHandler PTTActivationChanged;
            private bool m_PTTActivated;
            /// <summary>
            /// A set is ignored unless the value changes and the mode is PTT. It is also dropped,
            /// without being stored, when there is no current service, so a press outside a call
            /// leaves the value false.
            /// </summary>
            public bool PTTActivated
            {
                get { return m_PTTActivated; }
                set
                {
                    //Do something only if needed.
                    if ((m_PTTActivated != value) && (VoiceStreamMode == eVoiceStreamMode.PTTMode))
                    {
                        if (m_VoiceCallManager.CurrentVoiceCallService != null)
                        {
                            m_PTTActivated = value;
                            // Muted whenever the key is up; the signal sent to the chat room,
                            // when there is one, carries true when the key is released.
                            m_VoiceCallManager.CurrentVoiceCallService.Mute(!m_PTTActivated);
                            if (m_VoiceCallManager.ActiveConferenceChatRoom != null)
                            {
                                m_VoiceCallManager.CurrentVoiceCallService.SendPTTSignal(m_VoiceCallManager.ActiveConferenceChatRoom.Key.ToString(), m_PTTActivated == false);
                            }
                            (LoginSession.Instance.SkypeService.Model.LoggedInUser as ICallable).StatusInConference = m_PTTActivated ?
                                eCallableStatuses.TalkingPTT : eCallableStatuses.Idle;
                            // Raised only after the mute state, the signal and the status are all
                            // updated.
                            OnPTTActivationChanged();
                        }
                    }
                }
            }

            private void OnPTTActivationChanged()
            {
                if (PTTActivationChanged != null)
                {
                    PTTActivationChanged(this, EventArgs.Empty);
                }
            }
        }

        #region Event related

        #region Events: VoiceCallEvent

        public event EventHandler<CallEventArgs> VoiceCallEvent;
        /// <summary>
        /// Invoked at the end of every incoming service event, after the state is updated, so
        /// subscribers read current values of IsInProgress, HasIncomingCall and RingingCaller.
        /// </summary>
        protected virtual void OnVoiceCallEvent(CallEventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            var voiceCallEvent = VoiceCallEvent;
            if (voiceCallEvent != null)
            {
                voiceCallEvent(this, e);
            }
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// None is 1, not 0, so it is a bit of its own. Several aliases share values: 2 is Call,
        /// CallcBuddies and Start alike. GetApplicableActions only ever returns None, Call,
        /// CreateConference, AddToConferece, AnswerCall or JoinConference.
        /// </summary>
        [Flags]
        public enum eCurrentApplicableActions
        {
            None = 1,
            Call = 2,
            CreateConference = 4,
            AddToConferece = 8,
            AnswerCall = 16,
            JoinConference = 32,
            NoSelectedAccounts = 64,
            NotApplicable = 128,
            Undetermined = 256,
            ClientFailedToCall = 512,
            /// <summary>
            /// 2 | 4 | 8 = 14, so (action &amp; Initiate) != 0 holds for any of the three actions
            /// that start or extend a call.
            /// </summary>
            Initiate = (Call | CreateConference | AddToConferece),
            // The names the call action and the call-button converters read: the same options
            // under the names of the windows, plus Reject, which no selection offers.
            CallcBuddies = Call,
            AddToConference = AddToConferece,
            Answer = AnswerCall,
            AnswerConference = JoinConference,
            Empty = None,
            Start = Call,
            Accept = AnswerCall,
            InProgress = AddToConferece,
            JoinExisting = JoinConference,
            Reject = 1024
        }

        public enum eVoiceStreamMode
        {
            LiveMode,
            PTTMode
        }

        /// <summary>
        /// Not stored. RoleInConference derives it from RemoteConferenceHost and the participant
        /// count.
        /// </summary>
        public enum eRoleInConference
        {
            NA,
            Host,
            Guest
        }

        private IChatRoom m_ActiveConferenceChatRoom;
        /// <summary>
        /// Opened on demand. A null result is not cached, so the next read tries to open the room
        /// again.
        /// </summary>
        private IChatRoom ActiveConferenceChatRoom
        {
            get
            {
                if (m_ActiveConferenceChatRoom == null)
                {
                    fetchActiveConferenceChatRoom();
                }
                return m_ActiveConferenceChatRoom;
            }
        }

        /// <summary>
        /// Needs at least one participant. Cast&lt;IChattable&gt; throws InvalidCastException if a
        /// participant does not implement IChattable.
        /// </summary>
        private void fetchActiveConferenceChatRoom()
        {
            if (m_CurrentConferenceParticipants.Count > 0)
            {
                BOCDictionary<IChattable> conParticipants = new BOCDictionary<IChattable>(m_CurrentConferenceParticipants.Cast<IChattable>());
                m_ActiveConferenceChatRoom = LoginSession.Instance.ChatRoomsManager.OpenChatWith(conParticipants, false);
                if (m_ActiveConferenceChatRoom != null)
                {
                    s_Logger.LogVerbose("VCM - Current active conference chat room: " + m_ActiveConferenceChatRoom.Key);
                }
            }
        }

        /// <summary>
        /// Forwards to PttManager, which creates that manager on first use.
        /// </summary>
        public eVoiceStreamMode VoiceStreamMode
        {
            get { return PttManager.VoiceStreamMode; }
            set { PttManager.VoiceStreamMode = value; }
        }

        public BOCDictionary<ICallable> CurrentConferenceParticipants
        {
            get { return m_CurrentConferenceParticipants; }
        }

        /// <summary>
        /// HasIncomingCall is simply whether this is non-null. The setter logs only when the value
        /// changes.
        /// </summary>
        public ICallable RingingCaller
        {
            get { return m_RingingCaller; }
            set
            {
                if (m_RingingCaller != value) //Prevents an event flood from incoming skype dialogs.
                {
                    m_RingingCaller = value;
                    s_Logger.LogInfo("Setting new ringing caller: " + m_RingingCaller);
                }
            }
        }

        /// <summary>
        /// Public backing field. Writes made straight to it skip the setter's change check and
        /// logging.
        /// </summary>
        public ICallable m_RingingCaller;

        /// <summary>
        /// A non-null host makes RoleInConference return Guest. The setter raises PropertyChanged
        /// for "RoleInConference" because the role is derived from this value. A role change caused
        /// only by the participant count raises nothing.
        /// </summary>
        private ICallable RemoteConferenceHost
        {
            get { return m_RemoteConferenceHost; }
            set
            {
                if (m_RemoteConferenceHost != value) //Prevents an event flood from incoming skype dialogs.
                {
                    m_RemoteConferenceHost = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("RoleInConference"));
                }
            }
        }
        private ICallable m_RemoteConferenceHost;
        /// <summary>
        /// Participants of a ringing group call. handleIncomingGroupCall stores the event's list
        /// itself, not a copy, so later Clear calls empty that same list object.
        /// </summary>
        public List<ICallable> RingingCallerConferenceParticipants { get; set; }

        /// <summary>
        /// Keeps ConferenceParticipantsChanged subscribed on one service at a time: the handler is
        /// removed from the old service before it is added to the new one.
        /// </summary>
        private IVoiceCallService CurrentVoiceCallService
        {
            get { return m_CurrentVoiceCallService; }
            set
            {
                if (m_CurrentVoiceCallService != value)
                {
                    if (m_CurrentVoiceCallService != null)
                    {
                        m_CurrentVoiceCallService.ConferenceParticipantsChanged -= currentVoiceCallService_ConferenceParticipantsChanged;
                    }

                    m_CurrentVoiceCallService = value;

                    m_CurrentVoiceCallService.ConferenceParticipantsChanged += currentVoiceCallService_ConferenceParticipantsChanged;
                }
            }
        }

        private IVoiceCallService m_CurrentVoiceCallService;

        #endregion

        #region Public API

        /// <summary>
        /// Only the services present now are hooked; a service registered later raises events this
        /// manager does not receive.
        /// </summary>
        public VoiceCallManager()
        {
            s_Logger.LogInfo("Initializing VoiceCallManager");
            hookToCurrentVoiceCallServices();

            RingingCallerConferenceParticipants = new List<ICallable>();
            CurrentConferenceParticipants.CollectionChanged += (sender, args) =>
                                                                   {
                                                                       m_ActiveConferenceChatRoom = null;
                                                                   };
        }

        private void hookToCurrentVoiceCallServices()
        {
            foreach (IVoiceCallService currentVoiceCallService in LoginSession.Instance.AccountServiceManager.Services.Values.OfType<IVoiceCallService>())
            {
                currentVoiceCallService.VoiceCallEvent += currentVoiceCallService_VoiceCallEvent;
            }
        }

        public bool HasIncomingCall
        {
            get { return RingingCaller != null; }
        }

        /// <summary>
        /// Always false for a guest. Otherwise it is true when any participant is Calling,
        /// Connecting or CallSent.
        /// </summary>
        public bool HasOutgoingCalls
        {
            get
            {
                bool retVal = false;
                if (RoleInConference != eRoleInConference.Guest)
                {
                    foreach (ICallable callable in m_CurrentConferenceParticipants)
                    {
                        if (callable.VoiceCallStatus == eVoiceCallStatus.Calling || callable.VoiceCallStatus == eVoiceCallStatus.Connecting || callable.VoiceCallStatus == eVoiceCallStatus.CallSent)
                        {
                            retVal = true;
                            break;
                        }
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// return true if critea matches: CurrentConferencePArticipants > 0
        /// </summary>
        public bool IsInProgress
        {
            get { return CurrentConferenceParticipants.Count > 0; }
        }

        /// <summary>
        /// Guest takes precedence over Host. With 3 participants and no remote host the role is
        /// Host; a one-to-one call with 1 participant is NA, the same as no call.
        /// </summary>
        public eRoleInConference RoleInConference
        {
            get
            {
                eRoleInConference retVal = eRoleInConference.NA;
                if (RemoteConferenceHost != null)
                {
                    retVal = eRoleInConference.Guest;
                }
                else if (CurrentConferenceParticipants != null && CurrentConferenceParticipants.Count > 1)
                {
                    retVal = eRoleInConference.Host;
                }
                return retVal;
            }
        }

        #region User Callebale actions - "public" methods, to be used from user interaction.

        /// <summary>
        /// Throws when canAddToConference is false, which happens when the call state forbids
        /// adding or no callable in the list can join.
        /// </summary>
        public void AddToConference(IEnumerable<ICallable> i_Callables)
        {
            if (canAddToConference(i_Callables))
            {
                BOCDictionary<ICallable> newCallables = new BOCDictionary<ICallable>();
                foreach (ICallable callable in i_Callables)
                {
                    // Skips existing participants and the callables that cannot join (offline or
                    // on another service), so the service is asked to add only the new ones.
                    if (canJoinConference(callable))
                    {
                        // Participants are added locally before the service is asked, so
                        // IsInProgress and the participant list reflect them at once.
                        m_CurrentConferenceParticipants.Add(callable);
                        newCallables.Add(callable);
                    }
                }
                CurrentVoiceCallService.AddToConference(newCallables);
            }
            else
            {
                throw new Exception("Can not add this buddies the/a conference.");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Returns the actions currently applicable to the given callables
        /// </summary>
        /// <returns></returns>
        public eCurrentApplicableActions GetApplicableActions(IEnumerable<ICallable> i_Callables)
        {
            // An incoming call overrides the selection: a guest gets None, a user already in a
            // call gets JoinConference, and anyone else gets AnswerCall.
            eCurrentApplicableActions eCurrentApplicableAction = eCurrentApplicableActions.None;

            if (HasIncomingCall)
            {
                if (RoleInConference == eRoleInConference.Guest)
                {
                    eCurrentApplicableAction = eCurrentApplicableActions.None;
                }
                else if (CurrentConferenceParticipants.Count > 0)
                {
                    eCurrentApplicableAction = eCurrentApplicableActions.JoinConference;
                }
                else
                {
                    eCurrentApplicableAction = eCurrentApplicableActions.AnswerCall;
                }
            }
            else
            {
                // Counts every callable, offline ones included. Three selected with one offline
                // still yields CreateConference rather than Call.
                int GroupCount = i_Callables.Count();
                // True when no callable is online, and also for an empty selection, where
                // FirstOrDefault returns null. Either way the result stays None.
                bool retemp = i_Callables.FirstOrDefault(callable => callable.OnlineStatus != eOnlineStatus.Offline) == null;
                // During a call, the result is AddToConferece if at least one callable can join;
                // otherwise it stays None.
                if (IsInProgress)
                {
                    if (canAddToConference(i_Callables))
                    {
                        eCurrentApplicableAction = eCurrentApplicableActions.AddToConferece;
                    }
                }
                else if (!(HasOutgoingCalls || retemp) && canCreateConference(i_Callables))
                {
                    // Example: no call, no outgoing calls, and two online callables on the same
                    // idle service gives a count of 2, so CreateConference; a single callable
                    // gives Call.
                    eCurrentApplicableAction = (GroupCount > 1 ? eCurrentApplicableActions.CreateConference : eCurrentApplicableActions.Call);
                }
            }

            return eCurrentApplicableAction;
        }

        /// <summary>
        /// Declines the current incoming call, if any,
        /// and sets the current incoming call to null
        /// </summary>
        public void DeclineIncomingCall()
        {
            // Clears only RingingCaller; RingingCallerConferenceParticipants is left as it is.
            if (RingingCaller != null)
            {
                DeclineIncomingCall(RingingCaller);
                RingingCaller = null;
            }
        }

        /// <summary>
        /// Declines through the callable's own service, not through CurrentVoiceCallService, so it
        /// works even before any call is set up. A null callable is ignored.
        /// </summary>
        public void DeclineIncomingCall(ICallable i_Callable)
        {
            if (i_Callable != null)
            {
                i_Callable.VoiceCallService.DeclineIncomingCall(i_Callable);
            }
        }

        /// <summary>
        /// Throws for a guest. With no current service the call does nothing.
        /// </summary>
        public void KickParticipants(BOCDictionary<ICallable> i_Callables)
        {
            if (RoleInConference == eRoleInConference.Guest)
            {
                throw new Exception("Unable to kick conference participants of an un-hosted conference.");
            }

            if (CurrentVoiceCallService != null)
            {
                CurrentVoiceCallService.KickParticipants(i_Callables);
            }
        }

        public void HangUp()
        {
            if (CurrentVoiceCallService != null)
            {
                // A guest leaves by removing the remote host on its own service and then clearing
                // the local list. A host, or a one-to-one call, is ended through the service, and
                // the local list is updated by the event handlers.
                if (RoleInConference == eRoleInConference.Guest)
                {
                    CurrentVoiceCallService.KickParticipant(RemoteConferenceHost);
                    CurrentConferenceParticipants.Clear();
                }
                else
                {
                    CurrentVoiceCallService.HangUp();
                }
            }
        }

        /// <summary>
        /// Handed to GetConferenceParticipantsAsync. The foreach casts each ICSAccount to ICallable
        /// and throws InvalidCastException on an account that does not implement it.
        /// </summary>
        private void conferenceParticipantsCallback(IList<ICSAccount> i_ConferenceParticipants)
        {
            foreach (ICallable conferenceParticipant in i_ConferenceParticipants)
            {
                m_CurrentConferenceParticipants.Add(conferenceParticipant);
            }

            RingingCallerConferenceParticipants.Clear();
        } // conferenceParticipantsCallback 

        public void AnswerIncomingCall()
        {
            if (RingingCaller != null)
            {
                // A non-empty group list marks a ringing group call; otherwise the ringing call is
                // one-to-one.
                if (RingingCallerConferenceParticipants != null && RingingCallerConferenceParticipants.Count > 0)
                {
                    // A group call is answered only when this user is idle. Otherwise the stored
                    // group is just cleared below, with no answer or decline sent.
                    if (!IsInProgress && !HasOutgoingCalls)
                    {
                        CurrentVoiceCallService = RingingCaller.VoiceCallService;
                        if (CurrentVoiceCallService != null)
                        {
                            (CurrentVoiceCallService as SkypeService).GetConferenceParticipantsAsync(RingingCaller,
                                conferenceParticipantsCallback);
                            CurrentVoiceCallService.Answer(RingingCaller);
                        }
                    }
                    RingingCallerConferenceParticipants.Clear();
                }
                else
                {
                    // During a call, a one-to-one caller is merged into the current conference
                    // through AnswerAndJoinToConference.
                    if (canAnswerIncomingCall())
                    {
                        CurrentVoiceCallService = RingingCaller.VoiceCallService;
                        if (CurrentVoiceCallService != null)
                        {
                            if (!IsInProgress)
                            {
                                CurrentVoiceCallService.Answer(RingingCaller);
                            }
                            else
                            {
                                CurrentVoiceCallService.AnswerAndJoinToConference(RingingCaller);
                            }
                        }
                    }
                }
            }
        }

        #region Ringing

        /// <summary>
        /// A selection that canCreateConference rejects, an empty one included, is silently
        /// ignored.
        /// </summary>
        public void PlaceCallsAsync(IEnumerable<ICallable> i_Callables)
        {
            if (i_Callables.Count() > k_MaxNumOfCallablesToCall)
            {
                i_Callables = i_Callables.Take(k_MaxNumOfCallablesToCall);
            }

            if (canCreateConference(i_Callables))
            {
                // Every callable shares one service, as canCreateConference checked, so the first
                // callable's service serves them all.
                CurrentVoiceCallService = i_Callables.First().VoiceCallService;
                CurrentVoiceCallService.CreateConference(i_Callables);
            }
        }
        #endregion

        #endregion

        #region Notifications

        #region This manager notifications

        /// <summary>
        /// Acts only during a call. If the only local participant equals the event's host, this
        /// user is a guest and that participant becomes RemoteConferenceHost. A guest's local list
        /// is then brought in line with the event's list.
        /// </summary>
        private void currentVoiceCallService_ConferenceParticipantsChanged(object sender, ConferenceParticipantsEventArgs e)
        {
            if (CurrentVoiceCallService != null && IsInProgress)
            {
                if (RoleInConference == eRoleInConference.Host)
                {
                    s_Logger.LogWarning("VCM - WARNING, We're hosting a conference and reached: CurrentVoiceCallService_ConferenceParticipantsChanged");
                }

                // Example: a local list of just [A] with e.ConferenceHost equal to A makes A the
                // remote host, and the role turns to Guest.
                if (m_CurrentConferenceParticipants.Count == 1 && m_CurrentConferenceParticipants[0].Equals(e.ConferenceHost))
                {
                    RemoteConferenceHost = m_CurrentConferenceParticipants[0];
                }

                if (RemoteConferenceHost != null)
                {
                    // The event's list is the authority here: missing callables are added, and
                    // callables it lacks are removed.
                    IList<ICallable> actualConferenceParticipants = e.ConferenceParticipants;

                    //Added callables
                    foreach (ICallable callable in actualConferenceParticipants)
                    {
                        if (callable != null && !m_CurrentConferenceParticipants.Contains(callable))
                        {
                            m_CurrentConferenceParticipants.Add(callable);
                        }
                    }

                    //Removed callables
                    for (int i = m_CurrentConferenceParticipants.Count-1; i >= 0; i-- )
                    {
                        ICallable callable = m_CurrentConferenceParticipants[i];
                        if (!actualConferenceParticipants.Contains(callable))
                        {
                            m_CurrentConferenceParticipants.Remove(callable);
                        }
                    }

                    //No more participants in the conference
                    if (m_CurrentConferenceParticipants.Count == 1)
                    {
                        RemoteConferenceHost = null;
                        PttManager.UpdatePttKeyboardBinding();
                    }
                }
            }
        }

        #region Incoming event handling

        private void currentVoiceCallService_VoiceCallEvent(object sender, CallEventArgs e)
        {
            eCallEventType callEventType = e.CallEventType;
            // Event types not listed fall through and still reach the logging, the PTT update and
            // the re-raise below.
            switch (callEventType)
            {
                case eCallEventType.IncomingGroupCall:
                    handleIncomingGroupCall((e as GroupCallEventArgs).Callables);
                    break;
                case eCallEventType.IncomingCall:
                    handleIncomingCall(e.Callable);
                    break;
                case eCallEventType.IncomingCallGroupAnswered:
                    handleIncomingCallGroupAnswered(e as GroupCallEventArgs);
                    break;
                case eCallEventType.IncomingCallAnswered:
                    handleIncomingCallAnswered(e.Callable);
                    break;
                case eCallEventType.CanceledIncomingCall:
                case eCallEventType.IncomingCallDeclined:
                    handleIncomingCallCanceled(e.Callable, e);
                    break;

                case eCallEventType.CallConnecting:
                    handleCallConnecting(e.Callable);
                    break;
                case eCallEventType.CallHangUp:
                    handleCallTerminated(e.Callable);
                    break;
            }

            s_Logger.LogInfo("VCM - New status - InProgress: {0}, HasIncomingCall: {1}, HasOutgoingCalls: {2}.",
                                    IsInProgress, HasIncomingCall, HasOutgoingCalls);
            PttManager.UpdatePttKeyboardBinding();
            OnVoiceCallEvent(e);
        }

        /// <summary>
        /// Adds the callable once. If no service is set yet, it takes the service of the only
        /// participant; with more than one participant and no service it throws.
        /// </summary>
        private void handleCallConnecting(ICallable i_Callable)
        {
            if (!m_CurrentConferenceParticipants.Contains(i_Callable))
            {
                m_CurrentConferenceParticipants.Add(i_Callable);
            }

            if (CurrentVoiceCallService == null)
            {
                if (m_CurrentConferenceParticipants.Count == 1)
                {
                    CurrentVoiceCallService = m_CurrentConferenceParticipants[0].VoiceCallService;
                }
                else
                {
                    throw new Exception("Current voice call service is not set in the current conference");
                }
            }
        }
        /// <summary>
        /// A null callable means the whole call ended. For a guest, any single hang-up also ends
        /// the call locally.
        /// </summary>
        private void handleCallTerminated(ICallable i_Callable)
        {
            if (i_Callable == null)
            {
                m_CurrentConferenceParticipants.Clear();
            }
            else
            {
                m_CurrentConferenceParticipants.Remove(i_Callable);
                if (RoleInConference == eRoleInConference.Guest)
                {
                    m_CurrentConferenceParticipants.Clear();
                }
            }

            // With at most one participant left, the remote host is cleared. Example: a guest with
            // host H and participants [H, B] loses B, and the guest branch has already cleared the
            // list, so the count is 0 and H is dropped.
            if (m_CurrentConferenceParticipants.Count <= 1)
            {
                RemoteConferenceHost = null;
            }
        }


        private void handleIncomingCallGroupAnswered(GroupCallEventArgs i_GroupCallEventArgs)
        {
            // Naming the host first makes this user a guest before the participants are merged.
            RemoteConferenceHost = i_GroupCallEventArgs.Callable;
            // Keeps the list already recorded when ringing and uses a copy of the event's list
            // only when none was stored.
            if (RingingCallerConferenceParticipants.Count == 0)
            {
                RingingCallerConferenceParticipants = new List<ICallable>(i_GroupCallEventArgs.Callables);
            }

            if (CurrentVoiceCallService == null)
            {
                CurrentVoiceCallService = i_GroupCallEventArgs.Callable.VoiceCallService;
            }

            // Adds the stored group without duplicates, then clears the ringing state, so the call
            // moves from ringing into progress.
            foreach (ICallable ringingcallerconferenceParticipant in RingingCallerConferenceParticipants)
            {
                if (!m_CurrentConferenceParticipants.Contains(ringingcallerconferenceParticipant))
                {
                    m_CurrentConferenceParticipants.Add(ringingcallerconferenceParticipant);
                }
            }

            RingingCallerConferenceParticipants.Clear();
            RingingCaller = null;
        }

        /// <summary>
        /// Adds the callable that answered, takes the ringing caller's service if none is set, then
        /// clears the ringing caller.
        /// </summary>
        private void handleIncomingCallAnswered(ICallable i_Callable)
        {
            if (!m_CurrentConferenceParticipants.Contains(i_Callable))
            {
                m_CurrentConferenceParticipants.Add(i_Callable);
            }

            if (CurrentVoiceCallService == null && RingingCaller != null)
            {
                CurrentVoiceCallService = RingingCaller.VoiceCallService;
            }

            RingingCaller = null;
        }

        private void handleIncomingCall(ICallable i_Caller)
        {
            // A guest declines any new one-to-one call at once. NA and Host let it ring, and a
            // host in a call can later join the caller through AnswerIncomingCall.
            if (RoleInConference == eRoleInConference.NA || RoleInConference == eRoleInConference.Host)
            {
                RingingCaller = i_Caller;
            }
            else
            {
                DeclineIncomingCall(i_Caller);
            }
        }

        private void handleIncomingGroupCall(List<ICallable> i_Callers)
        {
            // When idle, the group is stored and its first callable becomes the ringing caller.
            if (!HasIncomingCall && !IsInProgress && !HasOutgoingCalls)
            {
                RingingCallerConferenceParticipants = i_Callers;

                RingingCaller = i_Callers[0];
            }
            else
            {
                // True when every stored participant appears in the new list. This is a subset
                // check, so extra callers in the new list still pass.
                bool isCallersEquivilant = true;
                foreach (ICallable ringingCallerconferenceParticipant in RingingCallerConferenceParticipants)
                {
                    bool isFound = false;
                    foreach (ICallable iCallable in i_Callers)
                    {
                        if (ringingCallerconferenceParticipant.Equals(iCallable))
                        {
                            isFound = true;
                            break;
                        }
                    }
                    if (!isFound)
                    {
                        isCallersEquivilant = false;
                        break;
                    }
                }
                // Reached with no call in progress and no outgoing calls only while a call is
                // ringing, so RingingCaller is non-null here. A repeat of the same ringing group
                // is kept; any other case declines the new group's first caller.
                if (IsInProgress || HasOutgoingCalls || !RingingCaller.Equals(i_Callers[0]) || !isCallersEquivilant)
                {
                    DeclineIncomingCall(i_Callers[0]);
                }
            }
        }

        /// <summary>
        /// Clears the ringing state whichever caller the event names.
        /// </summary>
        private void handleIncomingCallCanceled(ICallable i_Caller, CallEventArgs e)
        {
            RingingCaller = null;
            RingingCallerConferenceParticipants.Clear();
        }

        private bool canAnswerIncomingCall()
        {
            // The ringing caller must use the current service, or there must be no current service
            // yet, and the user must not be a guest.
            return RingingCaller != null &&
                   (CurrentVoiceCallService == null || CurrentVoiceCallService == RingingCaller.VoiceCallService) &&
                   HasIncomingCall && (RoleInConference == eRoleInConference.NA || RoleInConference == eRoleInConference.Host);
        }

        #endregion

        /// <summary>
        /// True when the call state allows adding and at least one callable can join.
        /// AddToConference later skips those that cannot.
        /// </summary>
        private bool canAddToConference(IEnumerable<ICallable> i_AccountList)
        {
            bool retVal = false;

            if (IsInProgress && RoleInConference != eRoleInConference.Guest && !HasIncomingCall && !HasOutgoingCalls
                && CurrentVoiceCallService != null && CurrentVoiceCallService.IsConferenceCallSupported() && CurrentVoiceCallService.IsAvailableToDial())
            {
                foreach (ICallable iCallable in i_AccountList)
                {
                    if (canJoinConference(iCallable))
                    {
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        /// <summary>Online, on the current service and not yet a participant.</summary>
        private bool canJoinConference(ICallable i_Callable)
        {
            return i_Callable != null && i_Callable.OnlineStatus != IxneVia.BL.Interfaces.Enums.eOnlineStatus.Offline && i_Callable.VoiceCallService != null && i_Callable.VoiceCallService == CurrentVoiceCallService && !m_CurrentConferenceParticipants.Contains(i_Callable);
        }

        /// <summary>
        /// Needs no call, no ringing call and no outgoing calls. All callables must share one
        /// service, and only the first callable's service is checked with IsIdle. An empty list
        /// stays false. Example: A and B on idle S1 gives true; A on S1 and B on S2 gives false.
        /// </summary>
        private bool canCreateConference(IEnumerable<ICallable> i_Callables)
        {
            bool retVal = false;
            IVoiceCallService voiceCallService = null;
            if (!IsInProgress && !HasIncomingCall && !HasOutgoingCalls)
            {
                foreach (ICallable callable in i_Callables)
                {
                    retVal = true;
                    if (voiceCallService == null)
                    {
                        voiceCallService = callable.VoiceCallService;
                        if (!voiceCallService.IsIdle())
                        {
                            retVal = false;
                            break;
                        }
                    }
                    else if (voiceCallService != callable.VoiceCallService)
                    {
                        retVal = false;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Clears only the local list and makes no service call. The clear also drops the cached
        /// chat room through CollectionChanged.
        /// </summary>
        public void CancelOutgoingCalls()
        {
            m_CurrentConferenceParticipants.Clear();
        }

        #endregion

        #endregion

        #endregion

    }
}
