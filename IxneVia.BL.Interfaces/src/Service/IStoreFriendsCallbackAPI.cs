/*
 * Friend counts, friendship requests and status changes sent to the store.
 */
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreFriendsCallbackAPI
    {
        void getPendingFriendshipRequestsCountSuccessCallback(long callbackId, int count);
        void getPendingFriendshipRequestsCountErrorCallback(long callbackId, string errorMsg);

        void getInterestingFriendsCountCallback(long callbackId, int count);

        // Events

        void onNewFriendshipRequest(string userDisplayName, string userId);

        void onFriendStatusChanged(string userDisplayName, string userId, eOnlineStatus onlineStatus);

        /// <summary>
        /// The action string matches the one given to getInterestingFriendsCount for the same kind
        /// of activity.
        /// </summary>
        void onFriendStartedSomethingInteresting(string action, string gameName, string userDisplayName, string userId);

        void onPendingFriendshipRequestsCountChanged(int count);

        void onInterestingFriendsCountChanged(string action, int count);
    }
}
