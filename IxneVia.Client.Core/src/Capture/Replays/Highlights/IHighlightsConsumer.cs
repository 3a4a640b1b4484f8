/*
 * Contract for a highlights consumer, covering its id and replay controller, naming of highlight
 * files, and event and session-end notices.
 */
using IxneVia.Client.Core.ODKv2;
using Ixnevia.ODK.Common.ODKv2API;
using Ixnevia.ODK.Common.ODKv2API.Streaming;

namespace IxneVia.Client.Core.Capture.Replays.Highlights
{
    public interface IHighlightsConsumer
    {
        string ID { get; }
        Controller ReplayController { get; }
        /// <summary>
        /// The bool result comes with out paths and an id; error and errorCode are ref, so callers
        /// must assign them before the call.
        /// </summary>
        bool GenerateHighlightFileName(out string filePath, out string thumbnailFolder, out string replayId,
            ref string error, ref CaptureErrorCode? errorCode);
        
        void NotifyReplayHighlightEvent(ReplayData replayData, object eventInfo);
        void SessionEnded();
    }
}
