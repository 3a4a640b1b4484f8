/*
 * Submits a Reddit text or link post from ShareParams.Content and records the returned post URL.
 * It runs the base Perform first and fails with a share-URL error on empty content. Content that
 * parses as an absolute http or https address becomes a link post, and anything else becomes a
 * text post. An unsuccessful API status sets its error code as the last error.
 */
using Ixnevia.Social.Common;
using Ixnevia.Social.Reddit.Api;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixnevia.Social.Reddit.ShareHandlers
{
    public class RedditShareHandler : RedditShareHandlerBase
    {
        public RedditShareHandler(RedditApi redditApi, RedditShareParams shareParams) 
            : base(redditApi, shareParams)
        {
        }

        public override async Task<bool> Perform(CancellationToken? token = null)
        {
            await base.Perform();

            if (string.IsNullOrEmpty(ShareParams.Content))
            {
                SetLastError(ApiStatus.Error.GenerateShareUrl);
                return false;
            }

            KeyValuePair<ApiStatus, string> response;

            // "Text/Link Post"
            if (Uri.TryCreate(ShareParams.Content, UriKind.Absolute, out var parsedUrl)
                && (parsedUrl.Scheme == Uri.UriSchemeHttp || parsedUrl.Scheme == Uri.UriSchemeHttps))
            {
                response = await _redditApi.SubmitLinkPost(ShareParams, parsedUrl.AbsoluteUri);
            }
            else
            {
                response = await _redditApi.SubmitTextPost(ShareParams);
            }

            if (!response.Key.Success)
            {
                SetLastError(response.Key.ErrorCode);
                return false;
            }

            // SetSuccessfulUrl logs and swallows a parse failure, so this path can return true
            // while SuccessfulRedditShareUri stays null.
            SetSuccessfulUrl(response.Value);
            return response.Key.Success;
        }
    }
}
