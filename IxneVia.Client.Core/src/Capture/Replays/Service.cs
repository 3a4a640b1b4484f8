using System;
using System.Collections.Generic;
using IxneVia.Client.BL;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers;
using Ixnevia.ODK.Common.ODKv2API.Streaming;

namespace IxneVia.Client.Core.Capture.Replays
{
    /// <summary>
    /// The replay service: one replay stream of the overlay engine (a rolling buffer of the game's
    /// video), shared by every app's Controller that turned replays on. It starts with the first
    /// controller and stops with the last. Replays are cut from it into the controller's session
    /// folder, one at a time per controller.
    /// </summary>
    public sealed class Service
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private static readonly Lazy<Service> s_Instance = new Lazy<Service>(() => new Service());

        private readonly object _sync = new object();
        private readonly HashSet<Controller> _controllers = new HashSet<Controller>();
        /// <summary>The replay each controller is cutting now.</summary>
        private readonly Dictionary<Controller, ReplayData> _captures = new Dictionary<Controller, ReplayData>();
        private bool _overlayEventsHooked;

        public static Service Instance => s_Instance.Value;

        private Service()
        {
        }

        /// <summary>The engine's id of the replay stream; -1 while none runs.</summary>
        public int ReplayStreamId { get; private set; } = -1;

        public bool IsRunning
        {
            get { lock (_sync) return _controllers.Count > 0; }
        }

        public bool IsControllerRunning(Controller controller)
        {
            lock (_sync) return _controllers.Contains(controller);
        }

