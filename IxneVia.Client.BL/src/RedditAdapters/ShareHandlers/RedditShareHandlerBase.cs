/*
 * Holds the state shared by Reddit share handlers: the API client and share parameters given at
 * construction, and the Uri of the resulting post, which subclasses set once a share succeeds.
 */
using System;
using IxneVia.Client.BL.RedditAdapters.Api;
using IxneVia.Client.BL.SocialAdapters.Common.Share;

namespace IxneVia.Client.BL.RedditAdapters.ShareHandlers {
	public abstract class RedditShareHandlerBase : ShareHandlerBase {
		protected RedditApi _redditApi;
		protected RedditShareParams _shareParams;

		public RedditShareHandlerBase(RedditApi redditApi, RedditShareParams shareParams)
		{
			_redditApi = redditApi;
			_shareParams = shareParams;
		}

		public RedditShareParams ShareParams {
			get { return _shareParams; }
		}

		public Uri SuccessfulRedditShareUri { get; private set; }

		protected void SetSuccessfulUrl(string url)
		{
			// Cleared first so that a url which fails to parse leaves the property null instead of
			// a Uri from an earlier call; the failure is only logged.
			SuccessfulRedditShareUri = null;
			try {
				SuccessfulRedditShareUri = new Uri(url);
			} catch (Exception exc) {
				_logger.LogErrorEx("Failed to create a url for the shared media", exc);
			}
		}

		public virtual void CleanUpAssets()
		{
		}
	}
}
