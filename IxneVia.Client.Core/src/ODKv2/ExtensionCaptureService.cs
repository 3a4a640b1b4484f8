/*
 * Keeps one streaming object and one replay controller for each extension web app, keyed by the
 * app's UID. Each is created on first request and disposed when the extension manager reports that
 * app closed. Both dictionaries share a single lock, so creation and removal never interleave.
 * GetActiveStreams reports the data of extensions with active streaming, or the recorder extension
 * when none are streaming and the recorder is engaged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixnevia.Extensions;
using IxneVia.Client.Core.Capture.Replays;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.ODKv2
{
    internal static class ExtensionCaptureService
    {
        private static readonly ILogger _logger;
        private static object _sync;
        private static Dictionary<string, ExtensionStreaming> _streamingPerExtension;
        private static Dictionary<string, Controller> _extensionReplayControllers;

        static ExtensionCaptureService()
        {
            _logger = LogHelper.GetLogger(false);
            _sync = new object();

            // Errors here are logged, not rethrown, because a static constructor that throws would
            // make every later use of the class fail with a type-initialization error.
            try
            {
                _streamingPerExtension = new Dictionary<string, ExtensionStreaming>();
                _extensionReplayControllers = new Dictionary<string, Controller>();
                // This subscription is what drives cleanup; without it, closed apps would keep
                // their entries and undisposed objects.
                AppCenter.Instance.ExtensionManager.WebAppClosed += ExtensionManager_WebAppClosed;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("extension streaming service error", ex);
            }
        }

        public static ExtensionStreaming GetExtensionStreamingObject(ExtensionWebApp extension)
        {
            // This is null only if the static constructor failed before the dictionary was
            // created, and callers then get null.
            if (_streamingPerExtension == null)
                return null;

            lock (_sync)
            {
                ExtensionStreaming streaming = null;

                // Get-or-create: the first call for a UID builds the object, and every later call
                // for that UID returns the same instance until the app closes.
                if (_streamingPerExtension.TryGetValue(extension.UID, out streaming))
                    return streaming;

                streaming = new ExtensionStreaming(extension);
                _streamingPerExtension.Add(extension.UID, streaming);
                return streaming;
            }
        }

        public static Controller GetExtensionReplayController(ExtensionWebApp extension)
        {
            if (_extensionReplayControllers == null)
                return null;

            lock (_sync)
            {
                Controller replayController = null;

                if (_extensionReplayControllers.TryGetValue(extension.UID, out replayController))
                    return replayController;

                replayController = new Controller(extension.ExtensionData.Name, extension.UID);
                _extensionReplayControllers.Add(extension.UID, replayController);
                return replayController;
            }
        }

        public static IExtensionData[] GetActiveStreams()
        {
            List<IExtensionData> activeStreams;
            // Only the query runs under the lock, so the resulting list is a snapshot that later
            // changes do not affect.
            lock (_sync)
                activeStreams = _streamingPerExtension?
                        .Values
                        ?.Where(e => e.Extension?.HasActiveStreaming() ?? false)
                        ?.Select(e => e.Extension.Data)
                        ?.ToList();

            // For example, zero streaming extensions plus an engaged recorder gives a one-element
            // array holding the recorder's data.
            if (activeStreams.Count() == 0 && IsRecordingAppIsOn(out var data))
                activeStreams.Add(data);

            return activeStreams?.ToArray();

        }

        static void ExtensionManager_WebAppClosed(object sender, ExtensionWebAppClosedEventArgs e)
        {
            // Each removal catches and logs its own errors, so a failure on the streaming object
            // does not stop the controller from being removed.
            RemoveExtensionStreaming(e.UID);
            RemoveReplayController(e.UID);
        }

        private static void RemoveReplayController(string uid)
        {
            try
            {
                if (_extensionReplayControllers == null)
                    return;

                lock (_sync)
                {
                    Controller replayController = null;

                    if (_extensionReplayControllers.TryGetValue(uid, out replayController) == false)
                        return;

                    // Dispose runs before Remove, so if Dispose throws, the entry stays in the
                    // dictionary and only the log records the error.
                    replayController.Dispose();
                    _extensionReplayControllers.Remove(uid);
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Remove extension '" + uid + "' replay controller error", ex);
            }
        }

        private static void RemoveExtensionStreaming(string uid)
        {
            try
            {
                if (_streamingPerExtension == null)
                    return;

                lock (_sync)
                {
                    ExtensionStreaming streaming = null;

                    if (_streamingPerExtension.TryGetValue(uid, out streaming) == false)
                        return;

                    streaming.Dispose();
                    _streamingPerExtension.Remove(uid);
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Remove extension '" + uid + "' streaming object error", ex);
            }
        }

        private static bool IsRecordingAppIsOn(out IExtensionData videoRecorder)
        {
            videoRecorder = null;

            try
            {
                // This returns early when the recorder is not engaged, so the extension lookup
                // happens only while recording.
                if (BL.LoginSession.Instance.MediaManager.RecorderObj.IsRecorderEngaged == false)
                    return false;

                videoRecorder = BL.LoginSession.Instance.ExtensionDataManager.GetExtension("lnhebboianabbebhnpoodokcdcnmikacoeijpjfe");
                // This is true only when the lookup returned data that reports as installed; a
                // null result, or any exception swallowed below, yields false.
                return videoRecorder?.IsInstalled == true;
            }
            catch
            { }

            return false;
        }
    }
}
