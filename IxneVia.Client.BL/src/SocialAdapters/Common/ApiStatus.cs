/*
 * Outcome of an API call: a success flag plus an error code that says which failure happened.
 */
namespace IxneVia.Client.BL.SocialAdapters.Common
{
	public class ApiStatus
	{
		/// <summary>
		/// Explicit values keep each code's number fixed if entries are added or reordered.
		/// </summary>
		public enum Error : int
		{
			Ok = 0,
			Disconnected = 1,
			NetworkError = 2,
			InternalServerError = 3,
			NotFound = 4,
			MissingFile = 5,
			UnsupportedFile = 6,
			ExceedsMaxSize = 7,
			VideoExceedsMaxDuration = 8,
			Forbidden = 9,
			InvalidShareParams = 10,
			ChunkedUploader = 11,
			GenerateShareUrl = 12,
			FailedToTrimVideo = 13,
			FailedToDownscaleVideo = 14,
			ResumeIncomplete = 15,
			ServiceDisabled = 16,
			QuotaReached = 17,
			RateLimit = 18,
			ResponseParseFailure = 19,
			InconsistentUser = 20,
			UnknownError = 21
		}

		public bool Success { get; set; }
		public Error ErrorCode { get; set; }

		/// <summary>
		/// With no arguments this gives a success with Ok; failure paths pass false and a specific
		/// code.
		/// </summary>
		internal static ApiStatus Create(bool success = true, Error errorCode = Error.Ok)
		{
			return new ApiStatus()
			{
				Success = success,
				ErrorCode = errorCode
			};
		}
	}
}
