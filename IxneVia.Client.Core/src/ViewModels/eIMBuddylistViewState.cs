namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// What an IM service's buddy list view shows: the buddies or the friendship requests.
    /// </summary>
    public enum eIMBuddylistViewState
    {
        Buddylist,
        FriendshipRequests,
    }
}
