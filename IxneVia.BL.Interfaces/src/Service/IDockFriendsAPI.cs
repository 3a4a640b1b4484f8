/*
 * Opens the buddy list and asks for friendship request and interest counts, answered by
 * callbackId.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockFriendsAPI
    {
        void openBuddyList();

        void getPendingFriendshipRequestsCount(long callbackId);
        void getInterestingFriendsCount(string action, long callbackId);
    }
}
