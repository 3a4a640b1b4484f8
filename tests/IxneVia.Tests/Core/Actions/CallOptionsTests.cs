using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ObjectModel;
using Xunit;

namespace IxneVia.Tests.Core.Actions
{
    /// <summary>The option the voice-call manager offers is the one the call action (ActionCallBuddies) answers with.</summary>
    public class CallOptionsTests
    {
        private sealed class Buddy : ICallable
        {
            public Buddy(string i_Id, IVoiceCallService i_Service = null, eOnlineStatus i_Status = eOnlineStatus.Online)
            {
                AccountID = i_Id;
                VoiceCallService = i_Service;
                OnlineStatus = i_Status;
            }
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public event EventHandler VoiceCallStatusChanged { add { } remove { } }
            public object Key => AccountID;
            public ICollectionView CollectionView { get; set; }
            public IAccountService Service => null;
            public string AccountID { get; }
            public string DisplayName { get; set; }
            public string MoodText { get; set; }
            public eOnlineStatus OnlineStatus { get; }
            public bool IsOffline => false;
            public IAvatar Avatar => null;
            public DateTime? ProfileUpdateTime => null;
            public IVoiceCallService VoiceCallService { get; }
            public eVoiceCallStatus VoiceCallStatus { get; set; }
            public eCallableStatuses StatusInConference { get; set; }
        }

        /// <summary>A voice service that takes every call; it records the callables it is asked to add.</summary>
        private sealed class VoiceService : IVoiceCallService
        {
            public readonly List<ICallable> Added = new List<ICallable>();
            public bool Muted;
            public event EventHandler<CallEventArgs> VoiceCallEvent { add { } remove { } }
            public event EventHandler<ConferenceParticipantsEventArgs> ConferenceParticipantsChanged { add { } remove { } }
            public event EventHandler AccountSignedOut { add { } remove { } }
            public ICSModel Model => LoginSession.Instance.SkypeService.Model;
            public string ServiceName => "voice";
            public string PrettyServiceName => "voice";
            public eAccountServiceFlags Flags => default(eAccountServiceFlags);
            public eIMServiceFeatures IMServiceFeatures { get; set; }
            public void SignOut() { }
            public void SignIn() { }
            public void CheckSync() { }
            public void Call(ICallable i_Target) { }
            public void KickParticipants(BOCDictionary<ICallable> i_Targets) { }
            public void KickParticipant(ICallable i_Target) { }
            public void HangUp() { }
            public void AddToConference(ICallable i_Target) { Added.Add(i_Target); }
            public void AddToConference(IEnumerable<ICallable> i_Target) { Added.AddRange(i_Target); }
            public void CreateConference(IEnumerable<ICallable> i_Target) { }
            public void Mute(bool i_Mute) { Muted = i_Mute; }
            public bool IsConferenceCallSupported() => true;
            public bool IsAvailableToDial() => true;
            public bool IsIdle() => true;
            public void Answer(ICallable i_Caller) { }
            public void AnswerAndJoinToConference(ICallable i_Caller) { }
            public void DeclineIncomingCall(ICallable i_Target) { }
            public BOCDictionary<ICallable> GetCurrentVoiceCallParticipants() => null;
            public void SendPTTSignal(string i_ConferenceRoomId, bool i_PTTActivated) { }
        }

        /// <summary>Test helper: a manager in a call, answered, with the caller on the given service.</summary>
        private static VoiceCallManager InACallOn(IVoiceCallService i_Service)
        {
            Assert.True(LoginSession.Instance.Initialize());
            var calls = new VoiceCallManager();
            var caller = new Buddy("caller", i_Service);
            calls.RingingCaller = caller;
            calls.AnswerIncomingCall();
            calls.RingingCaller = null;
            calls.CurrentConferenceParticipants.Add(caller);
            return calls;
        }

        [Fact]
        public void AnIncomingCallIsAnsweredAsAConferenceOnlyWhileACallIsInProgress()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var calls = new VoiceCallManager();
            calls.RingingCaller = new Buddy("caller");
            Assert.Equal(VoiceCallManager.eCurrentApplicableActions.Answer, calls.GetApplicableActions(new ICallable[0]));

            calls.CurrentConferenceParticipants.Add(new Buddy("in call"));
            Assert.Equal(VoiceCallManager.eCurrentApplicableActions.AnswerConference, calls.GetApplicableActions(new ICallable[0]));
        }

        [Fact]
        public void OnlyTheSelectedBuddiesThatCanJoinAreAddedToTheConference()
        {
            var service = new VoiceService();
            var calls = InACallOn(service);
            var online = new Buddy("online", service);

            calls.AddToConference(new ICallable[] { online, new Buddy("offline", service, eOnlineStatus.Offline), new Buddy("elsewhere", new VoiceService()) });

            Assert.Equal(new ICallable[] { online }, service.Added);
            Assert.Equal(2, calls.CurrentConferenceParticipants.Count);
        }

        [Fact]
        public void ThePushToTalkKeyPressedAfterTheCallEndedUnmutesWithNoConferenceChatRoom()
        {
            var service = new VoiceService();
            var calls = InACallOn(service);
            calls.CurrentConferenceParticipants.Clear();
            var stored = (GamesSettingsManagerHotkeys)LoginSession.Instance.GamesManager.Settings.Hotkeys;
            Action dropStored = () => stored.SetGlobalHotkeys((stored.GetGlobalHotkeys() ?? new List<Hotkey>()).Where(k => !k.OriginEqual(null, IxneviaHotKeyFeatureNames.PTT)).ToList());
            dropStored();
            stored.SetGlobalHotkeys(stored.GetGlobalHotkeys().Concat(new[] { new Hotkey { Name = IxneviaHotKeyFeatureNames.PTT } }).ToList());
            var skype = (ASBaseModel)LoginSession.Instance.SkypeService.Model;
            skype.internalSetLoggedInUser(new Buddy("me"));
            try
            {
                calls.VoiceStreamMode = VoiceCallManager.eVoiceStreamMode.PTTMode;
                Assert.True(service.Muted);

                var key = LoginSession.Instance.KeyBindingManager;
                key.NotifyHotKey(new IxneviaHotKeyEventArgs { IxneviaHotKey = key.GetHotKey(IxneviaHotKeyFeatureNames.PTT), KeyState = eKeyState.Down });

                Assert.False(service.Muted);
            }
            finally
            {
                calls.VoiceStreamMode = VoiceCallManager.eVoiceStreamMode.LiveMode;
                skype.internalSetLoggedInUser(null);
                dropStored();
            }
        }
    }
}
