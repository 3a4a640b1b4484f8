/*
 * Base for one share attempt, tracking retries, the last error and progress. Each Perform call
 * goes through IncreaseRetryCounter, so the first attempt is free and later ones count toward
 * kMaxShareRetries. Progress reports are forwarded through the OnProgress event.
 */
using System.Threading;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.BL.Interfaces.EventArgs.Social;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Social.Common.Share
{
    public abstract class ShareHandlerBase
    {
        protected const int kMaxShareRetries = 5;
        protected static readonly ILogger _logger = LogHelper.GetLogger();

        protected int _retryCount;
        protected bool _firstTry;
        protected ShareMediaType _mediaType;
        protected CommonShareParams _shareParams;

        public event System.Action<ShareState, int> OnProgress;
        
        public ShareHandlerBase()
        {
            _retryCount = 0;
            _firstTry = true;
            // Starts with no error, so ShareServiceBase.ShareRetry retries immediately unless a
            // later error is set to Disconnected.
            LastError = ApiStatus.Error.Ok;
        }

        public ShareMediaType MediaType => _mediaType;
        public CommonShareParams ShareParams => _shareParams;
        public ApiStatus.Error LastError { get; private set; }
        public string LastSubError { get; private set; }
        public void SetLastError(ApiStatus.Error errorCode, string subError = "")
        {
            LastError = errorCode;
            LastSubError = subError;
        }

        public virtual Task<bool> Perform(CancellationToken? token = null)
        {
            IncreaseRetryCounter();
            return Task.FromResult(true);
        }

        public bool ReachedMaxRetries => _retryCount >= kMaxShareRetries;

        /// <summary>
        /// Trace: calls 1 to 6 leave _retryCount at 0, 1, 2, 3, 4 and 5, so ReachedMaxRetries
        /// becomes true after the sixth call, five retries beyond the first try.
        /// </summary>
        protected void IncreaseRetryCounter()
        {
            if (_firstTry)
            {
                _firstTry = false;
                return;
            }

            _retryCount++;
        }

        /// <summary>
        /// Upload progress always reports the UploadingAsset state.
        /// </summary>
        protected void Uploader_OnProgress(int progress)
        {
            InvokeOnProgress(ShareState.UploadingAsset, progress);
        }

        protected void InvokeOnProgress(ShareState state, int progress)
        {
            OnProgress?.Invoke(state, progress);
        }
    }
}
