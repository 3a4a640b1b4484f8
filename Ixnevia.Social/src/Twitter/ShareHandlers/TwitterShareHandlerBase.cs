/*
 * Base for the Twitter share handlers. It keeps the TwitterApi used to upload and post, exposes
 * the inherited share params typed as TwitterShareParams, and records the posted tweet's URL.
 * Subclasses call SetSuccessfulUrl after a post succeeds. CleanUpAssets does nothing here and is
 * overridden where a handler creates temporary files.
 */
using System;
using Ixnevia.Social.Twitter.Api;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Share;
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using Tweetinvi;
using Tweetinvi.Models;

namespace Ixnevia.Social.Twitter.ShareHandlers
{
    public abstract class TwitterShareHandlerBase : ShareHandlerBase
    {
        protected TwitterApi _twitterApi;

        public TwitterShareParams ShareParams
        {
            // The cast yields null if the base field holds some other params type.
            get { return _shareParams as TwitterShareParams; }
        }

        public Uri SuccessfulTwitterShareUri { get; private set; }

        public TwitterShareHandlerBase(TwitterApi twitterApi, TwitterShareParams shareParams)
        {
            _twitterApi = twitterApi;
            _shareParams = shareParams;
        }

        protected void SetSuccessfulUrl(string url)
        {
            // Reset first, so a URL that fails to parse leaves null rather than the URL from an
            // earlier attempt on the same handler.
            SuccessfulTwitterShareUri = null;

            try
            {
                SuccessfulTwitterShareUri = new Uri(url);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to create a url for the shared media", e);
            }
        }

        public virtual void CleanUpAssets()
        {
        }
    }
}
