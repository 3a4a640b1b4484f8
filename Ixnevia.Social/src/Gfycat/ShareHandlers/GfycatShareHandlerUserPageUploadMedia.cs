/*
 * Handler that uploads a video to a signed-in user's Gfycat account in two API calls. UploadMedia
 * sends the file for that user and returns the new gfy name. UpdateMediaMetadata then applies the
 * share's API params to that gfy. After both succeed, the handler polls Gfycat until the gfy is
 * ready and records its public URL. Each failed step sets an error code and sub-error; any
 * exception becomes UnknownError.
 */
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Video;
using Ixnevia.Social.Gfycat.Api;
using IxneVia.BL.Interfaces.Enums.Social;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixnevia.Social.Gfycat.ShareHandlers
{
    public class GfycatShareHandlerUserPage : GfycatShareHandlerBase
    {
        public GfycatShareHandlerUserPage(GfycatApi gfycatApi, GfycatShareParams shareParams, GfycatUser user) : base(gfycatApi, shareParams)
        {
            // User for whom the media is uploaded.
            _user = user;
        }

        private const string kSubErrorGfycatUpload = "gfycat_upload";
        private const string kSubErrorGfycatShare = "gfycat_share";
        private const string kSubErrorGfycatUrlFormat = "gfycat_share_url_{0}";

        private GfycatUser _user;

        public override async Task<bool> Perform(CancellationToken? token = null)
        {
            await base.Perform();
            try
            {
                InvokeOnProgress(ShareState.Initiated, 0);
                string gfyname = null;

                // Upload video
                var uploadTuple = await _gfycatApi.UploadMedia(_user, ShareParams.Asset, Uploader_OnProgress, token);

                // A missing status, an unsuccessful status or a missing value all fail the upload.
                // The code is UnknownError only when the status itself is missing.
                if (uploadTuple.Key == null || !uploadTuple.Key.Success || uploadTuple.Value == null)
                {
                    SetLastError(uploadTuple.Key == null ? ApiStatus.Error.UnknownError : uploadTuple.Key.ErrorCode, kSubErrorGfycatUpload);
                    return false;
                }

                // Name of the uploaded gfy; it is used for the metadata update, polling and the
                // final URL.
                gfyname = uploadTuple.Value.gfyname;

                // Share media
                try
                {
                    // Metadata is applied to the already uploaded gfy, so a failure here leaves
                    // the upload in place but fails the share with "gfycat_share".
                    var result = await _gfycatApi.UpdateMediaMetadata(ShareParams.ApiParams, gfyname);
                    if (!result.Key.Success)
                    {
                        SetLastError(result.Key.ErrorCode, kSubErrorGfycatShare);
                        return false;
                    }
                }
                catch (Exception err)
                {
                    throw err;
                }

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
                // Every exception, cancellation included, is logged and turned into a false result
                // with UnknownError.
                _logger.LogError("Failed to share video - {0}", err.ToString());

                SetLastError(ApiStatus.Error.UnknownError);
                return false;
            }
        }
    }
}
