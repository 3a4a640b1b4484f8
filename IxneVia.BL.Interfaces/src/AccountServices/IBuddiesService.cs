/*
 * Extends the account service contract with a buddy list. It keeps two keyed collections of
 * accounts: one of buddies and one of accounts awaiting the user's authorization. Events report
 * friend requests being raised and handled, buddies coming online and buddies starting a game.
 * Calls populate the list, look up, authorize or deny an account, send a friendship request, and
 * publish online status and the game being played.
 */
using System;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.AccountServices
{
    public interface IBuddiesService : IAccountService
    {
        event EventHandler<AccountEventArgs> Notification_FriendRequestHandeledEvent;
        event EventHandler<AccountEventArgs> Notification_FriendRequestEvent;
        event EventHandler<AccountEventArgs> Notification_FriendBecomesOnline;
        event EventHandler<BuddyCurrentlyPlayingEventArgs> BuddyStartedPlaying;
        BOCDictionary<ICSAccount> Buddies { get; }
        BOCDictionary<ICSAccount> BuddiesWaitingForMyAuthorization { get; }
        /// <summary>
        /// Returns nothing itself; completion is signalled through the supplied AsyncCallback.
        /// </summary>
        void PopulateBuddiesAsync(AsyncCallback i_AsyncCallback);
        ICSAccount GetAccount(string i_AccountID);
        void AuthorizeBuddy(ICSAccount i_Account);
        void DenyBuddy(ICSAccount i_Account);
        void SendFriendshipRequest(string i_AccountId, string i_PersonalMessage);
        void SetOnlineStatus(eOnlineStatus i_OnlineStatus);
        void SetCurrentlyPlayedGame(string i_GameTitle);
        void ResetCurrentlyPlayedGame();
    }
}
