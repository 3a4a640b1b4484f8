/*
 * Twitter contracts: HTTP verbs, an API for user info and for posting a status with optional
 * Tweetinvi media, and a login-state delegate.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixnevia.Social.Common;
using Tweetinvi.Models;

namespace Ixnevia.Social.Twitter.Api
{
    /// <summary>
    /// Int-backed: GET is 0, POST is 1 and DELETE is 2.
    /// </summary>
    public enum HTTPVerb : int
    {
        GET,
        POST,
        DELETE
    }

    public interface ITwitterApi
    {
        Task<KeyValuePair<ApiStatus, TwitterUser>> GetUserInfoAsync();
        Task<KeyValuePair<ApiStatus, string>> PostStatus(string text, IMedia media = null);
    }

    public interface ITwitterApiDelegate
    {
        void OnLoggedIn(TwitterUser userInfo);
        void OnLoggedOut();
        void OnLoggingIn();
    }
}
