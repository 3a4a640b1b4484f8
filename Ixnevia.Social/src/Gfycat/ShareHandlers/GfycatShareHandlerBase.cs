/*
 * Shared base for the Gfycat share handlers. It holds the API client and the share params. After
 * each subclass's upload, PollGfycatStatusAsync repeatedly asks Gfycat for the gfy's status until
 * it is complete, fails or takes too long. SetLastSuccessfulGfycatUrl then turns the gfy name into
 * the public URL that the service reports. Network errors during polling are retried with a longer
 * delay; any other API error, an empty status or an error status ends polling at once.
 */
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Share;
using Ixnevia.Social.Gfycat.Api;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Ixnevia.Social.Gfycat.ShareHandlers
{
    public abstract class GfycatShareHandlerBase : ShareHandlerBase
    {
        protected GfycatApi _gfycatApi;

        /// <summary>
        /// Normal wait between status checks; 5000 ms follows a network error instead.
        /// </summary>
        private const int kGfyStatusPollingPeriod = 1000; // ms
        private const int kGfyStatusPollingPeriodNetworkError = 5000; // ms
        /// <summary>
        /// Overall polling limit of 300000 ms (5 minutes), measured from the start of the poll and
        /// including the delays.
        /// </summary>
        private const int kMaxGfyStatusPollingPeriod = 300 * 1000; // ms
        /// <summary>
        /// Reset at the start of every PollGfycatStatusAsync call, so each poll gets its own
        /// network-error allowance.
        /// </summary>
        private int _networkErrorRetries;
        private const int kMaxNetworkErrorRetries = 10;
        
        /// <summary>
        /// Public gfy URL; the gfy name fills {0}.
        /// </summary>
        private const string kGfycatVideoUrlFormat = "https://gfycat.com/{0}";
        /// <summary>
        /// Sub-error recorded by the subclasses when polling fails for any reason, including a
        /// timeout or a server error.
        /// </summary>
        public static readonly string kSubErrorGfycatPolling = "gfycat_polling";

        public GfycatShareHandlerBase(GfycatApi gfycatApi, GfycatShareParams shareParams)
        {
            _gfycatApi = gfycatApi;
            _shareParams = shareParams;
        }

        public GfycatShareParams ShareParams => _shareParams as GfycatShareParams;

        public Uri LastSuccessfulGfycatUrl { get; protected set; }

        /// <summary>
        /// Returns true only when a status reports Complete(). It loops while elapsed time is under
        /// 300 s, so a gfy that stays in progress is polled about once per second before timing
        /// out. A response slower than the limit is still awaited before the loop checks the time
        /// again.
        /// </summary>
        protected async Task<bool> PollGfycatStatusAsync(string gfyname)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            _networkErrorRetries = 0;

            while (stopWatch.ElapsedMilliseconds < kMaxGfyStatusPollingPeriod)
            {
                var statusResult = await _gfycatApi.GetGfyStatus(gfyname);
                // API call failed. Only a network error may be retried; see HandleStatusError.
                if (!statusResult.Key.Success)
                {
                    if (!HandleStatusError(statusResult.Key.ErrorCode, gfyname))
                        return false;

                    // Waits 5000 ms instead of the normal 1000 ms after a network error.
                    await Task.Delay(kGfyStatusPollingPeriodNetworkError);
                    continue;
                }

                // A null status or an error status is final, even when the API call itself
                // succeeded.
                if (HandleGfycatError(statusResult.Value, gfyname))
                    return false;

                if (statusResult.Value.Complete()) {
                    return true;
                }

                // Awaits each 1000 ms wait rather than holding the thread.
                await Task.Delay(kGfyStatusPollingPeriod);
            }

            _logger.LogError("Gfycat share error for " + gfyname + ": polling timeout");
            return false;
        }

        /// <summary>
        /// Clears the URL before building it, so a bad gfy name leaves LastSuccessfulGfycatUrl null
        /// instead of keeping an earlier share's URL.
        /// </summary>
        protected void SetLastSuccessfulGfycatUrl(string gfyname)
        {
            string urlString = string.Format(kGfycatVideoUrlFormat, gfyname);
            LastSuccessfulGfycatUrl = null;
            try
            {
                LastSuccessfulGfycatUrl = new Uri(urlString);
            }
            catch (Exception err)
            {
                _logger.LogErrorEx("Failed to create a url for the shared media", err);
            }
        }

        /// <returns> Returns true if we can retry </returns>
        private bool HandleStatusError(ApiStatus.Error errorCode, string gfyname)
        {
            // Any non-network error code is final.
            if (errorCode != ApiStatus.Error.NetworkError)
            {
                _logger.LogError("Gfycat share error for {0}: {1}", gfyname, errorCode.ToString());
                return false;
            }

            // The 10th network error stops polling: counts 1 to 9 are below 10 and retried, so at
            // most 9 retries with 5 s waits.
            _networkErrorRetries++;
            if (_networkErrorRetries >= kMaxNetworkErrorRetries)
                return false;

            return true;
        }

        /// <summary>
        /// Returns true when polling must stop, the opposite sense to HandleStatusError's return
        /// value.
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
