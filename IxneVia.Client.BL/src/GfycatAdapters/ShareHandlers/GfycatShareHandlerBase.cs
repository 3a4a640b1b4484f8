/*
 * Shared base for Gfycat share handlers. It holds the API and the share params, polls a gfy's
 * processing status until it completes, fails or times out, and builds the public URL of a
 * finished gfy. Subclasses call PollGfycatStatusAsync after uploading and
 * SetLastSuccessfulGfycatUrl on success. The service reads LastSuccessfulGfycatUrl to decide
 * whether to report success.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.BL.SocialAdapters.Common.Share;
using IxneVia.Client.BL.SocialAdapters.Common.VideoPage;
using IxneVia.Client.BL.GfycatAdapters.Api;

namespace IxneVia.Client.BL.GfycatAdapters.ShareHandlers
{
    public abstract class GfycatShareHandlerBase : ShareHandlerBase
    {
        private const int kGfyStatusPollingPeriod = 1000;
        private const int kGfyStatusPollingPeriodNetworkError = 5000;
        /// <summary>
        /// The elapsed time is checked before each request, so the last request may end slightly
        /// after 120 s.
        /// </summary>
        private const int kMaxGfyStatusPollingPeriod = 120000;
        /// <summary>
        /// The 10th network error in one poll ends it, after nine 5 s waits, or 45 s.
        /// </summary>
        private const int kMaxNetworkErrorRetries = 10;
        
        private const string kGfycatVideoUrlFormat = "https://gfycat.com/{0}";

        public static readonly string kSubErrorGfycatPolling = "gfycat_polling";

        protected GfycatApi _gfycatApi;
        protected GfycatShareParams _shareParams;
        /// <summary>
        /// Reset at the start of each poll but not after a successful response, so it counts every
        /// network error within one poll, not only consecutive ones.
        /// </summary>
        private int _networkErrorRetries;

        public GfycatShareHandlerBase(GfycatApi gfycatApi, GfycatShareParams shareParams)
        {
            _gfycatApi = gfycatApi;
            _shareParams = shareParams;
        }

        public GfycatShareParams ShareParams
        {
            get { return _shareParams; }
        }

        public Uri LastSuccessfulGfycatUrl { get; protected set; }

        /// <summary>
        /// Returns true only when the status reports Complete. Request failures go to
        /// HandleStatusError, and server errors or empty responses go to HandleGfycatError. Either
        /// can end the poll with false, and so does the timeout.
        /// </summary>
        protected async Task<bool> PollGfycatStatusAsync(string gfyname)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            _networkErrorRetries = 0;

            while (stopWatch.ElapsedMilliseconds < kMaxGfyStatusPollingPeriod)
            {
                var status = await _gfycatApi.GetGfyStatus(gfyname);

                if (!status.Key.Success)
                {
                    if (!HandleStatusError(status.Key.ErrorCode, gfyname))
                    {
                        return false;
                    }

                    // Waits 5 s instead of the normal 1 s delay after a network error.
                    await Task.Delay(kGfyStatusPollingPeriodNetworkError);
                    continue;
                }

                if (HandleGfycatError(status.Value, gfyname))
                {
                    return false;
                }

                if (status.Value.Complete())
                {
                    return true;
                }

                // Awaits rather than blocking the current thread.
                await Task.Delay(kGfyStatusPollingPeriod);
            }

            _logger.LogError("Gfycat share error for {0}: {1}", gfyname, "polling timeout");
            return false;
        }

        /// <summary>
        /// Clears the URL first, so a URI that fails to parse leaves no stale value from an earlier
        /// attempt. The service then logs a missing URL instead of reporting success.
        /// </summary>
        protected void SetLastSuccessfulGfycatUrl(string gfyname)
        {
            string url = String.Format(kGfycatVideoUrlFormat, gfyname);

            LastSuccessfulGfycatUrl = null;
            try
            {
                LastSuccessfulGfycatUrl = new Uri(url);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to create a url for the shared media", e);
            }
        }

        /// <summary>
        /// Returns true to keep polling. Only NetworkError qualifies, and only until the counter
        /// reaches kMaxNetworkErrorRetries; any other error code is logged and stops the poll.
        /// </summary>
        private bool HandleStatusError(ApiStatus.Error errorCode, string gfyname)
        {
            // no net?
            if (errorCode != ApiStatus.Error.NetworkError)
            {
                _logger.LogError("Gfycat share error for {0}: {1}", gfyname, errorCode.ToString());
                return false;
            }
            
            _networkErrorRetries++;

            if (_networkErrorRetries >= kMaxNetworkErrorRetries)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works in the opposite sense to HandleStatusError: returns true to stop polling, for a
        /// null status or one that HasError.
        /// </summary>
        private bool HandleGfycatError(GfycatStatus status, string gfyname)
        {
            if (status == null)
            {
                _logger.LogError("Gfycat share error for {0}: {1}", gfyname, "empty response from server");
                return true;
            }

            if (status.HasError())
            {
                _logger.LogError("Gfycat share error for {0}: {1}", gfyname, status.Error.Description);
                return true;
            }

            return false;
        }
    }
}
