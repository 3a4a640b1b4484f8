/*
 * Extends the account service contract with voice calls: dialing, answering or declining, hanging
 * up, muting, creating conferences and adding or kicking participants. It also offers checks for
 * idle, dial readiness and conference support, a participant snapshot, and push-to-talk signals
 * keyed by conference room ID. Call progress and participant changes arrive through two events.
 */
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.ObjectModel;
using System.Collections.Generic;
namespace IxneVia.BL.Interfaces.AccountServices
{
    public interface IVoiceCallService : IAccountService
    {
        event System.EventHandler<CallEventArgs> VoiceCallEvent;
        void Call(ICallable i_Target);
        void KickParticipants(BOCDictionary<ICallable> i_Targets);
        void KickParticipant(ICallable i_Target);
        void HangUp();
        void AddToConference(ICallable i_Target);
        void AddToConference(IEnumerable<ICallable> i_Target);
        void CreateConference(IEnumerable<ICallable> i_Target);
        void Mute(bool i_Mute);
        bool IsConferenceCallSupported();
        bool IsAvailableToDial();
        bool IsIdle();
        void Answer(ICallable i_Caller);
        void AnswerAndJoinToConference(ICallable i_Caller);
        void DeclineIncomingCall(ICallable i_Target);
        BOCDictionary<ICallable> GetCurrentVoiceCallParticipants();
        event System.EventHandler<ConferenceParticipantsEventArgs> ConferenceParticipantsChanged;
        void SendPTTSignal(string i_ConferenceRoomId, bool i_PTTActivated);
    }
}
