/*
 * Reddit contracts: an API for user info, subreddit search, flairs, and link or image posts, each
 * returning an ApiStatus with its result, plus a delegate notified as login state changes.
 */
using Ixnevia.Social.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixnevia.Social.Reddit.Api
{
    public interface IRedditApi
	{
        Task<KeyValuePair<ApiStatus, RedditUser>> GetUserInfoAsync();
        Task<KeyValuePair<ApiStatus, List<Subreddit>>> SearchSubreddits(string query);
        Task<KeyValuePair<ApiStatus, List<Flair>>> GetSubredditFlairs(string subreddit);
        Task<KeyValuePair<ApiStatus, string>> SubmitLinkPost(RedditShareParams shareParams, string sharePageUrl);
        Task<KeyValuePair<ApiStatus, string>> SubmitImagePost(RedditShareParams shareParams);
    }

    public interface IRedditApiDelegate
    {
        void OnLoggedIn(RedditUser userInfo);
        void OnLoggedOut();
        void OnLoggingIn();
    }
}
