/*
 * YouTube contracts: the Privacy levels in one namespace, and in the API namespace the upload,
 * user and channel calls plus the login-state delegate.
 */
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.Client.BL.YouTubeAdapters.Api;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixnevia.Social.YouTube
{
    public enum Privacy
    {
        Public,
        Unlisted,
        Private
    }
}

namespace Ixnevia.Social.YouTube.Api
{
    public interface IYouTubeApi
    {
        Task<KeyValuePair<YouTubeApiStatus, YouTubeUser>> GetUserInfoAsync();
        /// <summary>
        /// The progress callback has the same shape as ShareHandlerBase.OnProgress, and the token
        /// is nullable like the parameter of Perform.
        /// </summary>
        Task<KeyValuePair<YouTubeApiStatus, string>> PostVideo(YouTubeShareParams shareParams, System.Action<ShareState, int> onProgress, CancellationToken? token);
        Task<KeyValuePair<YouTubeApiStatus, List<YouTubeChannel>>> GetUserChannelsAsync();
    }

    public interface IYouTubeApiDelegate
    {
        void OnLoggedIn(YouTubeUser userInfo);
        void OnLoggedOut();
        void OnLoggingIn();
    }
}
