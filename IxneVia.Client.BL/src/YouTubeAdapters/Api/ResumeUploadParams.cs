/*
 * Holds two values set together by the constructor, a count of bytes already transferred and a
 * number of seconds to wait, and both stay settable afterwards.
 */
namespace IxneVia.Client.BL.YouTubeAdapters.Api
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
