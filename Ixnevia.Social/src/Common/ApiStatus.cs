/*
 * Pairs a success flag with an error code, so that calls can report their outcome alongside a
 * result. Create builds one and defaults to success with Ok.
 */
namespace Ixnevia.Social.Common
{
    public class ApiStatus
    {
        public enum Error
        {
            /// <summary>
            /// Ok is pinned to zero, so a default ErrorCode reads as Ok; the other members take
            /// successive values in declaration order, so inserting one renumbers those after it.
            /// </summary>
            Ok = 0,
            Disconnected,
            NetworkError,
            InternalServerError,
            NotFound,
            BadRequest,
            MissingFile,
            UnsupportedFile,
            ExceedsMaxSize,
            VideoExceedsMaxDuration,
            Forbidden,
            InvalidShareParams,
            ChunkedUploader,
            GenerateShareUrl,
            FailedToTrimVideo,
            FailedToDownscaleVideo,
            ResumeIncomplete,
            ResumeProgress,
            ServiceDisabled,
            QuotaReached,
            RateLimit,
            ResponseParseFailure,
            InconsistentUser,
            CancelledOperation,
            UnsupportedVideoEncoding,
            NoChannelsFound,
            UnknownError
        }

        public bool Success { get; set; }

        public Error ErrorCode { get; set; }

        internal static ApiStatus Create(bool success = true, Error errorCode = Error.Ok)
        {
            return new ApiStatus { Success = success, ErrorCode = errorCode };
        }
    }
}
