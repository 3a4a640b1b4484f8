/*
 * Shares a video asset to Gfycat: after the base handler's own Perform, it uploads the asset in
 * chunks to get a media URL, asks the video page API to create a gfy from that URL, polls until
 * the gfy is ready, and then records its URL. Each failing step sets an error on the handler and
 * returns false. Any exception is logged and reported as an unknown error. The media URL is kept
 * on the instance, so a later Perform on the same handler skips the upload once one has succeeded.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IxneVia.Client.BL.GfycatAdapters.Api;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.BL.SocialAdapters.Common.Metadata.Url;
using IxneVia.Client.BL.SocialAdapters.Common.Share;
using IxneVia.Client.BL.SocialAdapters.Common.VideoPage;
using IxneVia.Client.BL.Utils.Upload;

namespace IxneVia.Client.BL.GfycatAdapters.ShareHandlers
{
    public sealed class GfycatShareHandlerIxneviaPage : GfycatShareHandlerBase
    {
        private const string kChunkedUploaderProvider = "gfycat";
        private const string kSubErrorGfycatShare = "gfycat_outplayed_share";
        /// <summary>
        /// Result of the chunked upload, reused across calls; it stays null or empty until an
        /// upload returns a URL.
        /// </summary>
        private string _mediaUrl;

        public GfycatShareHandlerIxneviaPage(GfycatApi gfycatApi, GfycatShareParams shareParams) : base(gfycatApi, shareParams)
        {
          
        }

        public override async Task<bool> Perform()
        {
            await base.Perform();
            var shareParams = _shareParams;
            try
            {
                if (string.IsNullOrEmpty(this._mediaUrl))
                {
                    // The chunk size of 1048576 bytes is 1 MiB, so a 5 MiB asset is sent in five
                    // chunks.
                    this._mediaUrl =
                        await
                            new ChunkedUploader(
                                new ChunkedUploader.Parameters(GfycatShareHandlerIxneviaPage.kChunkedUploaderProvider,
                                    shareParams.Asset, "owclient", 1048576u)).UploadFileAsync();

                    if (string.IsNullOrEmpty(this._mediaUrl))
                    {
                        SetLastError(ApiStatus.Error.ChunkedUploader, "");
                        return false;
                    }
                }

                // The returned gfy name is the key for both polling and the stored URL; an empty
                // name means creation failed.
                var gfyname = await VideoPageApi.GfycatShare(new GfycatCreateParams(shareParams.ApiParams, _mediaUrl));
                if (string.IsNullOrEmpty(gfyname))
                {
                    SetLastError(ApiStatus.Error.NetworkError, kSubErrorGfycatShare);
                    return false;
                }

                // The URL is recorded only after polling confirms the gfy, so a failed poll leaves
                // no success URL from this call.
                if (!await PollGfycatStatusAsync(gfyname))
                {
                    SetLastError(ApiStatus.Error.NetworkError, kSubErrorGfycatPolling);
                    return false;
                }

                SetLastSuccessfulGfycatUrl(gfyname);
                return true;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to share video", e);
                SetLastError(ApiStatus.Error.UnknownError,"");
                return false;
            }
        }
    }
}
