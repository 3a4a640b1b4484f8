/*
 * Outcome of a share: the API status plus the resulting URL, which may be null.
 */
namespace Ixnevia.Social.Common.Share
{
    public class ShareResult
    {
        public ShareResult(ApiStatus status, string url = null)
        {
            Status = status;
            Url = url;
        }

        public ApiStatus Status { get; set; }
        public string Url { get; set; }
    }
}
