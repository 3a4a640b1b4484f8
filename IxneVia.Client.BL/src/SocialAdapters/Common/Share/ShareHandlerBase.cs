/*
 * Base class for share handlers, tracking the last error with an optional sub-error, the media
 * type, and a retry count capped by kMaxShareRetries. The success context classes carry a game id
 * and a URI, and the generic form adds a typed payload.
 */
using System;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.SocialAdapters.Common.Share
{
    public class SocialShareSuccessContextBase
    {
        public SocialShareSuccessContextBase(CommonParams commonParams)
        {
            Params = commonParams;
        }

        public CommonParams Params { get; private set; }

        public class CommonParams
        {
            public int? GameClassId { get; set; }
            public Uri Uri { get; set; }
        }
    }

    public class SocialShareSuccessContext<T> : SocialShareSuccessContextBase
    {
        public SocialShareSuccessContext(CommonParams commonParams, T shareParams)
            : base(commonParams)
        {
            ShareParams = shareParams;
        }

        public T ShareParams { get; private set; }
    }


    public abstract class ShareHandlerBase
    {
        protected static readonly ILogger _logger = LogHelper.GetLogger(enableNetLogging: false);

        protected ShareMediaType _mediaType;

        protected const int kMaxShareRetries = 5;
        protected int _retryCount;
        /// <summary>
        /// Lets the first call of IncreaseRetryCounter pass without counting, so only retries are
        /// counted.
        /// </summary>
        protected bool _firstTry;

        public ShareHandlerBase()
        {
            _retryCount = 0;
            _firstTry = true;
            LastError = ApiStatus.Error.Ok;
        }

        /// <summary>
        /// Exposes _mediaType, which the base class itself does not assign.
        /// </summary>
        public ShareMediaType MediaType
        {
            get
            {
                return _mediaType;
            }
        }

        public ApiStatus.Error LastError { get; private set; }
        /// <summary>
        /// Null until SetLastError is first called; after that it is an empty string whenever no
        /// sub-error is given.
        /// </summary>
        public string LastSubError { get; private set; }

        public void SetLastError(ApiStatus.Error errorCode, string subError = "")
        {
            LastError = errorCode;
            LastSubError = subError;
        }

        /// <summary>
        /// Counts the attempt and reports success.
        /// </summary>
        public virtual Task<bool> Perform()
        {
            IncreaseRetryCounter();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Becomes true after six counted calls: the first call only clears _firstTry, and calls
        /// two to six raise the count from 1 to 5.
        /// </summary>
        public bool ReachedMaxRetries { get { return _retryCount >= kMaxShareRetries; } }

        protected void IncreaseRetryCounter()
        {
            if (_firstTry)
            {
                _firstTry = false;
            }
            else
            {
                _retryCount++;
            }
        }
    }
}
