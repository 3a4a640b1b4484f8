/*
 * Shares a video to Gfycat without the user's own account. It uploads the file in chunks to the
 * Ixnevia server, asks the server to create the gfy from the resulting media URL, then polls
 * Gfycat until the gfy is ready. The media URL is kept on the handler, so a retry of the same
 * handler skips the upload and goes straight to creating the share.
 */
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Video;
using Ixnevia.Social.Gfycat.Api;
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.Client.CommonUtils.Web;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixnevia.Social.Gfycat.ShareHandlers
{
    public sealed class GfycatShareHandlerIxneviaPage : GfycatShareHandlerBase
    {
        public GfycatShareHandlerIxneviaPage(GfycatApi gfycatApi, GfycatShareParams shareParams) : base(gfycatApi, shareParams)
        { }

        /// <summary>
        /// Provider name that the chunked uploader sends to the server.
        /// </summary>
        private const string kChunkedUploaderProvider = "gfycat";
        private const string kSubErrorGfycatShare = "gfycat_outplayed_share";
        /// <summary>
        /// Kept across Perform calls on the same handler; only an empty value triggers an upload.
        /// </summary>
        private string _mediaUrl;

        public override async Task<bool> Perform(CancellationToken? token = null)
        {
            // The base Perform is called without the cancellation token.
            await base.Perform();
            try
            {
                InvokeOnProgress(ShareState.Initiated, 0);

                // Upload video , if needed
                if (string.IsNullOrEmpty(_mediaUrl))
                {
                    // Uploads in 1024 * 1024 = 1048576-byte chunks, reporting progress through
                    // Uploader_OnProgress.
                    var uploader = new ChunkedUploader(new ChunkedUploader.Parameters(
                            provider: kChunkedUploaderProvider,
                            file: ShareParams.Asset,
                            appUid: "owclient",
                            chunkSize: 1024 * 1024));

                    try
                    {
                        _mediaUrl = await uploader.UploadFileAsync(token, Uploader_OnProgress);                        
                    }
                    catch (Exception err)
                    {
                        throw err;
                    }

                    // An empty URL from the uploader counts as an upload failure; the field stays
                    // empty, so the next retry uploads again.
                    if (string.IsNullOrEmpty(_mediaUrl))
                    {
                        SetLastError(ApiStatus.Error.ChunkedUploader);
                        return false;
                    }
                }

                // Cancellation is checked only once, after the upload and before the server share
                // is created.
                if (token != null)
                {
                    token.Value.ThrowIfCancellationRequested();
                }

                // Create share on Ixnevia server  
                string gfyname = await VideoPageApi.GfycatShare(new GfycatCreateParams(ShareParams.ApiParams, _mediaUrl));
                if (string.IsNullOrEmpty(gfyname))
                {
                    SetLastError(ApiStatus.Error.NetworkError, kSubErrorGfycatShare);
                    return false;
                }

                // Poll until Gfycat tells us that the media is ready to view
                if (!await PollGfycatStatusAsync(gfyname))
                {
                    SetLastError(ApiStatus.Error.NetworkError, kSubErrorGfycatPolling);
                    return false;
                }

                SetLastSuccessfulGfycatUrl(gfyname);

                InvokeOnProgress(ShareState.Finished, 100);
                return true;
            }
            catch (Exception err)
            {
                // Any exception from the steps above, including a cancellation from the uploader
                // or the token check, ends here as UnknownError and is not rethrown.
                _logger.LogErrorEx("Failed to share video", err);
                SetLastError(ApiStatus.Error.UnknownError);
                return false;
            }
        }
    }
}
