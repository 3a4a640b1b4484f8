/*
 * Declares callbacks that push capture and replay outcomes to an extension, one method per kind of
 * outcome, each with its own event-args type.
 */
using Ixnevia.ODK.Common;
using Ixnevia.ODK.Common.ODKv2API;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using Newtonsoft.Json;
using IxneVia.Client.Core.Capture.Replays.Highlights;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// Receives capture errors, warnings, stops and replay highlights for an extension.
    /// </summary>
    public interface IExtensionReplaysObserver
    {
        void OnCaptureError(CaptureErrorEventArgs args);
        void OnCaptureStopped(CaptureStoppedEventArgs args);
        void OnCaptureWarning(CaptureWarningEventArgs args);
        /// <summary>
        /// Highlights arrive through the same observer as capture status, so one implementation
        /// sees both.
        /// </summary>
        void OnReplayHighlight(ReplayHighlightEventArgs args);
    }
}
