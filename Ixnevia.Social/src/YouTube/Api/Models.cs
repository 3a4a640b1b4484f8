/*
 * Holds the status type that the YouTube API returns and the channel shape read from the items
 * array of the channels endpoint. YouTubeApiStatus carries the shared ApiStatus fields plus a
 * YouTube-specific code, and YouTubeChannel with its nested eStatus maps JSON fields by their
 * JsonProperty names.
 */
using Newtonsoft.Json;

namespace Ixnevia.Social.YouTube.Api
{
    public class YouTubeApiStatus : Ixnevia.Social.Common.ApiStatus
    {
        public enum YouTubeErrorCodes
        {
            Ok,
            GeneralError,
            NoChannels,
            QuotaLimitReached
        }

        public YouTubeErrorCodes YouTubeErrorCode { get; set; }

        internal static YouTubeApiStatus Create(bool success = true, Error errorCode = Error.Ok)
        {
            return new YouTubeApiStatus()
            {
                YouTubeErrorCode = YouTubeErrorCodes.GeneralError,
                ErrorCode = errorCode,
                Success = success
            };
        }

        /// <summary>
        /// Sets ErrorCode to Ok even when success is false, so a failure built here is told apart
        /// only by Success and YouTubeErrorCode, as with QuotaLimitReached.
        /// </summary>
        internal static YouTubeApiStatus Create(bool success = true, YouTubeErrorCodes youTubeErrorCode = YouTubeErrorCodes.Ok)
        {
            return new YouTubeApiStatus()
            {
                ErrorCode = Error.Ok,
                Success = success,
                YouTubeErrorCode = youTubeErrorCode
            };
        }
    }

    public class YouTubeChannel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("status")]
        public eStatus Status { get; set; }

        public class eStatus
        {
            [JsonProperty("privacyStatus")]
            public Privacy PrivacyStatus { get; set; }

            [JsonProperty("isLinked")]
            public bool Linked { get; set; }
        }
    }
}