        /// <summary>
        /// Starts the replay stream from the app's settings, or joins the one running (whose
        /// settings then stay). nativeParams gets the engine's options built from the settings.
        /// </summary>
        public void TurnOn(Controller controller, ODKv2API.ReplaysSettings setting, Controller.CallbackResult callback, out StreamParams nativeParams)
        {
            nativeParams = new StreamParams();
            string error;
            try
            {
                if (!CreateStreamParams(setting.settings, out nativeParams, out error))
                {
                    callback(false, new Controller.ReplayCallbackData { Error = error, ErrorCode = CaptureErrorCode.GeneralOptionError });
                    return;
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("invalid replay settings of " + controller.AppName, ex);
                callback(false, new Controller.ReplayCallbackData { Error = "invalid settings: " + ex.Message, ErrorCode = CaptureErrorCode.GeneralOptionError });
                return;
            }

            lock (_sync)
            {
                if (_controllers.Count == 0 && !StartStream(nativeParams))
                {
                    callback(false, new Controller.ReplayCallbackData { Error = "replay capture did not start", ErrorCode = CaptureErrorCode.ControllerInternalError });
                    return;
                }

                _controllers.Add(controller);
            }

            callback(true, new Controller.ReplayCallbackData());
        }

        /// <summary>
        /// The controller leaves the replay stream; the stream stops when no controller is left. A
        /// replay it was cutting is reported to its handlers as failed.
        /// </summary>
        public void TurnOff(Controller controller, Controller.CallbackResult result)
        {
            ReplayData capture;
            bool stopped = true;
            lock (_sync)
            {
                if (!_controllers.Remove(controller))
                {
                    result(false, new Controller.ReplayCallbackData { Error = "replays are not on" });
                    return;
                }

                if (_captures.TryGetValue(controller, out capture))
                    _captures.Remove(controller);

                if (_controllers.Count == 0)
                {
                    stopped = LoginSession.Instance.OverlayService.StopStreaming(ReplayStreamId);
                    ReplayStreamId = -1;
                }
            }

            if (capture != null)
                _ = controller.InvokeFinishCallback(false, capture, "replays turned off");
            controller.Reset();
            result(stopped, stopped ? new Controller.ReplayCallbackData() : new Controller.ReplayCallbackData { Error = "replay capture did not stop" });
        }

        /// <summary>
        /// Cuts a replay of the last pastDuration and the next futureDuration ms. startReplayCallback
        /// hears whether it started; the finished handler hears of the file once it is written.
        /// </summary>
        public void StartCaptureReplay(Controller controller, int pastDuration, int futureDuration,
            Controller.IReplayCaptureHandler finishedReplayCallback, Controller.ReplayCaptureCallback startReplayCallback)
        {
            string error = string.Empty;
            CaptureErrorCode? errorCode = CaptureErrorCode.ControllerInternalError;
            ReplayData data = null;
            lock (_sync)
            {
                if (!_controllers.Contains(controller))
                    error = "replays are not on";
                else if (_captures.ContainsKey(controller))
                {
                    error = "a replay is being captured";
                    errorCode = CaptureErrorCode.CaptureAlreadyEngaged;
                }
                else if (controller.GenerateReplayFileName(out string filePath, out string thumbnailFolder, out string replayId, ref error, ref errorCode))
                {
                    data = NewReplayData(controller, filePath, replayId, thumbnailFolder, pastDuration, futureDuration);
                    _captures[controller] = data;
                    controller.AddFinishReplayCB(finishedReplayCallback);
                    var capture = data;
                    if (!Cut(capture, pastDuration, futureDuration, (success, cutError) => OnReplayCut(controller, capture, success, cutError), ref error))
                    {
                        _captures.Remove(controller);
                        controller.ResetOnGoingCallbacks();
                        data = null;
                    }
                }
            }

            if (data == null)
                startReplayCallback?.Invoke(false, null, error, errorCode);
            else
                startReplayCallback?.Invoke(true, data);
        }

        /// <summary>Ends the replay being cut now, short of its future part.</summary>
        public void StopCaptureReplay(Controller controller, string replayId, Controller.IReplayCaptureHandler finishedReplayCallback)
        {
            ReplayData data;
            lock (_sync)
            {
                if (!_captures.TryGetValue(controller, out data) || data.ReplayId != replayId)
                    data = null;
                else
                    controller.AddFinishReplayCB(finishedReplayCallback);
            }

            if (data == null)
            {
                finishedReplayCallback?.OnReplayError(new ReplayData(null, replayId, controller), "no such replay is being captured");
                return;
            }

            string error = string.Empty;
            if (!LoginSession.Instance.OverlayService.Streaming.StopReplayCapture(ReplayStreamId, data.Path, ref error))
                OnReplayCut(controller, data, false, error);
        }

        internal static ReplayData NewReplayData(Controller controller, string filePath, string replayId, string thumbnailFolder, int pastDuration, int futureDuration)
        {
            return new ReplayData(filePath, replayId, controller)
            {
                ThumbnailPath = thumbnailFolder,
                FutureDuration = futureDuration,
                VideoStartTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - pastDuration,
                HasSecondaryFile = controller.HasSecondaryVideoFile,
            };
        }

        /// <summary>Has the engine save the replay stream's buffer and what follows into data's file.</summary>
        internal bool Cut(ReplayData data, int pastDuration, int futureDuration, Action<bool, string> onDone, ref string error)
        {
            return LoginSession.Instance.OverlayService.Streaming.StartReplayCapture(ReplayStreamId, (uint)pastDuration, (uint)futureDuration,
                data.Path, data.ThumbnailPath, (success, durationMs, cutError) =>
                {
                    data.FileDuration = durationMs;
                    onDone(success, cutError);
                }, ref error);
        }

        private void OnReplayCut(Controller controller, ReplayData data, bool success, string error)
        {
            lock (_sync)
            {
                // A replay dropped by TurnOff was reported then.
                if (!_captures.TryGetValue(controller, out ReplayData current) || current != data)
                    return;
                _captures.Remove(controller);
            }

            if (success)
                controller.OnMediaCreatedAsync(data, data.Path);
            else
                _ = controller.InvokeFinishCallback(false, data, error);
        }

        private static bool CreateStreamParams(ODKv2API.ReplayStreamParams settings, out StreamParams nativeParams, out string error)
        {
            if (!Settings.CreateGeneralSettings(settings, out nativeParams, out error))
                return false;

            var extra = new ExtraVideoParams();
            Settings.ApplyEncoderCustomParameters(settings.video.encoder, ref extra);
            Settings.ApplyReplayVideoCustomParameters(settings.video, ref extra);
            nativeParams.VideoOptions.Options = extra;
            Settings.ApplyVideoSources(settings.video, ref nativeParams);
            Settings.AdjustOOPOSetting(nativeParams, LoginSession.Instance.GamesManager?.GetCurrentlyPlayedGame());
            return true;
        }

        private bool StartStream(StreamParams nativeParams)
        {
            var overlay = LoginSession.Instance.OverlayService;
            if (!_overlayEventsHooked)
            {
                overlay.StreamingErrorEvent += OnStreamingError;
                overlay.StreamingStoppedEvent += OnStreamingStopped;
                _overlayEventsHooked = true;
            }

            int streamId = -1;
            if (!overlay.StartStreaming(null, nativeParams.VideoOptions, nativeParams.AudioOptions, null, eStreamType.ST_REPLAY, ref streamId))
            {
                s_Logger.LogWarning("replay stream did not start");
                return false;
            }

            ReplayStreamId = streamId;
            return true;
        }

        /// <summary>The controllers on the replay stream, when the event is about it; with stop, they all leave it.</summary>
        private Controller[] ControllersOfStream(int streamId, bool stop)
        {
            lock (_sync)
            {
                if (streamId != ReplayStreamId || ReplayStreamId == -1)
                    return new Controller[0];
                var controllers = new Controller[_controllers.Count];
                _controllers.CopyTo(controllers);
                if (stop)
                {
                    _controllers.Clear();
                    _captures.Clear();
                    ReplayStreamId = -1;
                }
                return controllers;
            }
        }

        private void OnStreamingError(object sender, StreamingErrorEventArgs args)
        {
            foreach (var controller in ControllersOfStream(args.StreamId, false))
                controller.NotifyCaptureError(args.ErrorMessage, args.SubErrorMessage);
        }

        /// <summary>The engine ended the replay stream itself: every controller is off.</summary>
        private void OnStreamingStopped(object sender, StreamingEventArgs args)
        {
            var stopped = args as StreamingStopedEventArgs;
            foreach (var controller in ControllersOfStream(args.StreamId, true))
            {
                controller.Reset();
                controller.NotifyReplayStopped(stopped?.ReasonDisconnected ?? false, stopped?.Reason ?? string.Empty, args.MetadataJson);
            }
        }
    }
}
