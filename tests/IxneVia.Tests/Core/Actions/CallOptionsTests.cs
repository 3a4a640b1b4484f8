using System;
using System.ComponentModel;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using Xunit;

namespace IxneVia.Tests.Core.Actions
{
    /// <summary>The option the voice-call manager offers is the one the call action (ActionCallBuddies) answers with.</summary>
    public class CallOptionsTests
    {
        private sealed class Buddy : ICallable
        {
            public Buddy(string i_Id) { AccountID = i_Id; }
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public event EventHandler VoiceCallStatusChanged { add { } remove { } }
            public object Key => AccountID;
            public ICollectionView CollectionView { get; set; }
            public IAccountService Service => null;
            public string AccountID { get; }
            public string DisplayName { get; set; }
            public string MoodText { get; set; }
            public eOnlineStatus OnlineStatus => eOnlineStatus.Online;
            public bool IsOffline => false;
            public IAvatar Avatar => null;
            public DateTime? ProfileUpdateTime => null;
            public IVoiceCallService VoiceCallService => null;
            public eVoiceCallStatus VoiceCallStatus { get; set; }
            public eCallableStatuses StatusInConference { get; set; }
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
    }
}
