/*
 * Holds how many bytes of a resumable upload were already sent and how many seconds to wait before
 * resuming.
 */
namespace Ixnevia.Social.YouTube.Api
{
    public class ResumeUploadParams
    {
        public int SecondsToWait { get; set; }
        public long BytesTransferred { get; set; }

        public ResumeUploadParams(long bytesAlreadyTrasnferred, int secondsToWait)
        {
            BytesTransferred = bytesAlreadyTrasnferred;
            SecondsToWait = secondsToWait;
        }
    }
}
