/*
 * Callbacks an extension streaming observer gets over a stream's life: start, warnings, errors,
 * source image changes, video splits and stop.
 */
using Microsoft.Win32.SafeHandles;
using Ixnevia.ODK.Common;
using Ixnevia.ODK.Common.ODKv2API;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.ODKv2
{
    interface IExtensionStreamingObserver
    {
        void OnStreamingWarning(StreamingErrorEventArgs args);
        void OnStreamingError(StreamingErrorEventArgs args);
        void OnStreamingStarted(StreamingEventArgs args);
        /// <summary>
        /// The stop and split callbacks also take an untyped info object alongside their event
        /// arguments.
        /// </summary>
        void OnStreamingStopped(StreamingStopedEventArgs args, object info);
        void OnStreamingSourceImageChanged(StreamingSourceImageChangedEventArgs args);
        void OnVideoSpilt(StreamingVideoSplitEventArgs args, object info);
    }
}
