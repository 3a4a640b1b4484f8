/*
 * Holds the Reddit API client and share parameters shared by the Reddit handlers, exposes the
 * parameters typed as RedditShareParams, and turns the post URL a handler gets back into a Uri.
 */
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Share;
using Ixnevia.Social.Reddit.Api;
using System;

namespace Ixnevia.Social.Reddit.ShareHandlers
{
    public abstract class RedditShareHandlerBase : ShareHandlerBase
    {
		protected RedditApi _redditApi;

		public RedditShareHandlerBase(RedditApi redditApi, RedditShareParams shareParams)
		{
			_redditApi = redditApi;
			_shareParams = shareParams;
		}

		/// <summary>
		/// The 'as' cast gives null if _shareParams has been set to some other parameter type.
		/// </summary>
		public RedditShareParams ShareParams => _shareParams as RedditShareParams;

		public Uri SuccessfulRedditShareUri { get; private set; }

		protected void SetSuccessfulUrl(string url)
        {
			// Cleared first so that an unparsable URL leaves null rather than a URL from an
			// earlier call.
			SuccessfulRedditShareUri = null;
			try
			{
				SuccessfulRedditShareUri = new Uri(url);
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx("Failed to create a url for the shared media", ex);
			}
		}

		/// <summary>
		/// Does nothing by default; the video handler overrides it to delete its trimmed file.
		/// </summary>
		public virtual void CleanUpAssets() {}
	}
}
