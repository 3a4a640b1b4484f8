/*
 * Extends ApiStatus with a YouTube-specific error code. One factory overload takes the generic
 * error code and the other takes the YouTube code.
 */
using IxneVia.Client.BL.AccountServices;
using IxneVia.Client.BL.SocialAdapters.Common;

namespace IxneVia.Client.BL.YouTubeAdapters.Api
{
    public class YouTubeApiStatus : ApiStatus
    {
        public enum YouTubeErrorCodes
        {
            Ok = 0,
            GeneralError,
            NoChannels,
            QuotaLimitReached
        }
        public YouTubeErrorCodes YouTubeErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// This overload always sets the YouTube code to GeneralError, whatever the success flag,
        /// so callers must read ErrorCode for the detail.
        /// </summary>
        internal static YouTubeApiStatus Create(bool success = true, ApiStatus.Error errorCode = ApiStatus.Error.Ok)
        {
            return new YouTubeApiStatus()
            {
                YouTubeErrorCode = YouTubeErrorCodes.GeneralError,
                ErrorCode = errorCode,
                Success = success
            };
        }
      
        /// <summary>
        /// This overload always fixes ErrorCode at Ok and carries the failure in YouTubeErrorCode,
        /// as the QuotaLimitReached result does.
        /// </summary>
        internal static YouTubeApiStatus Create(bool success = true, YouTubeErrorCodes youTubeErrorCode = YouTubeErrorCodes.Ok)
        {
            return new YouTubeApiStatus()
            {
                ErrorCode = ApiStatus.Error.Ok,
                Success = success,
                YouTubeErrorCode = youTubeErrorCode
            };
        }
    }
}
