/*
 * Uploads a video to the signed-in user's Gfycat page in three steps: create a gfy from ApiParams,
 * upload the asset to it, then poll until processing completes. Each failing step records an error
 * code and a sub-error, which feed the failure analytics. On retries the handler first confirms
 * that the same user is still logged in.
 */
using System;
using System.Threading.Tasks;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.BL.SocialAdapters.Common.Share;
using IxneVia.Client.BL.SocialAdapters.Common.VideoPage;
using IxneVia.Client.BL.GfycatAdapters.Api;

namespace IxneVia.Client.BL.GfycatAdapters.ShareHandlers
{
    public sealed class GfycatShareHandlerUserPage : GfycatShareHandlerBase
    {
        private const string kSubErrorNewGfycat = "gfycat_new";
        private const string kSubErrorGfycatUpload = "gfycat_upload";

        private GfycatUser _userInfo;

        public GfycatShareHandlerUserPage(GfycatApi gfycatApi, GfycatShareParams shareParams, GfycatUser userInfo)
            : base(gfycatApi, shareParams)
        {
            _userInfo = userInfo;
        }

        /// <summary>
        /// On success LastError is Ok and the URL is built from the gfyname. Any polling failure,
        /// including a timeout or a server error, is recorded as NetworkError with the polling
        /// sub-error.
        /// </summary>
        public async override Task<bool> Perform()
        {
            await base.Perform();

            if (!await CheckSameUser())
            {
                _logger.LogError("Different Gfycat user is logged in, canceling retry");
                SetLastError(ApiStatus.Error.InconsistentUser, "");
                return false;
            }

            SetLastError(ApiStatus.Error.Ok, "");

            var shareParams = _shareParams;
            var gfycat = await _gfycatApi.NewGfycatAsync(shareParams.ApiParams);
            if (gfycat.Value == null)
            {
                SetLastError(gfycat.Key.ErrorCode, kSubErrorNewGfycat);
                return false;
            }

            var upload = await _gfycatApi.UploadGfycatAsync(shareParams.Asset, gfycat.Value);
            if (!upload.Success)
            {
                SetLastError(upload.ErrorCode, kSubErrorGfycatUpload);
                return false;
            }

            if (!await PollGfycatStatusAsync(gfycat.Value.Gfyname))
            {
                SetLastError(ApiStatus.Error.NetworkError, kSubErrorGfycatPolling);
                return false;
            }

            SetLastSuccessfulGfycatUrl(gfycat.Value.Gfyname);
            return true;
        }

        /// <summary>
        /// The first try is accepted without a check. Later tries fetch the user info again and
        /// require CompareTo on the canonical usernames to return 0. Missing user info counts as a
        /// different user.
        /// </summary>
        private async Task<bool> CheckSameUser()
        {
            if (_firstTry)
            {
                return true;
            }

            var userInfo = await _gfycatApi.GetUserInfoAsync();
            if (userInfo.Value == null)
            {
                return false;
            }

            return userInfo.Value.CanonicalUsername.CompareTo(_userInfo.CanonicalUsername) == 0;
        }
    }
}
