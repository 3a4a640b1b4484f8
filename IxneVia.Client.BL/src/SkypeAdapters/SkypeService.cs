/*
 * Wraps a Skype4COM automation object so that one service object can act as the voice-call, chat,
 * buddy and account backend. Two threads are kept apart: every COM access runs as a task on
 * m_WorkerQueue, where SkypeComObj_OST hands out the object, and results and model or status
 * changes are passed back through m_Actions.RegisterSyncAction to the thread that CheckSync
 * insists on. InitSkype4Com creates the COM object and subscribes its events.
 * AttachToSkypeClientAsync then either attaches to a running client or starts one and polls it
 * with a one-second timer. A successful attachment event signs in, fetches buddies and checks the
 * client version. Reply strings for USER, CALL and CHAT are parsed to update names, moods and
 * conference membership, and to carry push-to-talk signals written as chat topics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.BL.Utils;
using SKYPE4COMLib;
using TAttachmentStatus = SKYPE4COMLib.TAttachmentStatus;
using TCallStatus = SKYPE4COMLib.TCallStatus;
using TCallType = SKYPE4COMLib.TCallType;
using TChatMessageStatus = SKYPE4COMLib.TChatMessageStatus;
using TChatMessageType = SKYPE4COMLib.TChatMessageType;
using TConnectionStatus = SKYPE4COMLib.TConnectionStatus;
using TOnlineStatus = SKYPE4COMLib.TOnlineStatus;
using TUserSex = SKYPE4COMLib.TUserSex;
using ThreadState = System.Threading.ThreadState;
using System.Windows.Threading;

namespace IxneVia.Client.BL.SkypeAdapters
{
    /// <summary>
    /// Every public operation either queues COM work on the worker queue or reads state that was
    /// last written on the action thread, so callers never block on the COM object. The one
    /// exception is CreateChatRoom, which waits for its task to finish.
    /// </summary>
    public class SkypeService : AccountServiceBase, IVoiceCallService, IChatService, IVideoCallService, IBuddiesService, IAccountService
    {
        /// <summary>
        /// A single logger shared by all instances; the LogInfo, LogVerbose and HandleCatch calls
        /// throughout go through it.
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Backing field for ClientAttachmentStatus. It starts at NONE, which
        /// handleSkypeRunning_OMT treats like Attaching: it moves the status to Not_Attached and
        /// starts an attach. Writes go through the property so that listeners are notified. Lambdas
        /// queued on the action thread also read it directly.
        /// </summary>
        private eClientAttachmentStatus m_ClientAttachmentStatus = eClientAttachmentStatus.NONE;
        /// <summary>
        /// Buddies are keyed by account handle, since lookups use TryGetValue with a Skype handle.
        /// The dictionary is filled by populateBuddies_OST through sync actions and cleared on
        /// logout. GetAccount falls back to a fresh account for handles not found here, and such
        /// accounts are never stored.
        /// </summary>
        private readonly BOCDictionary<ICSAccount> m_Buddies = new BOCDictionary<ICSAccount>();

        /// <summary>
        /// These are the statuses of a call that is still being set up. While any active call is in
        /// one of them, isAvailableToDial_OST reports false, and callEventType maps them to
        /// Connecting.
        /// </summary>
        private readonly List<TCallStatus> r_CallConnectingStatuses = new List<TCallStatus>
                                                                      {
                                                                          TCallStatus.clsUnplaced,
                                                                          TCallStatus.clsRouting,
                                                                          TCallStatus.clsRinging
                                                                      };

        /// <summary>
        /// These are the end states of a call. callEventType maps them to Removed, but only after
        /// every earlier branch has failed to match.
        /// </summary>
        private readonly List<TCallStatus> r_CallCancellingStatuses = new List<TCallStatus>
                                                                      {
                                                                          TCallStatus.clsFailed,
                                                                          TCallStatus.clsFinished,
                                                                          TCallStatus.clsMissed,
                                                                          TCallStatus.clsRefused,
                                                                          TCallStatus.clsBusy,
                                                                          TCallStatus.clsCancelled
                                                                      };

        /// <summary>
        /// This is the lowest client version accepted. skypeVersionStandsForPrerequisite_OMT
        /// compares it part by part with the client's Version, and a lower client sets the status
        /// to VERSION_MISMATCH.
        /// </summary>
        private const string c_PreRequisiteSkypeVersion = "3.0.0.205";

        /// <summary>
        /// The field stays null until initSkype4Com_OST succeeds and is reset to null when creation
        /// fails. Code should reach it only through SkypeComObj_OST, which returns it only on the
        /// worker thread.
        /// </summary>
        private SKYPE4COMLib.ISkype m_SkypeComObj;
        /// <summary>
        /// This flag is set after all seven handlers are subscribed and is checked before
        /// unsubscribing, so the handlers are removed at most once per subscription. Both the reads
        /// and the writes happen inside worker-queue tasks.
        /// </summary>
        private bool v_SkypeEventsConnected;

        /// <summary>
        /// Each tick queues pollSkypePrcessStatus. StartIn calls set the first delay (3000 or 1000
        /// ms). Polling stops once handleSkypeRunning_OMT or handleSkypeNotRunning_OMT calls Stop.
        /// </summary>
        private ExtendedTimer m_SkypeLoadingCheckingTimer;
        /// <summary>
        /// Holds the count from the last CONF_PARTICIPANTS_COUNT reply and is written on the worker
        /// thread. CONF_PARTICIPANT replies raise the participants event only for the index equal
        /// to this count minus one. For example, a count of 3 fires on the reply carrying index 2.
        /// </summary>
        private int m_CurrentUnHostedConferenceParticipantsAmount = 0;

        /// <summary>
        /// Chat rooms are keyed by Skype chat name. handleMessageStatusChanged looks up incoming
        /// messages here and adds rooms for unknown chats. CreateChatRoom adds a room only when
        /// asked to.
        /// </summary>
        private readonly BOCDictionary<IChatRoom> m_ChatRooms = new BOCDictionary<IChatRoom>();
        /// <summary>
        /// A bounded record of chat message ids already passed to a room, so each id reaches a room
        /// only once. It is read and trimmed only inside sync actions in
        /// handleMessageStatusChanged.
        /// </summary>
        private IList<int> lastHandeledSkypeMessagesIds = new List<int>();

        /// <summary>
        /// Stamped by ImprovePTTSignalPing just before a ping topic is written. The pingEcho branch
        /// subtracts it from the current time.
        /// </summary>
        private DateTime m_PTTSignalPingSentTime;
        /// <summary>
        /// Holds the round trip measured from the last pingEcho. A value above 550 ms triggers
        /// another ping.
        /// </summary>
        private TimeSpan m_LastPTTSignalLatency;

        private Dispatcher m_MainThreadDispatcher;
        /// <summary>
        /// This single queue carries every COM call, so COM work runs one task at a time in queue
        /// order. Tasks that queue further tasks, such as the attachment handler, place them behind
        /// whatever is already waiting.
        /// </summary>
        private volatile WorkerQueue m_WorkerQueue;

        /// <summary>
        /// Raised on the action thread with empty arguments whenever a USER reply mentions AVATAR,
        /// whichever user the reply is about.
        /// </summary>
        public event EventHandler AvatarReceived;
        /// <summary>
        /// Sets up the two execution contexts: m_Actions, bound to the given synchronization
        /// context, and a worker queue for COM calls. Exceptions escaping either are only logged.
        /// It also sets up the polling timer and the advertised features. No Skype work starts
        /// here; InitSkype4Com and AttachToSkypeClientAsync begin that.
        /// </summary>
        public SkypeService(ISynchronizationContext i_SyncContext)
        {
            m_MainThreadDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            m_Actions = new ActionQueue(i_SyncContext, typeof(SkypeService).Name, false);
            // Exceptions thrown inside actions on m_Actions are logged through errorOccurred and
            // not rethrown, so a failing sync action does not stop later ones from being
            // dispatched.
            m_Actions.ThreadDispatcherUnhandledException += delegate (object sender, ActionQueueUnhandledExceptionEventArgs args)
            {
                errorOccurred(args.Exception);
            };

            m_WorkerQueue = new WorkerQueue(true);
            // A task that throws, including the deliberate throws in AddToConference and
            // CreateConference, ends up only as a log line through this handler.
            m_WorkerQueue.TaskException += m_WorkerQueue_TaskException;

            // Non-reentrant, so a tick that is still running is not overlapped by the next one.
            m_SkypeLoadingCheckingTimer = new ExtendedTimer { AllowReentrant = false };

            // The tick itself does no COM work; pollSkypePrcessStatus queues it onto the worker
            // thread.
            m_SkypeLoadingCheckingTimer.OnTimer = delegate (Object source, EventArgs e)
            {
                pollSkypePrcessStatus();
            };

            m_SkypeLoadingCheckingTimer.IntervalMilli = 1000;
            // The same four flags that InitSkypeDisabledStatusFromServerParams applies again when
            // the server disables Skype.
            IMServiceFeatures =
                eIMServiceFeatures.ChatMiniConversationWindow |
                eIMServiceFeatures.ChatHistory |
                eIMServiceFeatures.ChatSignIn |
                eIMServiceFeatures.ChatNotifications;
            // SkypeModel returns this object after CheckSync. Code that casts it to ASBaseModel
            // relies on this exact type.
            Model = new ASBaseModel(this);
        }

        /// <summary>
        /// The setter must run on the action thread, which is why status changes made from worker
        /// tasks are always wrapped in RegisterSyncAction. Assigning the current value again raises
        /// no event.
        /// </summary>
        public eClientAttachmentStatus ClientAttachmentStatus
        {
            get
            {
                return m_ClientAttachmentStatus;
            }
            set
            {
                // This throws when the setter is called from any other thread, including the
                // worker queue.
                m_Actions.CheckSync();
                if (m_ClientAttachmentStatus != value)
                {
                    LogInfo("New client attachment status -> " + value);
                    m_ClientAttachmentStatus = value;
                    var args = new ClientAttachmentStatusEventArgs { ClientAttachmentStatus = m_ClientAttachmentStatus };
                    onClientAttachmentStatusChanged(args);
                }
            }
        }

        public event EventHandler<ClientAttachmentStatusEventArgs> ClientAttachmentStatusChanged;
        /// <summary>
        /// Raises ClientAttachmentStatusChanged on the caller's thread, which is the action thread
        /// whenever the call comes from the property setter.
        /// </summary>
        private void onClientAttachmentStatusChanged(ClientAttachmentStatusEventArgs i_ClientAttachmentStatusEventArgs)
        {
            if (ClientAttachmentStatusChanged != null)
            {
                ClientAttachmentStatusChanged(this, i_ClientAttachmentStatusEventArgs);
            }
        }

        /// <summary>
        /// Returns the cached version at once. While the cache is empty it only queues
        /// fetchSkypeVersionAsync, so the first call returns null and a later call returns the
        /// value once the sync action has stored it. Any exception raised while queuing is
        /// swallowed.
        /// </summary>
        public string SkypeVersion()
        {
            try
            {
                if (string.IsNullOrEmpty(m_SkypeVersion))
                {
                    fetchSkypeVersionAsync();
                }
            }
            catch (Exception)
            {
            }


            return m_SkypeVersion;
        }

        /// <summary>
        /// Gate for all COM access. The object is returned only when the current thread is the
        /// worker queue's task thread, so every member named with _OST is meant to run inside a
        /// queued task. Elsewhere it returns null.
        /// </summary>
        public SKYPE4COMLib.ISkype SkypeComObj_OST
        {
            get
            {
                if (m_WorkerQueue.IsCurrentContextRunningInSameThreadAsAction == false)
                {
                    // When the caller is on neither the worker thread nor the action thread, a
                    // throwing action is posted to the caller's own dispatcher. The misuse then
                    // surfaces there later, while this call still returns null.
                    if (m_Actions.isSameThread() == false)
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { throw new Exception("CheckSync failed"); }));
                    }
                    LogVerbose("Not from skype thread");
                    return null;
                }
                return m_SkypeComObj;
            }
        }

        /// <summary>
        /// Set from the server parameter in InitSkypeDisabledStatusFromServerParams.
        /// </summary>
        public bool SkypeDisabled { get; set; }

        public void LogInfo(string i_Message, params object[] i_Args)
        {
            s_Logger.LogInfo(i_Message, i_Args);
        }

        public void LogVerbose(string i_Message, params object[] i_Args)
        {
            s_Logger.LogVerbose(i_Message, i_Args);
        }

        /// <summary>
        /// Runs in stages. The avatar cache is cleared on the caller's thread. The worker thread
        /// reads the current user's status, handle and name. The action thread then builds the
        /// logged-in SkypeAccount and marks the model CONNECTED. Finally the worker turns silent
        /// mode on if it is off. Any COM failure is logged and not rethrown, so the model stays as
        /// it was.
        /// </summary>
        protected override void doConnect(Dictionary<string, string> i_Credentials)
        {
            SkypeAccount skypeAccount = null;

            // Cleared before any COM work is queued. An IO error while deleting propagates out of
            // doConnect, because this call is outside the task's try block.
            clearSkypeAvatarsCache();

            workerQueueAddTask(() =>
            {

                try
                {
                    // The COM values are copied into plain locals on the worker thread, so the
                    // sync lambda below uses no COM objects.
                    IUser user = SkypeComObj_OST.CurrentUser;
                    var onlineStatus = parseSkypeOnlineStatus(user.OnlineStatus);
                    string userHandle = user.Handle;
                    string displayName = parseSkypeDisplayName(user);


                    // The account is created and installed on the action thread because
                    // internalSetLoggedInUser and ConnectionStatus belong to the model guarded by
                    // CheckSync.
                    m_Actions.RegisterSyncAction(() =>
                    {
                        skypeAccount = new SkypeAccount(this, userHandle);
                        skypeAccount.ChangeOnlineStatus(onlineStatus);
                        skypeAccount.DisplayName = displayName;
                        ((ASBaseModel)SkypeModel).internalSetLoggedInUser(skypeAccount);
                        SkypeModel.ConnectionStatus = eCSConnectionStatus.CONNECTED;

                        // After a 3000 ms sleep on an async action, the same account is set as
                        // logged-in user a second time through another sync action. Listeners
                        // therefore see the logged-in user set twice.
                        m_Actions.RegisterAsyncAction(() =>
                        {
                            Thread.Sleep(3000);
                            m_Actions.RegisterSyncAction(() =>
                            {
                                ((ASBaseModel)SkypeModel).internalSetLoggedInUser(skypeAccount);
                            });
                        }, ignoreExceptions : false);
                    });
                    // Silent mode is read and set after the sync action has been registered, still
                    // inside the same worker task and try block.
                    LogInfo("Skype silent mode: " + SkypeComObj_OST.SilentMode);
                    if (SkypeComObj_OST.SilentMode == false)
                    {
                        SkypeComObj_OST.SetSilentMode("on");
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.HandleCatch(ex, "Unable to connect to skype", false);
                }
            });
        }
        /// <summary>
        /// Disconnecting does no Skype work here. ShutDown calls Disconnect and then closes the
        /// worker queue.
        /// </summary>
        protected override void doDisconnect()
        {
        }
        /// <summary>
        /// Adapts a parameterless action to the worker queue's task signature, ignoring the task's
        /// state argument. Exceptions from the action reach m_WorkerQueue_TaskException.
        /// </summary>
        private void workerQueueAddTask(Action i_OnThread)
        {
            m_WorkerQueue.AddTask(o =>
                {
                    i_OnThread();
                });
        }

        /// <summary>
        /// Throws on the caller's thread when called off the action thread. It also queues a
        /// throwing action onto that thread, so the failure shows in both places. On the action
        /// thread it defers to m_Actions.CheckSync.
        /// </summary>
        public void CheckSync()
        {
            if (m_Actions.isSameThread() == false)
            {
                m_Actions.RegisterSyncAction(() =>
                {
                    throw new Exception("CheckSync failed");
                });
                throw new Exception("CheckSync failed");
            }
            m_Actions.CheckSync();
        }


        private void errorOccurred(Exception e)
        {
            LogInfo("Error occured: " + e.ToLongString());
        }

        private void m_WorkerQueue_TaskException(TaskItem i_Task, Exception i_Exception)
        {
            LogInfo("Unable to perform skype4com task: " + i_Exception);
        }

        /// <summary>
        /// Because of CheckSync, reading the model from a worker task throws. Worker code must copy
        /// values out and touch the model only inside RegisterSyncAction.
        /// </summary>
        public ICSModel SkypeModel
        {
            get
            {
                CheckSync();
                return Model;
            }
        }

        /// <summary>
        /// Can be called from any thread; creation and event subscription happen inside the queued
        /// task.
        /// </summary>
        public void InitSkype4Com()
        {

            workerQueueAddTask(() =>
            {
                initSkype4Com_OST();
            });

        }

        /// <summary>
        /// Polling calls initSkype4Com_OST on every tick while no COM object exists. This flag
        /// limits the full HandleCatch report to the first failure.
        /// </summary>
        private bool initSkype4ComExceptionThrown=false;
        /// <summary>
        /// Must run on the worker thread. Each successful call creates a new COM object and queues
        /// a fresh event subscription for it. A failure leaves the object null and reports
        /// NOT_AVAILABLE on the action thread.
        /// </summary>
        private void initSkype4Com_OST()
        {
            try
            {
                m_SkypeComObj = new SkypeClass();
            }
            catch (Exception ex)
            {
                m_SkypeComObj = null;
                if (initSkype4ComExceptionThrown == false)
                {
                    initSkype4ComExceptionThrown = true;
                    s_Logger.HandleCatch(ex, "Unable to locate skype4com.", false);
                }
                // With the status at NOT_AVAILABLE, AttachToSkypeClientAsync does not start the 3
                // s timer and handleSkypeNotRunning_OMT does nothing.
                m_Actions.RegisterSyncAction(() =>
                {
                    ClientAttachmentStatus = eClientAttachmentStatus.NOT_AVAILABLE;
                });
            }

            // Checked through the gated getter, which returns the object because this runs on the
            // worker thread. It is null here only when creation failed.
            if (SkypeComObj_OST != null)
            {
                SubscribeToSkypeEvents();
            }
        }

        /// <summary>
        /// Adds or removes the promo suffix on the user's mood to match this service's setting. A
        /// missing settings entry for this service counts as not participating.
        /// </summary>
        public void UpdateMoodTextAccordingToSettings_OMT()
        {
            // Also required because SettingsBL and the logged-in user are read on the action
            // thread.
            CheckSync();
            // The cast below assumes the logged-in user is a SkypeAccount, which is what doConnect
            // installs.
            if (SkypeModel.IsConnected && SkypeModel.LoggedInUser != null)
            {
                UsingIxneviaData serviceUsingIxneviaData = IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticGeneral.UsingIxneviaSettingsData.Value.FirstOrDefault(item => item.ServiceName == this.ServiceName);

                if (serviceUsingIxneviaData != null && serviceUsingIxneviaData.IsParticipatingInPromo)
                {
                    ((SkypeAccount)SkypeModel.LoggedInUser).SetMoodTextSuffix();
                }
                else
                {
                    ((SkypeAccount)SkypeModel.LoggedInUser).UnSetMoodTextSuffix();
                }
            }
        }

        /// <summary>
        /// Reads the SkypeDisabled system parameter, passing true as the call's second argument.
        /// When the parameter is true, the feature flags are reset to the constructor's four. When
        /// it is false, they are left as they were.
        /// </summary>
        public void InitSkypeDisabledStatusFromServerParams()
        {
            bool isSkypeDisabled =
                    LoginSession.Instance.GetSystemParam(eSystemParamTypeBool.SkypeDisabled, true);

            SkypeDisabled = isSkypeDisabled;
            if (isSkypeDisabled)
            {
                IMServiceFeatures =
                    eIMServiceFeatures.ChatMiniConversationWindow |
                    eIMServiceFeatures.ChatHistory |
                    eIMServiceFeatures.ChatSignIn |
                    eIMServiceFeatures.ChatNotifications;
            }
        }

        /// <summary>
        /// Same guard as UpdateMoodTextAccordingToSettings_OMT, plus a null check on the model. It
        /// only removes the suffix and never adds one.
        /// </summary>
        internal void UnSetMoodTextSuffix()
        {
            CheckSync();
            if (SkypeModel != null && SkypeModel.IsConnected && SkypeModel.LoggedInUser != null)
            {
                ((SkypeAccount)SkypeModel.LoggedInUser).UnSetMoodTextSuffix();
            }
        }

        /// <summary>
        /// Must be called on the action thread. The new mood is captured and written to the profile
        /// later, on the worker thread.
        /// </summary>
        public void SetMoodText_OMT(String i_NewMood)
        {
            CheckSync();
            workerQueueAddTask(() =>
            {
                SkypeComObj_OST.CurrentUserProfile.MoodText = i_NewMood;
            });
        }


        /// <summary>
        /// No thread check is made on the caller. The COM call writes the avatar to the given path
        /// inside a worker task, and nothing here reports when the file is ready.
        /// </summary>
        internal void GetAvatar_OMT(string i_AccountID, string i_AvatartFullPath)
        {
            workerQueueAddTask(() =>
            {
                SkypeComObj_OST.GetAvatar(i_AccountID, i_AvatartFullPath);
            });
        }

        /// <summary>
        /// Must run on the action thread. Disconnect runs before the worker queue is closed, so it
        /// executes while the queue is still open.
        /// </summary>
        public void ShutDown()
        {
            CheckSync();
            Disconnect();
            m_WorkerQueue.Close();
        }

        /// <summary>
        /// The worker thread checks whether the process runs. If it runs, handleSkypeRunning_OMT is
        /// called on the action thread. If it does not and loading is requested, the 3 s polling
        /// timer starts (unless the status is NOT_AVAILABLE) and handleSkypeNotRunning_OMT is asked
        /// to start the client. If it does not and loading is not requested, only
        /// isClientRunning_OST's own status update happens.
        /// </summary>
        public void AttachToSkypeClientAsync(bool i_LoadSkypeIfNotRunning)
        {
            workerQueueAddTask(() =>
            {
                // Reading this property also queues a sync action that may set the status to
                // Not_Running. That action is registered before either branch below.
                if (isClientRunning_OST)
                {
                    m_Actions.RegisterSyncAction(() =>
                    {
                        handleSkypeRunning_OMT();
                    });
                }
                else
                {
                    if (i_LoadSkypeIfNotRunning)
                    {
                        m_Actions.RegisterSyncAction(() =>
                        {
                            if (m_ClientAttachmentStatus != eClientAttachmentStatus.NOT_AVAILABLE)
                            {
                                LogInfo("Timer checking for skype to run initiated...");
                                m_SkypeLoadingCheckingTimer.StartIn(3000);
                            }
                            handleSkypeNotRunning_OMT(i_LoadSkypeIfNotRunning);
                        });
                    }
                }
            });
        }

        /// <summary>
        /// The account id is read on the caller's thread. The mood is pushed back to the account on
        /// the action thread only when it is non-empty, so an empty mood leaves the account's
        /// existing text in place.
        /// </summary>
        internal void GetMoodTextForUserAsync(SkypeAccount i_SkypeAccount)
        {
            var accountID = i_SkypeAccount.AccountID;
            workerQueueAddTask(() =>
            {
                var userObject = SkypeComObj_OST.User[accountID];
                if (userObject != null)
                {
                    var mood = userObject.MoodText;
                    if (mood.IsSet())
                    {
                        m_Actions.RegisterSyncAction(() =>
                        {
                            i_SkypeAccount.SetMoodTextFromService(mood);
                        });
                    }
                }
            });
        }
        /// <summary>
        /// Same settings lookup as UpdateMoodTextAccordingToSettings_OMT: a service without an
        /// entry counts as not promoting.
        /// </summary>
        internal bool IsSetToPromoteIxnevia()
        {
            UsingIxneviaData serviceUsingIxneviaData = SettingsBL.StaticGeneral.UsingIxneviaSettingsData.Value.FirstOrDefault(item => item.ServiceName == this.ServiceName);

            if (serviceUsingIxneviaData != null && serviceUsingIxneviaData.IsParticipatingInPromo)
            {
                return true;
            }
            return false;
        }

        private void clearSkypeAvatarsCache()
        {
            // The whole avatar folder is deleted recursively. When it does not exist, nothing
            // happens.
            var skypeAvatarCacheFolder = SettingsManager.IxneviaAvatarCacheFolder;
            if (Directory.Exists(skypeAvatarCacheFolder))
                Directory.Delete(skypeAvatarCacheFolder, true);
        }

        /// <summary>
        /// Must run on the action thread. It first raises a Removed call event whose Callable is
        /// null, so VoiceCallEvent listeners must accept null. It then clears the logged-in user
        /// and buddies and marks the model DISCONNECTED.
        /// </summary>
        private void initAfterLoggingOutFromSkype_OMT()
        {
            CheckSync();

            var args = new CallEventArgs() { Callable = null, CallEventType = eCallEventType.Removed };
            OnVoiceCallEvent(args);

            LogInfo("initAfterLoggingOutFromSkype");
            ((ASBaseModel)SkypeModel).internalSetLoggedInUser(null);
            m_Buddies.Clear();
            SkypeModel.ConnectionStatus = eCSConnectionStatus.DISCONNECTED;
        }

        /// <summary>
        /// Subscribes in a separate task, so the handlers are attached only after earlier queued
        /// tasks finish. The COM events may fire on any thread, and every handler forwards its work
        /// to the worker queue or the action thread.
        /// </summary>
        private void SubscribeToSkypeEvents()
        {

            workerQueueAddTask(() =>
            {
                var skypeEvents = (_ISkypeEvents_Event)SkypeComObj_OST;
                skypeEvents.AttachmentStatus += skypeComObj_OST_AttachmentStatusChanged;
                skypeEvents.SilentModeStatusChanged += skypeComObj_OST_SilentModeStatus;
                skypeEvents.UserAuthorizationRequestReceived += SkypeComObj_OST_UserAuthorizationRequestReceived;
                skypeEvents.OnlineStatus += SkypeComObj_OST_FriendStatusChanged;
                skypeEvents.MessageStatus += SkypeComObj_OST_ChatMessageStatusChanged;
                skypeEvents.Reply += skypeComObj_OST_SkypeReply;
                skypeEvents.CallStatus += SkypeComObj_OST_CallStatusChanged;
                v_SkypeEventsConnected = true;
            });
        }
        /// <summary>
        /// Removes the same seven handlers. It acts only when the flag shows a subscription is in
        /// place.
        /// </summary>
        private void UnsubscribeFromSkypeEvents()
        {
            workerQueueAddTask(() =>
            {
                if (v_SkypeEventsConnected)
                {
                    var skypeEvents = (_ISkypeEvents_Event)SkypeComObj_OST;
                    skypeEvents.AttachmentStatus -= skypeComObj_OST_AttachmentStatusChanged;
                    skypeEvents.SilentModeStatusChanged -= skypeComObj_OST_SilentModeStatus;
                    skypeEvents.UserAuthorizationRequestReceived -= SkypeComObj_OST_UserAuthorizationRequestReceived;
                    skypeEvents.OnlineStatus -= SkypeComObj_OST_FriendStatusChanged;
                    skypeEvents.MessageStatus -= SkypeComObj_OST_ChatMessageStatusChanged;
                    skypeEvents.Reply -= skypeComObj_OST_SkypeReply;
                    skypeEvents.CallStatus -= SkypeComObj_OST_CallStatusChanged;

                    v_SkypeEventsConnected = false;
                    
                }
            });

        }

        /// <summary>
        /// Returns false without checking the process when no COM object exists. Otherwise it
        /// checks the process list, and when the client is not running it queues a change to
        /// Not_Running, except while Attaching, so a client that is still starting keeps its
        /// Attaching status. A failed check is logged and counts as not running.
        /// </summary>
        private bool isClientRunning_OST
        {
            get
            {
                bool clientRunning = false;
                if (SkypeComObj_OST != null)
                {
                    try
                    {
                        clientRunning = isSkypeRunning();
                        // Registered even when the client is running; in that case the lambda
                        // changes nothing.
                        m_Actions.RegisterSyncAction(() =>
                                                     {
                                                         if (clientRunning == false && m_ClientAttachmentStatus != eClientAttachmentStatus.Attaching)
                                                         {
                                                             ClientAttachmentStatus = eClientAttachmentStatus.Not_Running;
                                                         }
                                                     });
                    }
                    catch (Exception ex)
                    {
                        s_Logger.HandleCatch(ex, "Unable to determine if skype client is running");
                    }
                }

                return clientRunning;

            }
        }

        /// <summary>
        /// The work for each timer tick. Without a COM object it tries to create one. With one, it
        /// checks the process and hands the outcome to handleSkypeNotRunning_OMT or
        /// handleSkypeRunning_OMT on the action thread.
        /// </summary>
        private void pollSkypePrcessStatus()
        {
            workerQueueAddTask(() =>
            {
                if (SkypeComObj_OST != null)
                {
                    if (isClientRunning_OST == false)
                    {
                        m_Actions.RegisterSyncAction(() =>
                        {
                            // This passes false, so polling never starts the client itself. The
                            // Not_Running change queued by isClientRunning_OST runs first, unless
                            // the status is Attaching. handleSkypeNotRunning_OMT then sees
                            // Not_Running and stops the timer. Polling therefore continues only
                            // while the status is Attaching or NOT_AVAILABLE.
                            handleSkypeNotRunning_OMT(i_LoadSkypeIfNotRunning: !true);
                            LogVerbose("Waiting for skype client to start...");
                        });
                    }
                    else
                    {
                        m_Actions.RegisterSyncAction(() =>
                        {
                            handleSkypeRunning_OMT();
                            LogVerbose("Skype client started...");
                        });
                    }
                }
                else
                {
                    initSkype4Com_OST();
                    LogVerbose("Waiting for skype to be installed...");
                }
            });
        }

        /// <summary>
        /// As written, the condition holds for every status except Attach_Not_Available. In that
        /// state a running client is not attached until the status changes.
        /// </summary>
        private void handleSkypeRunning_OMT()
        {
            CheckSync();

            if (ClientAttachmentStatus != eClientAttachmentStatus.Attach_Not_Available || ClientAttachmentStatus == eClientAttachmentStatus.Not_Attached)
            {
                // The timer is stopped for every other status. In Detached it keeps polling.
                if (ClientAttachmentStatus != eClientAttachmentStatus.Detached)
                {
                    m_SkypeLoadingCheckingTimer.Stop();
                }
                // From Attaching or NONE the status moves to Not_Attached. A worker task then
                // reads the COM attachment status and reports Attach_Not_Available if the client
                // refuses the API.
                if (ClientAttachmentStatus == eClientAttachmentStatus.Attaching || ClientAttachmentStatus == eClientAttachmentStatus.NONE)
                {
                    ClientAttachmentStatus = eClientAttachmentStatus.Not_Attached;
                    workerQueueAddTask(() =>
                        {
                            // Queued before hookToSkypeClient's task, so this read happens before
                            // the Attach call.
                            if (SkypeComObj_OST.AttachmentStatus == TAttachmentStatus.apiAttachNotAvailable)
                            {
                                m_Actions.RegisterSyncAction(() =>
                                {
                                    ClientAttachmentStatus = eClientAttachmentStatus.Attach_Not_Available;
                                });
                            }

                            LogInfo("Client is running and skype4obj attach is: " + SkypeComObj_OST.AttachmentStatus);
                        });
                }
                // Attaches whenever the outer condition holds, whether or not the status was
                // changed above.
                hookToSkypeClient();
            }
        }

        /// <summary>
        /// Does nothing while Attaching or NOT_AVAILABLE, so the timer keeps polling in those
        /// states. Otherwise it stops the timer and, on the worker thread, recreates a missing COM
        /// object or, when asked, starts the client.
        /// </summary>
        private void handleSkypeNotRunning_OMT(bool i_LoadSkypeIfNotRunning)
        {
            if (ClientAttachmentStatus != eClientAttachmentStatus.Attaching &&
                ClientAttachmentStatus != eClientAttachmentStatus.NOT_AVAILABLE)
            {
                m_SkypeLoadingCheckingTimer.Stop();

                workerQueueAddTask(() =>
                                       {
                                           if (SkypeComObj_OST == null)
                                           {
                                               initSkype4Com_OST();
                                           }
                                           else if (i_LoadSkypeIfNotRunning)
                                           {
                                               startSkypeClient_OST();
                                           }
                                       });
            }
        }

        /// <summary>
        /// Starts the client minimized with the splash screen shown. On success the status becomes
        /// Attaching; on failure the exception is logged on the action thread and the status
        /// becomes NOT_AVAILABLE. In both cases the finally block restarts polling after 1000 ms.
        /// Without a COM object it only tries to create one.
        /// </summary>
        private void startSkypeClient_OST()
        {
            if (SkypeComObj_OST != null)
            {
                try
                {
                    SkypeComObj_OST.Client.Start(Minimized: true, Nosplash: false);
                    m_Actions.RegisterSyncAction(() =>
                                                 {
                                                     ClientAttachmentStatus = eClientAttachmentStatus.Attaching;
                                                 });

                }
                catch (Exception ex)
                {
                    m_Actions.RegisterSyncAction(() =>
                                                 {
                                                     s_Logger.HandleCatch(ex);
                                                     ClientAttachmentStatus = eClientAttachmentStatus.NOT_AVAILABLE;
                                                 });
                }
                finally
                {
                    LogInfo("Timer checking for skype to run initiated...");
                    // Runs on both the success and the failure path.
                    m_SkypeLoadingCheckingTimer.StartIn(1000);
                }
            }
            else
            {
                initSkype4Com_OST();
            }
        }

        /// <summary>
        /// The second argument to Attach is the negation of attachmentSucceeded, so it is always
        /// false. One failure is retried after 400 ms and a second failure is only logged. The
        /// outcome arrives later through the AttachmentStatus event.
        /// </summary>
        private void hookToSkypeClient()
        {
            workerQueueAddTask(() =>
            {
                bool attachmentSucceeded = true;

                try
                {
                    SkypeComObj_OST.Attach(9, !attachmentSucceeded);
                }
                catch (Exception)
                {
                    Thread.Sleep(400);
                    try
                    {
                        SkypeComObj_OST.Attach(9, !attachmentSucceeded);
                    }
                    catch (Exception ex)
                    {
                        s_Logger.HandleCatch(ex, "Unable to attach to skype twice");
                    }
                }
            });
        }

        /// <summary>
        /// Reads Version on the worker thread and stores it in m_SkypeVersion on the action thread.
        /// A COM failure is swallowed and leaves the cache empty, so the next SkypeVersion call
        /// queues another fetch.
        /// </summary>
        private void fetchSkypeVersionAsync()
        {
            workerQueueAddTask(() =>
            {
                try
                {
                    string skypeVersion = SkypeComObj_OST.Version;
                    m_Actions.RegisterSyncAction(() =>
                    {
                        m_SkypeVersion = skypeVersion;
                        LogInfo("Skype version: " + m_SkypeVersion);
                    });
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Reads the client version and, on the action thread, sets VERSION_MISMATCH only when it
        /// is below the minimum. A passing or unreadable version leaves the status unchanged.
        /// </summary>
        private void checkSkypeVersionStandsForPrerequisiteAsync()
        {
            workerQueueAddTask(() =>
            {
                LogInfo("Getting Skype version...");
                try
                {
                    string skypeVersion = SkypeComObj_OST.Version;
                    m_Actions.RegisterSyncAction(() =>
                                                 {
                                                     if (skypeVersionStandsForPrerequisite_OMT(skypeVersion) == false)
                                                     {
                                                         ClientAttachmentStatus = eClientAttachmentStatus.VERSION_MISMATCH;
                                                     }
                                                 });

                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Written only inside sync actions and null until the first successful fetch.
        /// </summary>
        private string m_SkypeVersion;

        /// <summary>
        /// COM event handler. Everything except the first log line moves to a worker task. Not
        /// available restarts polling. Success queues a refresh of the idle and dial flags, fetches
        /// the version, signs in on the action thread, checks the version and loads buddies. Last,
        /// the action thread applies the new status.
        /// </summary>
        private void skypeComObj_OST_AttachmentStatusChanged(TAttachmentStatus i_Status)
        {
            LogVerbose(string.Concat("\n\nskypeComObj_OST_AttachmentStatusChanged: ", i_Status,"\n\n"));
            workerQueueAddTask(() =>
                                   {
                                       LogInfo("Attachment Status, converted Status: " + SkypeComObj_OST.Convert
                                           .AttachmentStatusToText(i_Status) + " - TAttachmentStatus: " + i_Status);
                                       // This timer start is made from the worker thread, unlike
                                       // most other timer calls.
                                       if (i_Status == TAttachmentStatus.apiAttachNotAvailable)
                                       {
                                           LogInfo("Timer checking for skype to run initiated...");
                                           m_SkypeLoadingCheckingTimer.StartIn(1000);
                                       }
                                       if (i_Status == TAttachmentStatus.apiAttachSuccess)
                                       {
                                           // Queued behind the current task, so the idle and dial
                                           // flags are refreshed only after the buddy list has
                                           // been read below.
                                           workerQueueAddTask(() =>
                                                              {
                                                                  bool isIdle = false;
                                                                  bool isAvailToDial = false;
                                                                  try
                                                                  {
                                                                      // On failure both flags stay false and are still
                                                                      // written to the action thread.
                                                                      isIdle = SkypeComObj_OST.ActiveCalls.Count <= 0;
                                                                      isAvailToDial = isAvailableToDial_OST();
                                                                  }
                                                                  catch (Exception ex)
                                                                  {
                                                                      LogInfo("Unable to determine isIdle and isAvailToDial from skype4com: " + ex);
                                                                  }

                                                                  m_Actions.RegisterSyncAction(() =>
                                                                  {
                                                                      m_IsAvailableToDial = isAvailToDial;
                                                                      m_IsIdle = isIdle;
                                                                  });
                                                                  Thread.Sleep(10);
                                                              });
                                           fetchSkypeVersionAsync();
                                           // Registered before populateBuddies_OST queues its
                                           // buddy additions, so SignIn and the version check are
                                           // queued ahead of them on the action thread.
                                           m_Actions.RegisterSyncAction(() =>
                                                                        {
                                                                            // Attachment approval is recorded and saved only the
                                                                            // first time an attachment succeeds.
                                                                            if (SettingsBL.StaticGeneral.Skype_Attachment_Approved == false)
                                                                            {
                                                                                SettingsBL.StaticGeneral.Skype_Attachment_Approved.Value = true;
                                                                                SettingsBL.StaticGeneral.SaveAsync();
                                                                            }
                                                                            SignIn();
                                                                            checkSkypeVersionStandsForPrerequisiteAsync();
                                                                        });

                                           // Runs inline in this worker task, one buddy at a time
                                           // with its 50 ms pause, before the status update below
                                           // is registered.
                                           populateBuddies_OST();
                                       }

                                       // Registered last in the task, so the status change to
                                       // Attached comes after the sign-in and buddy actions queued
                                       // above.
                                       m_Actions.RegisterSyncAction(() =>
                                                                    {
                                                                        // Losing the API while Attached is treated as a
                                                                        // logout. The status becomes Detached, the model is
                                                                        // cleared and a re-attach is requested without
                                                                        // starting the client. For every other case the COM
                                                                        // value is cast directly, so the matching values in
                                                                        // both enums must agree numerically.
                                                                        if (i_Status == TAttachmentStatus.apiAttachNotAvailable && m_ClientAttachmentStatus == eClientAttachmentStatus.Attached)
                                                                        {
                                                                            try
                                                                            {
                                                                                ClientAttachmentStatus = eClientAttachmentStatus.Detached;
                                                                                initAfterLoggingOutFromSkype_OMT();
                                                                                bool attachmentSucceeded = true;

                                                                                // Passes false, so a lost client is not restarted
                                                                                // here; the process check and polling decide what
                                                                                // follows.
                                                                                AttachToSkypeClientAsync(i_LoadSkypeIfNotRunning: !attachmentSucceeded);
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                s_Logger.HandleCatch(ex, "Exception thrown during AttachDisconnected procedure");
                                                                                // When the logout handling throws, the status falls
                                                                                // back to the direct cast of the COM value.
                                                                                ClientAttachmentStatus = (eClientAttachmentStatus)i_Status;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            ClientAttachmentStatus = (eClientAttachmentStatus)i_Status;

                                                                            LogInfo("Setting ClientAttachmentStatus: " + m_ClientAttachmentStatus);
                                                                        }
                                                                    });
                                   });
        }

        /// <summary>
        /// True when there are no active calls or none is in a connecting status. For example, one
        /// call that is Ringing gives false, and one call that is InProgress gives true. It must
        /// run on the worker thread.
        /// </summary>
        private bool isAvailableToDial_OST()
        {
            bool isAvailToDial = true;

            if (SkypeComObj_OST.ActiveCalls.Count > 0)
            {
                foreach (Call callObj in SkypeComObj_OST.ActiveCalls)
                {
                    if (r_CallConnectingStatuses.Contains(callObj.Status))
                    {
                        isAvailToDial = false;
                        break;
                    }
                }
            }
            return isAvailToDial;
        }

        private void skypeComObj_OST_SilentModeStatus(bool i_SilentMode)
        {
            LogInfo("silent mode is set to: " + i_SilentMode);
        }

        /// <summary>
        /// The reply text is copied on the COM event's thread, and the reply is parsed on the
        /// action thread. The command name is the text before the first space, so 'CALL 42
        /// CONF_PARTICIPANTS_COUNT 3' is dispatched to the CALL handler. A reply with no space
        /// makes Substring throw, and that exception goes to the action queue's error log.
        /// </summary>
        private void skypeComObj_OST_SkypeReply(Command i_Command)
        {

            string reply = i_Command.Reply;
            m_Actions.RegisterSyncAction(() =>
                                             {
                                                 // Replies for commands other than USER, CALL and
                                                 // CHAT are ignored.
                                                 var commandName = reply.Substring(0, reply.IndexOf(" "));
                                                 switch (commandName)
                                                 {
                                                     case ("USER"):
                                                         handleSkypeReply_USER(reply);
                                                         break;
                                                     case ("CALL"):
                                                         handleSkypeReply_CALL(i_Command, reply);
                                                         break;
                                                     case ("CHAT"):
                                                         handleSkypeReply_CHAT(reply);
                                                         break;
                                                 }
                                             });
        }

        /// <summary>
        /// Handles push-to-talk signals carried as chat topics. Token 1 of the reply is the chat
        /// name and token 3 is the topic, so only the topic's first space-free word is used. The
        /// topic splits on '|' into sender and command, and the first character of the sender part
        /// is dropped.
        /// </summary>
        private void handleSkypeReply_CHAT(string reply)
        {
            if (reply.Contains("TOPIC"))
            {
                // Fewer than four space-separated tokens make this indexing throw inside the sync
                // action.
                var topic = reply.Split(' ')[3];
                var chatKey = reply.Split(' ')[1];
                if (topic.IsSet())
                {
                    var split = topic.Split('|');
                    if (split.Count() >= 2)
                    {
                        var accountID = split[0];

                        // For example, a topic token '<bob|on>' gives the sender 'bob' and the
                        // command 'on>'.
                        accountID = accountID.Substring(1, accountID.Length - 1);
                        // Topics written by the logged-in user are skipped, so its own signals do
                        // not change its own state. This dereference requires a logged-in
                        // SkypeAccount.
                        if (accountID != ((SkypeModel.LoggedInUser as SkypeAccount).AccountID))
                        {
                            var pushToTalkCommand = split[1];
                            var account = GetAccount(accountID);
                            LogVerbose("PTT Command: " + topic);
                            // Each command is matched both with a raw '>' and with its '&gt;'
                            // escaped form. 'on' marks the sender Talking, while 'off' and 'off2'
                            // both mark it Hearing. The account comes from GetAccount, so for a
                            // non-buddy the change lands on a temporary account object.
                            if (pushToTalkCommand == "on&gt;" || pushToTalkCommand == "on>")
                            {
                                ((ICallable)account).StatusInConference = eCallableStatuses.Talking;
                            }
                            else if (pushToTalkCommand == "off&gt;" || pushToTalkCommand == "off>")
                            {
                                ((ICallable)account).StatusInConference = eCallableStatuses.Hearing;
                            }
                            else if (pushToTalkCommand == "off2&gt;" || pushToTalkCommand == "off2>")
                            {
                                ((ICallable)account).StatusInConference = eCallableStatuses.Hearing;
                            }
                            else if (pushToTalkCommand == "ping&gt;" || pushToTalkCommand == "ping>")
                            {
                                // Answers a ping by writing pingEcho with the local user's id as a
                                // new topic on the same chat.
                                SetChatTopic(chatKey, SkypeModel.LoggedInUser.AccountID + "|pingEcho");
                            }
                            else if (pushToTalkCommand == "pingEcho&gt;" || pushToTalkCommand == "pingEcho>")
                            {

                                // Round trip since ImprovePTTSignalPing stamped the send time.
                                m_LastPTTSignalLatency = DateTime.Now - m_PTTSignalPingSentTime;
                                LogVerbose("Ping echo received: " + m_LastPTTSignalLatency.TotalMilliseconds);
                                // An echo slower than 550 ms sends another ping, which restamps
                                // the send time. Pings therefore repeat until an echo arrives
                                // within 550 ms.
                                if (m_LastPTTSignalLatency.TotalMilliseconds > 550)
                                {
                                    ImprovePTTSignalPing(chatKey);
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// CONF_PARTICIPANTS_COUNT is tested first because that text also contains
        /// CONF_PARTICIPANT. With the order swapped, count replies would go to the participant
        /// branch.
        /// </summary>
        private void handleSkypeReply_CALL(Command i_Command, string reply)
        {
            if (reply.Contains("CONF_PARTICIPANTS_COUNT"))
            {
                LogVerbose("SkypeReply CALL case handeled");
                workerQueueAddTask(() =>
                    {
                        // Token 1 is the call id and token 3 the count. For example, 'CALL 42
                        // CONF_PARTICIPANTS_COUNT 3' gives call 42 and a count of 3.
                        string callId = reply.Split(' ')[1];
                        string partAmount = reply.Split(' ')[3];

                        int callIdInt;
                        if (int.TryParse(callId, out callIdInt))
                        {
                            ICall skypeCallObj = SkypeComObj_OST.get_Call(callIdInt);
                            // TryParse writes straight into the shared field, so a count that does
                            // not parse resets it to 0. In that case no participant index will
                            // match the count minus one.
                            if (int.TryParse(partAmount, out m_CurrentUnHostedConferenceParticipantsAmount))
                            {
                                // Asks the COM object for the participant collection of that call,
                                // passing the expected count.
                                SkypeComObj_OST.getParticipantCollectionOfCall(skypeCallObj, m_CurrentUnHostedConferenceParticipantsAmount);
                            }
                        }
                    });
            }
            else if (reply.Contains("CONF_PARTICIPANT"))
            {
                // Handles replies about single participants. The event is raised only for the
                // index equal to the stored count minus one, once the last participant has been
                // reported. It then reads the matching active call on the worker thread and
                // publishes host and participants on the action thread.
                workerQueueAddTask(() =>
                                   {
                                       LogVerbose("SkypeReply CONF_PARTICIPANT case handeled, Reply: " + reply);
                                       // These tokens are read from the command's reply again, not
                                       // from the copy taken in the event handler.
                                       string callId = i_Command.Reply.Split(' ')[1];
                                       string partAmount = i_Command.Reply.Split(' ')[3];

                                       int partAmountInt;
                                       if (int.TryParse(partAmount, out partAmountInt))
                                       {
                                           // For example, with a stored count of 3, only the reply
                                           // carrying index 2 goes further.
                                           if (partAmountInt == m_CurrentUnHostedConferenceParticipantsAmount - 1)
                                           {
                                               string conferenceHostHandle = string.Empty;
                                               IList<string> conferenceParticipantsList = null;

                                               // The call is found by comparing its id text with
                                               // token 1. The partner is taken as the host, and the
                                               // participant list falls back to the partner alone
                                               // when the call lists no participants.
                                               if (SkypeComObj_OST.ActiveCalls.Count > 0)
                                               {
                                                   foreach (Call call in SkypeComObj_OST.ActiveCalls)
                                                   {
                                                       if (call.Id.ToString().Equals(callId))
                                                       {
                                                           conferenceHostHandle = call.PartnerHandle;
                                                           if (call.Participants.Count > 0)
                                                           {
                                                               conferenceParticipantsList =
                                                                   fetchConferenceParticipants_AsString_OST(call);
                                                           }
                                                           else
                                                           {
                                                               conferenceParticipantsList = new List<string> { call.PartnerHandle };
                                                           }
                                                           break;
                                                       }
                                                   }
                                               }

                                               // The idle and dial flags are recomputed here
                                               // because conference changes affect them.
                                               bool isIdle = SkypeComObj_OST.ActiveCalls.Count <= 0;
                                               bool isAvailToDial = isAvailableToDial_OST();
                                               LogVerbose("herE");

                                               m_Actions.RegisterSyncAction(() =>
                                                                            {
                                                                                this.m_IsIdle = isIdle;
                                                                                this.m_IsAvailableToDial = isAvailToDial;
                                                                                var args = new ConferenceParticipantsEventArgs();
                                                                                // When no active call matched the id, the host stays
                                                                                // empty and the list null. The event is then raised
                                                                                // with neither set.
                                                                                if (conferenceHostHandle.IsSet())
                                                                                {
                                                                                    args.ConferenceHost = GetAccount(conferenceHostHandle);
                                                                                }

                                                                                // The host account is added first and is followed by
                                                                                // an account for every handle in the list.
                                                                                if (conferenceParticipantsList != null && conferenceParticipantsList.Count > 0)
                                                                                {
                                                                                    IList<ICallable> conferenceParticipants = new List<ICallable>();


                                                                                    conferenceParticipants.Add(args.ConferenceHost as ICallable);
                                                                                    foreach (string participantHandle in conferenceParticipantsList)
                                                                                    {
                                                                                        conferenceParticipants.Add(GetAccount(participantHandle) as ICallable);
                                                                                    }
                                                                                    args.ConferenceParticipants = conferenceParticipants;
                                                                                }
                                                                                OnConferenceParticipantsChanged(args);
                                                                            });
                                           }
                                       }
                                   });
            }


        }

        /// <summary>
        /// AVATAR replies raise AvatarReceived for any user. FULLNAME and MOOD_TEXT replies are
        /// applied only when token 1 equals the logged-in user's id. Replies about other users are
        /// ignored.
        /// </summary>
        private void handleSkypeReply_USER(string reply)
        {
            if (!String.IsNullOrEmpty(reply))
            {
                if (reply.Contains("AVATAR"))
                {
                    if (AvatarReceived != null)
                    {
                        AvatarReceived(this, EventArgs.Empty);
                    }
                }
                else if (reply.Contains("FULLNAME"))
                {
                    string[] values = reply.Split(' ');
                    if (values.Length >= 2)
                    {
                        string accountId = values[1];
                        if (SkypeModel.LoggedInUser != null && !String.IsNullOrEmpty(SkypeModel.LoggedInUser.AccountID) &&
                            accountId.Equals(SkypeModel.LoggedInUser.AccountID))
                        {
                            // Skips 'FULLNAME' and one space (8 + 1 = 9), so 'USER bob FULLNAME
                            // Bob Smith' yields 'Bob Smith', keeping the inner spaces.
                            int index = reply.IndexOf("FULLNAME") + 9;
                            SkypeModel.LoggedInUser.DisplayName = reply.Substring(index, reply.Length - index);
                        }
                    }
                }
                else if (reply.Contains("MOOD_TEXT"))
                {
                    var values = reply.Split(' ');
                    if (values.Length >= 2)
                    {
                        var accountId = values[1];
                        if (SkypeModel.LoggedInUser != null && !string.IsNullOrEmpty(SkypeModel.LoggedInUser.AccountID) &&
                            accountId.Equals(SkypeModel.LoggedInUser.AccountID))
                        {
                            // Skips 'MOOD_TEXT' and one space (9 + 1 = 10).
                            var index = reply.IndexOf("MOOD_TEXT") + 10;
                            var mood = reply.Substring(index, reply.Length - index);
                            // Promo suffixes are stripped and the result is trimmed before it is
                            // stored, so the service's own suffix does not come back as part of
                            // the user's mood.
                            mood = mood.GetCleanMoodTextWithoutSuffixes();

                            ((SkypeAccount)SkypeModel.LoggedInUser).SetMoodTextFromService(mood.Trim());
                        }
                    }
                }
            }


        }
        /// <summary>
        /// Returns an empty list for a null call. A participant whose handle cannot be read is
        /// logged and skipped, so the list may be partial. Must run on the worker thread.
        /// </summary>
        private List<string> fetchConferenceParticipants_AsString_OST(ICall i_SkypeCallObj)
        {
            List<string> participants = new List<string>();
            if (i_SkypeCallObj != null)
            {
                LogInfo("Fetching conference participants as string for call id: " + i_SkypeCallObj.Id);
                if (i_SkypeCallObj.Participants.Count > 0)
                {
                    foreach (IParticipant participant in i_SkypeCallObj.Participants)
                    {
                        try
                        {
                            participants.Add(participant.Handle);
                        }
                        catch (Exception e)
                        {
                            s_Logger.HandleCatch(e);
                        }
                    }
                }
            }
            return participants;
        }

        /// <summary>
        /// True when at least one process named Skype belongs to the current Windows user. The
        /// owner is compared case-insensitively by lowercasing both sides, so the extension's owner
        /// text must have the same form as WindowsIdentity.Name. The loop does not stop at the
        /// first match.
        /// </summary>
        private static bool isSkypeRunning()
        {
            Process[] processlist = Process.GetProcessesByName("Skype");
            bool isRunning = false;
            WindowsIdentity executingUserIdentity = WindowsIdentity.GetCurrent();
            string processUserInfo = String.Empty;
            foreach (Process process in processlist)
            {
                processUserInfo = process.GetProcessUserInfo();
                if (executingUserIdentity.Name.ToLower().Equals(processUserInfo.ToLower()))
                {
                    isRunning = true;
                }
            }
            return isRunning;
        }

        private static bool skypeVersionStandsForPrerequisite_OMT(string i_SkypeVersion)
        {
            bool standsForPrerequist = true;
            if (i_SkypeVersion != null)
            {
                string[] foundSkypeVersionParts = i_SkypeVersion.Split('.');
                string preReqVerDecrstd = c_PreRequisiteSkypeVersion;
                string[] preReqVerParts = preReqVerDecrstd.Split('.');
                int foundVersionPart = 0;
                int prereqVersionPart = 0;
                // A version with fewer parts that matches so far passes ('3.0' passes). A version
                // with more parts passes when the first four are equal ('3.0.0.205.1' passes).
                for (int i = 0; i < foundSkypeVersionParts.Length; i++)
                {
                    if (preReqVerParts.Length <= i)
                    {
                        return true;
                    }
                    else
                    {
                        // A part that does not parse as an integer on either side is skipped, and
                        // the comparison moves to the next part.
                        if (int.TryParse(foundSkypeVersionParts[i], out foundVersionPart) &&
                            int.TryParse(preReqVerParts[i], out prereqVersionPart)
                            )
                        {
                            if (foundVersionPart < prereqVersionPart)
                            {
                                standsForPrerequist = false;
                                break;
                            }
                            else if (foundVersionPart > prereqVersionPart)
                            {
                                standsForPrerequist = true;
                                break;
                            }
                        }
                    }
                }
            }


            return standsForPrerequist;
        }

        #region INotificationService
        public event EventHandler<AccountEventArgs> Notification_FriendRequestEvent;
        private void onFriendRequestEvent(AccountEventArgs e)
        {
            if (Notification_FriendRequestEvent != null)
            {
                Notification_FriendRequestEvent(this, e);
            }
        }

        public event EventHandler<AccountEventArgs> Notification_FriendRequestHandeledEvent;
        private void onFriendRequestHandeledEvent(AccountEventArgs e)
        {
            if (Notification_FriendRequestHandeledEvent != null)
            {
                Notification_FriendRequestHandeledEvent(this, e);
            }
        }

        public event EventHandler<BuddyCurrentlyPlayingEventArgs> BuddyStartedPlaying;
        protected void onBuddyStartedPlaying(BuddyCurrentlyPlayingEventArgs i_Args)
        {
            if (BuddyStartedPlaying != null)
            {
                BuddyStartedPlaying(this, i_Args);
            }
        }

        public event EventHandler<AccountEventArgs> Notification_FriendBecomesOnline;
        /// <summary>
        /// Raised from the friend status handler on the action thread, before the buddy's stored
        /// status is updated.
        /// </summary>
        private void onNotification_FriendBecomesOnline(AccountEventArgs args)
        {
            if (Notification_FriendBecomesOnline != null)
            {
                Notification_FriendBecomesOnline(this, args);
            }
        }

        #endregion // INotificationService

        #region IBuddiesService
        /// <summary>
        /// Exposes the live dictionary, not a copy, so it changes as buddies are added or cleared.
        /// </summary>
        public BOCDictionary<ICSAccount> Buddies { get { return m_Buddies; } }
        /// <summary>
        /// Queues a buddy load on the worker thread. Buddies reach Buddies through sync actions as
        /// they are read.
        /// </summary>
        public void PopulateBuddiesAsync(AsyncCallback i_AsyncCallback)
        {
            LogInfo("Async invoking of skype buddies fetching");
            workerQueueAddTask(() =>
                {
                    populateBuddies_OST();


                });
        }


        /// <summary>
        /// Must run on the worker thread. SkypeOut contacts and handles containing one specific
        /// chat-domain string are skipped. Each buddy's values are copied, and the account is
        /// created and added on the action thread. The dictionary is not cleared first.
        /// </summary>
        private void populateBuddies_OST()
        {

            if (SkypeComObj_OST.Friends.Count > 0)
            {


                foreach (IUser buddySkypeUser in SkypeComObj_OST.Friends)
                {

                    if (!buddySkypeUser.IsSkypeOutContact && !buddySkypeUser.Handle.Contains("chat.facebook.com"))
                    {
                        var userHandle = buddySkypeUser.Handle;
                        var displayName = parseSkypeDisplayName(buddySkypeUser);
                        var onlineStatus = parseSkypeOnlineStatus(buddySkypeUser.OnlineStatus);
                        var sex = buddySkypeUser.Sex;

                        m_Actions.RegisterSyncAction(() =>
                        {
                            var skypeBuddyAccount = new SkypeAccount(this, userHandle);
                            skypeBuddyAccount.DisplayName = displayName;
                            skypeBuddyAccount.ChangeOnlineStatus(onlineStatus);
                            skypeBuddyAccount.Sex = sex;
                            m_Buddies.Add(skypeBuddyAccount);
                        });

                        // Pauses 50 ms after each added buddy and holds the worker queue
                        // meanwhile. For example, 100 buddies keep all other COM work waiting for
                        // at least 5 seconds.
                        Thread.Sleep(50);

                    }
                }
            }
        }
        #endregion // IBuddiesService

        #region IChatService

        /// <summary>
        /// Sends to the first chat whose name equals the room id. When none matches, nothing is
        /// sent and no error is raised.
        /// </summary>
        public void SendMessageAsync(string i_Message, string i_RoomID)
        {
            workerQueueAddTask(() =>
            {
                foreach (Chat chat in SkypeComObj_OST.Chats)
                {
                    if (chat.Name == i_RoomID)
                    {
                        chat.SendMessage(i_Message);
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Prefers DisplayName, then FullName, and falls back to the handle when both are empty.
        /// </summary>
        private string parseSkypeDisplayName(IUser skypeUser)
        {
            string displayName = skypeUser.Handle;
            if (!string.IsNullOrEmpty(skypeUser.DisplayName))
                displayName = skypeUser.DisplayName;
            else if (!string.IsNullOrEmpty(skypeUser.FullName))
                displayName = skypeUser.FullName;
            return displayName;
        }

        /// <summary>
        /// Folds the COM statuses into the app's smaller set: SkypeOut counts as Offline, SkypeMe
        /// as Online, and NotAvailable as DoNotDisturb. Any status not listed stays Unknown.
        /// </summary>
        private eOnlineStatus parseSkypeOnlineStatus(TOnlineStatus i_SkypeOnlineStatus)
        {
            eOnlineStatus statusToReturn = eOnlineStatus.Unknown;
            var skypeOnlineStatus = i_SkypeOnlineStatus;
            switch (skypeOnlineStatus)
            {
                case TOnlineStatus.olsUnknown:
                    {
                        statusToReturn = eOnlineStatus.Unknown;
                    }
                    break;
                case TOnlineStatus.olsOffline:
                case TOnlineStatus.olsSkypeOut:
                    {
                        statusToReturn = eOnlineStatus.Offline;
                    }
                    break;
                case TOnlineStatus.olsOnline:
                case TOnlineStatus.olsSkypeMe:
                    {
                        statusToReturn = eOnlineStatus.Online;
                    }
                    break;
                case TOnlineStatus.olsAway:
                    {
                        statusToReturn = eOnlineStatus.Away;
                    }
                    break;
                case TOnlineStatus.olsNotAvailable:
                case TOnlineStatus.olsDoNotDisturb:
                    {
                        statusToReturn = eOnlineStatus.DoNotDisturb;
                    }
                    break;
            }
            return statusToReturn;
        }

        private BOCDictionary<ICSAccount> m_RecentlyContactedBuddies;
        /// <summary>
        /// The dictionary is created on the first read, and populateRecentlyContacted is called
        /// once at that moment.
        /// </summary>
        public BOCDictionary<ICSAccount> RecentlyContactedBuddies
        {
            get
            {
                if (m_RecentlyContactedBuddies == null)
                {
                    m_RecentlyContactedBuddies = new BOCDictionary<ICSAccount>();

                    populateRecentlyContacted();
                }

                return m_RecentlyContactedBuddies;
            }
        }

        #endregion // IChatService

        #region IAccountService

        /// <summary>
        /// Not supported by this service; it always throws.
        /// </summary>
        public void SetCurrentlyPlayedGame(string i_GameTitle)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported by this service; it always throws.
        /// </summary>
        public void ResetCurrentlyPlayedGame()
        {
            throw new NotSupportedException();
        }

        private void populateRecentlyContacted()
        {
        }

        #endregion //IAccountService

        private BOCDictionary<ICSAccount> m_BuddiesWaitingForMyAuthorization;
        public BOCDictionary<ICSAccount> BuddiesWaitingForMyAuthorization
        {
            get { return m_BuddiesWaitingForMyAuthorization; }
        }

        private void populatePendingAuthorizationAccounts()
        {
        }

        public void SendFriendshipRequest(string i_AccountId, string i_PersonalMessage)
        {

        }
        public void AuthorizeBuddy(ICSAccount i_Account)
        {
        }

        public void DenyBuddy(ICSAccount i_Account)
        {
        }

        public void SetOnlineStatus(eOnlineStatus i_OnlineStatus)
        {

        }

        /// <summary>
        /// The handle, new status and own connection status are read on the worker thread and
        /// applied on the action thread. Nothing happens while no user is logged in. A change for
        /// the user's own handle updates the logged-in account. A change for a stored buddy may
        /// raise FriendBecomesOnline and then updates the buddy. Handles that are neither are
        /// ignored.
        /// </summary>
        private void SkypeComObj_OST_FriendStatusChanged(IUser i_SkypeUser, TOnlineStatus i_Status)
        {


            workerQueueAddTask(() =>
                                   {
                                       if (i_SkypeUser != null)
                                       {
                                           var skypeHandle = i_SkypeUser.Handle;
                                           var status = i_Status;
                                           var connectionStatus = SkypeComObj_OST.ConnectionStatus;

                                           LogVerbose("Skype friend status: " + skypeHandle + " status: " + status);
                                           m_Actions.RegisterSyncAction(() =>
                                                                        {
                                                                            if (SkypeModel.LoggedInUser == null)
                                                                            {
                                                                                return;
                                                                            }

                                                                            ICSAccount skypeAccount = null;

                                                                            if (SkypeModel.LoggedInUser.AccountID == skypeHandle)
                                                                            {
                                                                                ((SkypeAccount)SkypeModel.LoggedInUser).ChangeOnlineStatus(parseSkypeOnlineStatus(status));
                                                                            }
                                                                            else if (m_Buddies.TryGetValue(i_SkypeUser.Handle, out skypeAccount))
                                                                            {

                                                                                LogVerbose("Skype Service - FriendBecomesOnline: " + status + ", Status: " + skypeAccount.OnlineStatus + " Skype connection status: " + connectionStatus);
                                                                                // FriendBecomesOnline fires only for a change to
                                                                                // olsOnline while the local connection is conOnline.
                                                                                // Listeners still see the buddy's previous
                                                                                // OnlineStatus, because the update comes next.
                                                                                if (status == TOnlineStatus.olsOnline && connectionStatus == TConnectionStatus.conOnline)
                                                                                {
                                                                                    var args = new AccountEventArgs() { Account = skypeAccount };
                                                                                    onNotification_FriendBecomesOnline(args);
                                                                                }

                                                                                ((SkypeAccount)skypeAccount).ChangeOnlineStatus(parseSkypeOnlineStatus(status));
                                                                                ((SkypeAccount)skypeAccount).OnlineStatusChanged();
                                                                            }

                                                                        });
                                       }
                                   });
        }

        /// <summary>
        /// Must run on the action thread. It returns the stored buddy when there is one. Otherwise
        /// it returns a new SkypeAccount that is not stored, so two calls for the same non-buddy
        /// handle return different objects.
        /// </summary>
        public ICSAccount GetAccount(string i_AccountID)
        {
            CheckSync();
            ICSAccount requestedAccount;
            if (!m_Buddies.TryGetValue(i_AccountID, out requestedAccount))
            {
                requestedAccount = new SkypeAccount(this, i_AccountID);
            }


            return requestedAccount;
        }

        private void SkypeComObj_OST_UserAuthorizationRequestReceived(User i_SkypeUser)
        {

            m_Actions.RegisterSyncAction(() =>
            {

            });
        }

        #region IGroupVoiceCallService

        #region IVoiceCallService

        public event EventHandler<ConferenceParticipantsEventArgs> ConferenceParticipantsChanged;
        /// <summary>
        /// Must run on the action thread; every shown caller raises it from a sync action.
        /// </summary>
        private void OnConferenceParticipantsChanged(ConferenceParticipantsEventArgs e)
        {
            CheckSync();
            if (ConferenceParticipantsChanged != null)
            {
                ConferenceParticipantsChanged(this, e);
            }
        }

        public delegate void ConferenceParticipantsCallback(IList<ICSAccount> i_ConferenceParticipants);
        /// <summary>
        /// The host handle is read on the caller's thread. On the worker thread the active call
        /// whose partner is the host is found, and its participant handles are read; with no such
        /// call the list is empty. The callback then runs on the action thread with an account for
        /// each handle. With a null callback the fetch still runs but nothing is delivered.
        /// </summary>
        public void GetConferenceParticipantsAsync(ICSAccount i_CallHost,
                                                   ConferenceParticipantsCallback i_ConferenceParticipantsCallback)
        {
            string hostHandle = i_CallHost.AccountID;
            workerQueueAddTask(() =>
                               {
                                   var conferenceParticipants =
                                       fetchConferenceParticipants_AsString_OST(fetchCallByAccount_OST(hostHandle));
                                   if (i_ConferenceParticipantsCallback != null)
                                   {
                                       m_Actions.RegisterSyncAction(() =>
                                                                    {
                                                                        IList<ICSAccount> participants = new List<ICSAccount>();
                                                                        foreach (string participantHandle in conferenceParticipants)
                                                                        {
                                                                            participants.Add(GetAccount(participantHandle));
                                                                        }
                                                                        i_ConferenceParticipantsCallback(participants);
                                                                    });
                                   }

                               });
        }

        /// <summary>
        /// The callable must be a SkypeAccount, because the cast gives null for any other type and
        /// reading AccountID then throws. The call is placed to that handle on the worker thread.
        /// </summary>
        public void Call(ICallable i_Callable)
        {
            string skypeHandleOfCallable = (i_Callable as SkypeAccount).AccountID;
            workerQueueAddTask(() =>
                               {
                                   SkypeComObj_OST.PlaceCall(skypeHandleOfCallable);
                               });
        }

        #endregion IVoiceCallService

        #region IPushToTalkCallService

        /// <summary>
        /// Sends push-to-talk state as a chat topic '&lt;id&gt;|on' or '&lt;id&gt;|off'. A true
        /// argument sends 'off' and then, after 50 ms on the calling thread, 'off2'. A false
        /// argument sends 'on'. Both topic writes are queued in that order. Receivers map 'on' to
        /// Talking and 'off' or 'off2' to Hearing.
        /// </summary>
        public void SendPTTSignal(string i_ConferenceRoomId, bool i_PTTActivated)
        {
            LogVerbose("PTT Signal sent: " + (i_PTTActivated ? "off" : "on"));
            SetChatTopic(i_ConferenceRoomId, SkypeModel.LoggedInUser.AccountID + "|" + (i_PTTActivated ? "off" : "on"));
            if (i_PTTActivated)
            {
                Thread.Sleep(50);
                SetChatTopic(i_ConferenceRoomId, SkypeModel.LoggedInUser.AccountID + "|off2");
            }
        }

        /// <summary>
        /// Stamps the send time before queuing the topic write. The pingEcho branch of
        /// handleSkypeReply_CHAT measures the round trip from this stamp.
        /// </summary>
        public void ImprovePTTSignalPing(string i_ChatKey)
        {
            m_PTTSignalPingSentTime = DateTime.Now;
            SetChatTopic(i_ChatKey, SkypeModel.LoggedInUser.AccountID + "|ping");
        }

        #endregion IPushToTalkCallService

        /// <summary>
        /// Finishes each participant's call through KickParticipant, one queued task per
        /// participant.
        /// </summary>
        public void KickParticipants(BOCDictionary<ICallable> i_Callable)
        {
            foreach (var participant in i_Callable)
            {
                this.KickParticipant(participant);
            }
        }

        /// <summary>
        /// Finishes the first active call whose partner is the given account, or does nothing when
        /// there is none. The try block only guards the queuing. A failure inside the task goes to
        /// the worker's exception log.
        /// </summary>
        public void KickParticipant(ICallable i_Callable)
        {
            string partnerDisplayName = string.Empty;
            try
            {
                if (i_Callable != null)
                {
                    partnerDisplayName = i_Callable.AccountID;
                    workerQueueAddTask(() =>
                        {
                            ICall call = fetchCallByAccount_OST(partnerDisplayName);
                            if (call != null)
                            {
                                call.Finish();
                            }
                        });
                }
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "Unable to finish the call with participant " + partnerDisplayName);
            }
        }

        /// <summary>
        /// Returns the first active call whose partner handle equals the id. It returns null when
        /// there is none or when reading the calls fails. Must run on the worker thread.
        /// </summary>
        private ICall fetchCallByAccount_OST(string i_AccountID)
        {
            ICall callObj = null;
            try
            {
                if (SkypeComObj_OST.ActiveCalls.Count > 0)
                {
                    foreach (Call call in SkypeComObj_OST.ActiveCalls)
                    {
                        if (call.PartnerHandle == i_AccountID)
                        {
                            callObj = call;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "Unable to fetch call by account: " + i_AccountID);
            }

            return callObj;
        }

        /// <summary>
        /// Finishes every active call. A call that fails to finish is logged, and the loop goes on
        /// to the rest.
        /// </summary>
        public void HangUp()
        {
            workerQueueAddTask(() =>
            {
                if (SkypeComObj_OST.ActiveCalls.Count > 0)
                {
                    foreach (Call call in SkypeComObj_OST.ActiveCalls)
                    {
                        try
                        {
                            call.Finish();
                        }
                        catch (Exception e)
                        {
                            s_Logger.HandleCatch(e, "Unable to finish the call with participant " + call.PartnerDisplayName);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Sets the COM object's Mute property on the worker thread; failures are only logged.
        /// </summary>
        public void Mute(bool i_Mute)
        {
            workerQueueAddTask(() =>
            {
                try
                {
                    SkypeComObj_OST.Mute = i_Mute;
                }
                catch (Exception e)
                {
                    s_Logger.HandleCatch(e, "Unable to mute the call");
                }
            });

        }

        /// <summary>
        /// Answers only a ringing incoming peer-to-peer call from that handle. When no such call
        /// exists, nothing happens.
        /// </summary>
        public void Answer(ICallable i_Callable)
        {
            string callerHandle = i_Callable.AccountID;
            workerQueueAddTask(() =>
            {
                ICall incomingCall = fetchIncomingCall_OST(callerHandle);
                if (incomingCall != null)
                {
                    try
                    {
                        incomingCall.Answer();
                    }
                    catch (Exception ex)
                    {
                        s_Logger.HandleCatch(ex, "Failed to answer call");
                    }
                }
            });
        }

        /// <summary>
        /// Joins the incoming call to the first other active call that accepts the join and then
        /// answers it. A failed join is logged and the next call is tried. With no other calls it
        /// simply answers. An exception from Answer goes to the worker's exception log.
        /// </summary>
        public void AnswerAndJoinToConference(ICallable i_Callable)
        {
            string callerHandle = i_Callable.AccountID;
            workerQueueAddTask(() =>
            {
                ICall incomingCall = fetchIncomingCall_OST(callerHandle);

                if (incomingCall != null)
                {
                    foreach (Call callObj in SkypeComObj_OST.ActiveCalls)
                    {
                        if (callObj.Id != incomingCall.Id)
                        {
                            try
                            {
                                incomingCall.Join(callObj.Id);
                                break;
                            }
                            catch (Exception e)
                            {
                                s_Logger.HandleCatch(e,
                                                     string.Format("Unable to join calls: {0} with {1}",
                                                                   incomingCall.PartnerDisplayName,
                                                                   callObj.PartnerDisplayName));
                            }
                        }
                    }

                    incomingCall.Answer();
                }
            });
        }

        /// <summary>
        /// Declines by finishing the matching ringing incoming call; failures are logged with the
        /// partner's name.
        /// </summary>
        public void DeclineIncomingCall(ICallable i_Callable)
        {
            string callerHandle = i_Callable.AccountID;
            workerQueueAddTask(() =>
            {
                ICall incomingCall = fetchIncomingCall_OST(callerHandle);
                if (incomingCall != null)
                {
                    try
                    {
                        incomingCall.Finish();
                    }
                    catch (Exception e)
                    {
                        s_Logger.HandleCatch(e,
                                             "Unable to decline the incoming call with participant " +
                                             incomingCall.PartnerDisplayName);
                    }
                }
            });
        }

        /// <summary>
        /// Matches a call that is ringing, incoming peer-to-peer, and from this partner. An empty
        /// handle returns null without touching COM.
        /// </summary>
        private ICall fetchIncomingCall_OST(string i_CallerHandle)
        {
            ICall incomingCall = null;
            if (i_CallerHandle.IsSet())
            {
                try
                {
                    foreach (Call call in SkypeComObj_OST.ActiveCalls)
                    {
                        if (call.Status == TCallStatus.clsRinging &&
                            call.Type == TCallType.cltIncomingP2P &&
                            call.PartnerHandle == i_CallerHandle
                            )
                        {
                            incomingCall = call;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    s_Logger.HandleCatch(e, "FetchIncomingCall, Unable to fetch incoming call");
                }
            }
            return incomingCall;
        }

        #endregion IGroupVoiceCallService

        #region IConferenceVoiceCallService

        public void AddToConference(ICallable i_ICallable)
        {
        }

        /// <summary>
        /// Checks and prepares the call on the caller's thread: more than 4 callables throws at
        /// once, and the handles are copied into a fixed array. Nothing is done if the list
        /// contains the logged-in user. On the worker thread an active call is required. The
        /// current conference is held, the new handles are called, and after the two 800 ms waits
        /// the held calls are resumed and joined to the new call.
        /// </summary>
        public void AddToConference(IEnumerable<ICallable> i_Callables)
        {
            ICallable loggedInUserCSAccount = SkypeModel.LoggedInUser as ICallable;

            if (i_Callables.Count() > 4)
            {
                throw new ArgumentException("Can not simultaneously call more than " + 4 + " accounts");
            }

            // Holds up to 4 handles in 6 slots. The unused slots stay null and are passed to
            // PlaceCall as they are.
            string[] callabledHandles = new string[6];
            {
                int arrayIndex = 0;
                foreach (ICallable callable in i_Callables)
                {
                    callabledHandles[arrayIndex] = callable.AccountID;
                    arrayIndex++;
                }
            }

            // Contains compares with the logged-in user's account object, so the match depends on
            // how these account objects compare for equality.
            if (i_Callables.Contains(loggedInUserCSAccount) == false)
            {
                workerQueueAddTask(() =>
                {
                    // This exception ends the task and is only logged by the worker's exception
                    // handler.
                    if (SkypeComObj_OST.ActiveCalls.Count == 0)
                    {
                        throw (new Exception("Not in a voice call"));
                    }

                    var list = SkypeComObj_OST.PutEntireConfOnHold();
                    var callObject = SkypeComObj_OST.PlaceCall(callabledHandles);
                    Thread.Sleep(800);

                    SkypeComObj_OST.ResumeCalls(list);
                    Thread.Sleep(800);

                    SkypeComObj_OST.JoinToRestOfCallers(callObject, list);
                });
            }
        }

        /// <summary>
        /// Same preparation as AddToConference, but the size check throws a plain Exception. On the
        /// worker thread the call is placed only when no call is active. Both that exception and
        /// any PlaceCall failure end up in the worker's exception log.
        /// </summary>
        public void CreateConference(IEnumerable<ICallable> i_Callables)
        {
            ICallable loggedInUserCSAccount = SkypeModel.LoggedInUser as ICallable;

            if (i_Callables.Count() > 4)
            {
                throw new Exception("Creating conference of more then 4 participants is currently not supported");
            }

            string[] callabledHandles = new string[6];
            {
                int arrayIndex = 0;
                foreach (ICallable callable in i_Callables)
                {
                    callabledHandles[arrayIndex] = callable.AccountID;
                    arrayIndex++;
                }
            }

            if (i_Callables.Contains(loggedInUserCSAccount) == false)
            {
                workerQueueAddTask(() =>
                {
                    if (SkypeComObj_OST.ActiveCalls.Count != 0)
                    {
                        throw (new Exception("Voice call currently active"));
                    }

                    try
                    {
                        SkypeComObj_OST.PlaceCall(callabledHandles);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                });
            }
        }

        #endregion IConferenceVoiceCallService

        #region IVoiceCallService

        public event EventHandler<CallEventArgs> VoiceCallEvent;
        protected virtual void OnVoiceCallEvent(CallEventArgs e)
        {
            if (VoiceCallEvent != null)
                VoiceCallEvent(this, e);
        }

        /// <summary>
        /// Runs in three hops. The partner handle is read on the COM event's thread, and the
        /// partner account is resolved on the action thread. The worker thread then works out the
        /// event type, participants and idle and dial flags. The action thread finally updates the
        /// account and raises events.
        /// </summary>
        private void SkypeComObj_OST_CallStatusChanged(Call i_SkypeCallObj, TCallStatus i_CallStatus)
        {
            var partnerHandle = i_SkypeCallObj.PartnerHandle;
            m_Actions.RegisterSyncAction(() =>
            {
                ICallable partnerAccountTemp = GetAccount(partnerHandle) as ICallable;
                workerQueueAddTask(() =>
                    {
                        LogInfo("Call status changed with " + i_SkypeCallObj.PartnerHandle + ", new status: " + i_CallStatus);
                        // A call that lists participants is treated as one the partner is hosting
                        // as a conference.
                        var isPartnerHost = i_SkypeCallObj.Participants.Count > 0;
                        // The account's current status is passed as the previous one. For a buddy,
                        // GetAccount returns the same stored object on every call, so this is the
                        // status the last event set.
                        var callEvent = callEventType(i_SkypeCallObj, partnerAccountTemp.VoiceCallStatus);
                        var callables = new List<ICallable>();
                        var conferenceParticipants = fetchConferenceParticipants_AsString_OST(i_SkypeCallObj);
                        // The COM status is cast directly, so both enums must share numeric values
                        // for the statuses in use.
                        var callStatus = (eVoiceCallStatus)i_SkypeCallObj.Status;

                        bool isIdle = SkypeComObj_OST.ActiveCalls.Count <= 0;
                        bool isAvailToDial = isAvailableToDial_OST();
                        m_Actions.RegisterSyncAction(() =>
                        {
                            m_IsIdle = isIdle;
                            m_IsAvailableToDial = isAvailToDial;
                            ICallable callable = GetAccount(partnerHandle) as ICallable;
                            callable.VoiceCallStatus = callStatus;
                            CallEventArgs args = null;
                            // For incoming conferences and joined conferences, the partner comes
                            // first and is followed by each participant.
                            // ConferenceParticipantsChanged is raised before VoiceCallEvent, which
                            // then carries the same list.
                            if (callEvent == eCallEventType.Incoming ||
                                callEvent == eCallEventType.JoinedConference)
                            {
                                callables.Add(callable);

                                foreach (var participant in conferenceParticipants)
                                {
                                    var participantAccount = GetAccount(participant) as ICallable;
                                    callables.Add(participantAccount);
                                }

                                var participantEventArgs = new ConferenceParticipantsEventArgs {ConferenceParticipants = callables};
                                // The host is set only when the call lists participants, matching
                                // the isPartnerHost test above.
                                if (isPartnerHost)
                                {
                                    participantEventArgs.ConferenceHost = callable;
                                }

                                args = new GroupCallEventArgs {Callables = callables, CallEventType = callEvent, Callable = callable };
                                LogVerbose("\nConferenceParticipantsEventArgs.ConferenceParticipants.Count: " + participantEventArgs.ConferenceParticipants.Count + "\n");


                                OnConferenceParticipantsChanged(participantEventArgs);
                            }
                            else
                            {
                                args = new CallEventArgs { Callable = callable, CallEventType = callEvent };
                            }

                            OnVoiceCallEvent(args);

                        });
                    });
            });
        }

        public BOCDictionary<ICallable> GetCurrentVoiceCallParticipants()
        {
            return null;
        }

        /// <summary>
        /// Maps the call's type and status to an event; the first matching branch wins, so the
        /// order matters. For example, an incoming call in progress with participants gives
        /// JoinedConference, and an outgoing call going from Ringing to InProgress gives
        /// OutgoingStarted. A call on hold gives Ended, and Routing gives Connecting. Anything
        /// unmatched stays Default.
        /// </summary>
        private eCallEventType callEventType(Call i_SkypeCallObj, eVoiceCallStatus previousVoiceCallStatus)
        {
            eCallEventType callEvent = eCallEventType.Default;
            // For a ringing incoming call it waits two 500 ms intervals on the worker thread and
            // reads the participant count three times. Only the last read decides between Incoming
            // and IncomingP2P. This holds up the worker queue for about a second.
            if (i_SkypeCallObj.Type == TCallType.cltIncomingP2P && i_SkypeCallObj.Status == TCallStatus.clsRinging)
            {
                LogVerbose("----------> Incoming Call participants #: " + i_SkypeCallObj.Participants.Count);
                Thread.Sleep(500);
                LogVerbose("==========> Incoming Call participants #: " + i_SkypeCallObj.Participants.Count);

                Thread.Sleep(500);
                LogVerbose("----------> Incoming Call participants #: " + i_SkypeCallObj.Participants.Count);
                if (i_SkypeCallObj.Participants.Count > 0)
                {
                    callEvent = eCallEventType.Incoming;
                }
                else
                {
                    callEvent = eCallEventType.IncomingP2P;
                }
            }
            else if (i_SkypeCallObj.Type == TCallType.cltIncomingP2P &&
                     (i_SkypeCallObj.Status == TCallStatus.clsCancelled ||
                      i_SkypeCallObj.Status == TCallStatus.clsFailed ||
                      i_SkypeCallObj.Status == TCallStatus.clsRefused ||
                      i_SkypeCallObj.Status == TCallStatus.clsMissed))
            {
                // Only cancelled, failed, refused or missed incoming calls land here. A finished
                // or busy incoming call falls through to Removed.
                if (i_SkypeCallObj.Participants.Count > 0)
                {
                    callEvent = eCallEventType.MissedConference;
                }
                else
                {
                    callEvent = eCallEventType.MissedP2P;
                }
            }
            else if (i_SkypeCallObj.Type == TCallType.cltIncomingP2P && i_SkypeCallObj.Status == TCallStatus.clsInProgress)
            {
                if (i_SkypeCallObj.Participants.Count > 0)
                {
                    callEvent = eCallEventType.JoinedConference;
                }
                else
                {
                    callEvent = eCallEventType.JoinedP2P;
                }
            }
            else if (previousVoiceCallStatus == eVoiceCallStatus.Ringing && i_SkypeCallObj.Status == TCallStatus.clsInProgress)
            {
                callEvent = eCallEventType.OutgoingStarted;
            }
            else if (i_SkypeCallObj.Status == TCallStatus.clsLocalHold || i_SkypeCallObj.Status == TCallStatus.clsOnHold)
            {
                callEvent = eCallEventType.Ended;
            }
            else if (i_SkypeCallObj.Status == TCallStatus.clsInProgress)
            {
                callEvent = eCallEventType.Added;
            }
            else if (r_CallConnectingStatuses.Contains(i_SkypeCallObj.Status))
            {
                callEvent = eCallEventType.Connecting;
            }
            else if (r_CallCancellingStatuses.Contains(i_SkypeCallObj.Status))
            {
                callEvent = eCallEventType.Removed;
            }

            return callEvent;
        }


        public bool IsConferenceCallSupported()
        {
            return true;
        }

        /// <summary>
        /// Cached, so callers can read it without COM access. It is updated on the action thread
        /// after attachment, CONF_PARTICIPANT replies and each call status change, and stays false
        /// until the first update.
        /// </summary>
        private bool m_IsAvailableToDial = false;
        public bool IsAvailableToDial()
        {
            return m_IsAvailableToDial;
        }

        /// <summary>
        /// Cached the same way as the dial flag: true when the last check found no active calls.
        /// </summary>
        private bool m_IsIdle = false;
        public bool IsIdle()
        {
            return m_IsIdle;
        }
        #endregion // IVoiceCallService

        #region IChatService

        /// <summary>
        /// Goes through SkypeModel, so it must be read on the action thread.
        /// </summary>
        public IChattable ChattableLoggedInUser { get { return SkypeModel.LoggedInUser as IChattable; } }


        public BOCDictionary<IChatRoom> ChatRooms { get { return m_ChatRooms; } }


        /// <summary>
        /// Blocks the caller until a worker task has created the chat. The logged-in user's handle
        /// stays in handleList, because handles are copied before the removal. It returns null when
        /// no other participant remains or when the chat is not created within about 1.2 s. The
        /// returned room is built from the same dictionary, now without the logged-in user.
        /// </summary>
        public IChatRoom CreateChatRoom(BOCDictionary<IChattable> i_Participants, bool i_AddToChatRoomsList)
        {
            BOCDictionary<IChattable> participants = i_Participants;
            IList<string> handleList = new List<string>();

            foreach (ICSAccount participant in i_Participants)
            {
                handleList.Add(participant.AccountID);
            }
            // participants is the same object as i_Participants, so this removes the logged-in
            // user from the caller's dictionary too.
            participants.Remove(SkypeModel.LoggedInUser as IChattable);
            {
                SkypeChatRoom chatRoom = null;
                {
                    if (participants.Count > 0)
                    {
                        bool roomOpened = false;
                        string openedRoom = String.Empty;
                        // A COM failure is rethrown inside the task and logged by the worker.
                        // roomOpened then stays false, and the wait below times out.
                        workerQueueAddTask(() =>
                                               {
                                                   try
                                                   {
                                                       SKYPE4COMLib.UserCollection arrayOfUsers =
                                                           SkypeComObj_OST.CreateUsersFromHandleList(handleList.ToArray());
                                                       openedRoom = SkypeComObj_OST.CreateChatMultiple(arrayOfUsers).Name;
                                                       roomOpened = true;
                                                   }
                                                   catch (Exception e)
                                                   {
                                                       throw e;
                                                   }
                                               });
                        int tryNum = 0;
                        while (roomOpened == false)
                        {
                            LogVerbose("Waiting for skype room to be created");
                            Thread.Sleep(4);
                            tryNum++;
                            // Gives up after 301 checks 4 ms apart, at least about 1.2 seconds,
                            // and returns null without adding a room.
                            if (tryNum > 300)
                            {
                                return null;
                            }
                        }
                        chatRoom = new SkypeChatRoom(openedRoom, this, i_Participants);
                        if (i_AddToChatRoomsList)
                        {
                            ChatRooms.Add(chatRoom);
                        }
                    }
                }

                return chatRoom;
            }
        }

        /// <summary>
        /// COM event handler. Work moves to the worker thread, and only messages of type cmeSaid
        /// are processed; other message types are ignored.
        /// </summary>
        private void SkypeComObj_OST_ChatMessageStatusChanged(ChatMessage i_ChatMessage, TChatMessageStatus i_Status)
        {
            workerQueueAddTask(() =>
                                   {
                                       LogVerbose("Skype chat message: " + i_ChatMessage);
                                       if (i_ChatMessage.Type == TChatMessageType.cmeSaid)
                                       {
                                           handleMessageStatusChanged(i_ChatMessage, i_Status);
                                       }
                                   });
        }



        /// <summary>
        /// Callable from any thread. The topic is written on the worker thread in queue order, and
        /// the push-to-talk and ping signalling rely on it.
        /// </summary>
        public void SetChatTopic(string i_ChatRoomName, string i_Topic)
        {

            workerQueueAddTask(() =>
                               {
                                   SkypeComObj_OST.SetChatTopic(i_ChatRoomName, i_Topic);
                               });
        }

        /// <summary>
        /// Member handles, chat name, message id and sender are read on the worker thread. On the
        /// action thread the message goes to the room keyed by the chat name. A new room is created
        /// for an unknown chat only when the status is cmsReceived, so other statuses for unknown
        /// chats are dropped.
        /// </summary>
        private void handleMessageStatusChanged(ChatMessage i_ChatMessage, TChatMessageStatus i_Status)
        {
            var chattablesList = createChattablesFromUsers_AsString_OST(i_ChatMessage.Chat.Members);

            var chatName = i_ChatMessage.Chat.Name;
            var chatMessageID = i_ChatMessage.Id;
            var senderHandle = i_ChatMessage.Sender.Handle;
            m_Actions.RegisterSyncAction(() =>
                                         {
                                             IChattable chattable = GetAccount(senderHandle) as IChattable;
                                             IChatRoom commonRoom;
                                             if (!ChatRooms.TryGetValue(chatName, out commonRoom))
                                             {
                                                 if (i_Status == TChatMessageStatus.cmsReceived)
                                                 {
                                                     var chatParticipants = new BOCDictionary<IChattable>();

                                                     foreach (var user in chattablesList)
                                                     {
                                                         // The logged-in user is left out of a new room's
                                                         // participants by comparing handles with its account
                                                         // id.
                                                         if (!user.Equals(SkypeModel.LoggedInUser.AccountID))
                                                             chatParticipants.Add(GetAccount(user) as IChattable);
                                                     }

                                                     commonRoom = new SkypeChatRoom(chatName, this, chatParticipants);

                                                     ChatRooms.Add(commonRoom);
                                                 }
                                             }

                                             if (commonRoom != null)
                                             {
                                                 IChatMessage message = new SkypeChatMessage(chatMessageID, commonRoom, chattable);
                                                 (message as SkypeChatMessage).SetText(i_ChatMessage.Body);
                                                 (message as SkypeChatMessage).Status = (eChatMessageStatus)i_ChatMessage.Status;
                                                 (message as SkypeChatMessage).SetTimestamp(i_ChatMessage.Timestamp);

                                                 // Each id passes only once, so a later status for
                                                 // the same message is dropped. For example, a
                                                 // cmsRead after the cmsReceived of the same id never
                                                 // reaches the room.
                                                 if (!lastHandeledSkypeMessagesIds.Contains(chatMessageID))
                                                 {
                                                     // Trims in bulk. At 501 stored ids the oldest 200
                                                     // are removed, leaving 301, and adding the new id
                                                     // makes 302.
                                                     if (lastHandeledSkypeMessagesIds.Count > 500)
                                                     {
                                                         for (int i = 0; i < 200; i++)
                                                         {
                                                             lastHandeledSkypeMessagesIds.RemoveAt(0);
                                                         }
                                                     }
                                                     lastHandeledSkypeMessagesIds.Add(chatMessageID);
                                                     // A message first seen as already read is marked
                                                     // seen before the room handles it.
                                                     if (i_Status == TChatMessageStatus.cmsRead)
                                                     {
                                                         (message as SkypeChatMessage).Seen = true;
                                                         message.Status = eChatMessageStatus.cmsSeen;
                                                     }
                                                     commonRoom.HandleMessageStatusChanged(message);
                                                 }
                                             }
                                         });
        }

        /// <summary>
        /// Marks the matching COM message as seen on the worker thread. The chat is matched by name
        /// against the room key's text and the message by id against the message key cast to int,
        /// so the key must hold an int. Scanning continues through the remaining chats after a
        /// match.
        /// </summary>
        public void SetMessageIsSeen(IChatMessage i_ChatMessage)
        {
            workerQueueAddTask(() =>
                                   {
                                       foreach (Chat chat in SkypeComObj_OST.Chats)
                                       {
                                           if (chat.Name == i_ChatMessage.ChatRoom.Key.ToString())
                                           {
                                               foreach (ChatMessage message in chat.Messages)
                                               {
                                                   if (message.Id == (int)i_ChatMessage.Key)
                                                   {
                                                       message.Seen = true;
                                                       break;
                                                   }
                                               }
                                           }
                                       }
                                   });
        }

        public event EventHandler<ChatMessageEventArgs> IncomingChatRoomCreated;
        private void onNewChatRoomCreated(ChatMessageEventArgs e)
        {
            if (IncomingChatRoomCreated != null)
            {
                IncomingChatRoomCreated(this, e);
            }
        }

        /// <summary>
        /// Builds a single verbose log line describing a message and its status. It calls COM
        /// converters through SkypeComObj_OST, so it must run on the worker thread. Topic and body
        /// are appended only when non-empty.
        /// </summary>
        private void debugSkypeChatMessages(ChatMessage i_Chatmessage, TChatMessageStatus i_Status)
        {
            var logMessage = DateTime.Now.ToLocalTime() + ": Message i_Status - Message Id: " + i_Chatmessage.Id +
                             " - Chat Friendly Name: " + i_Chatmessage.Chat.FriendlyName +
                             " - Chat Name: " + i_Chatmessage.Chat.Name +
                             " - Converted Message Type: " + SkypeComObj_OST.Convert.ChatMessageTypeToText(i_Chatmessage.Type) +
                             " - Message Type: " + i_Chatmessage.Type +
                             " - Converted Ti_Chatmessagei_Status i_Status: " + SkypeComObj_OST.Convert.ChatMessageStatusToText(i_Status) +
                             " - Ti_Chatmessagei_Status i_Status: " + i_Status +
                             " - From Display Name: " + i_Chatmessage.FromDisplayName +
                             " - From Handle: " + i_Chatmessage.FromHandle;

            if (i_Chatmessage.Chat.Topic.Length > 0)
            {
                logMessage += " - Topic: " + i_Chatmessage.Chat.Topic;
            }
            if (i_Chatmessage.Body.Length > 0)
            {
                logMessage += " - Body: " + i_Chatmessage.Body;
            }
            logMessage += "\r\n";
            LogVerbose(logMessage);
        }

        /// <summary>
        /// Copies member handles in collection order so that they can be used after leaving the
        /// worker thread. Must run on the worker thread.
        /// </summary>
        private IList<string> createChattablesFromUsers_AsString_OST(UserCollection i_UserCollection)
        {
            IList<string> userCollection = new List<string>();
            foreach (User user in i_UserCollection)
            {
                userCollection.Add(user.Handle);
            }
            return userCollection;
        }

        /// <summary>
        /// Not supported by this service; it always throws.
        /// </summary>
        public virtual IChatMessage CreateChatMessage(string i_Message, IChatRoom i_ChatRoom, IChattable i_Buddy,
                                                      eTypingState i_TypingState)
        {
            throw new NotSupportedException();
        }

        #endregion // IChatService
    }
}
