/*
 * Runs one extension's replay capture: TurnOn checks the settings and current game, prepares a
 * per-session media folder and hands the request to the shared Service singleton, while TurnOff,
 * CaptureReplay and StopCaptureReplay forward later requests to the same singleton. Capture events
 * come back through the Notify methods, which fan out to the registered observers under _sync.
 * Finished replays go to the IReplayCaptureHandler list, which is taken and cleared on each
 * dispatch. SetMediaFolder must run before any file name is generated, because
 * GenerateReplayFileName builds every path from SessionMediaFolder. Game-exit tracking, auto
 * highlights and the optional directory quota are set up on a successful start and torn down by
 * the stop paths.
 */
using Newtonsoft.Json;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers.Media;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.Capture.Replays.Highlights;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ODKv2.Games;
using IxneVia.Client.Core.RemoteConfiguration;
using Ixnevia.ODK.Common.ODKv2API.Streaming;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace IxneVia.Client.Core.Capture.Replays
{
    /// <summary>
    /// Given to HighlightsService when auto highlights start, so that service can call back into
    /// the members in the ReplayController region.
    /// </summary>
    public class Controller : Highlights.IHighlightsConsumer, IDisposable
    {
        static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// Guards the observer set and wraps the calls into Service.Instance; Monitor locks are
        /// reentrant, so nested calls such as the game-exit handler calling IsRunning and TurnOff
        /// do not deadlock.
        /// </summary>
        readonly object _sync = new object();
        /// <summary>
        /// A set, so registering the same observer twice still gives one notification per event.
        /// </summary>
        readonly HashSet<IExtensionReplaysObserver> _observers = new HashSet<IExtensionReplaysObserver>();
        private string _mediaFolder;
        public string SessionMediaFolder { get; private set; }
        public bool DisableAutoShutdown { get; private set; }
        public string AppName { get; private set; }
        /// <summary>
        /// Handlers waiting for the next finished replay; InvokeFinishCallback takes a copy and
        /// empties it on every dispatch.
        /// </summary>
        private List<IReplayCaptureHandler> _pendingFinishedReplayCallbacks = new List<IReplayCaptureHandler>();
        /// <summary>
        /// Inserted between file name and extension, so "C:\v\clip-001.mp4" pairs with
        /// "C:\v\clip-001_secondary.mp4".
        /// </summary>
        private const string kSecondaryFileSuffix = "_secondary";

        public string AppId { get; private set; }
        internal bool SeparateAudioTracks { get; private set; }
        public bool HasSecondaryVideoFile { get; private set; }
        public VideoSource[] VideoSources { get; private set; }

        public string MediaFolder
        {
            get
            {
                return _mediaFolder;
            }
            set
            {
                // A null or empty value falls back to the extension's AppName before the
                // videos-folder lookup.
                var sessionFolder = string.IsNullOrEmpty(value) ? AppName : value;
                var folder = ExtensionUtils.GetExtensionVideosFolder(sessionFolder);
                _mediaFolder = folder;
            }
        }

        public int ReplayStreamId => Service.Instance.ReplayStreamId;

        /// <summary>
        /// Stays null until SetQuota receives a positive quota; while null, new files are not
        /// reported for quota tracking.
        /// </summary>
        private DirectoryQuotaHelper _quotaHelper;

        public Controller(string appName, string appId)
        {
            AppName = appName;
            AppId = appId;
            _mediaFolder = ExtensionUtils.GetExtensionVideosFolder(AppName);
        }


        /// <summary>
        /// When true, the next generated file name also starts a background call that makes
        /// MediaFolder accessible to the extension. It is set back to true after a successful start
        /// and after every stop notification.
        /// </summary>
        private bool _assureMediaAccess = true;

        /// <summary>
        /// A null observer is ignored rather than stored.
        /// </summary>
        public void Register(IExtensionReplaysObserver observer)
        {
            if (observer == null)
            {
                return;
            }

            lock (_sync)
            {
                _observers.Add(observer);
            }
        }

        public void Unregister(IExtensionReplaysObserver observer)
        {
            if (observer == null)
            {
                return;
            }

            lock (_sync)
            {
                _observers.Remove(observer);
            }
        }

        /// <summary>
        /// Checks run in this order: missing settings fail; this controller already running reports
        /// success with CaptureAlreadyEngaged; fail_if_running fails when any capture is running in
        /// the service; a current game that disallows capture fails with ContentNotAllowed. Only
        /// after these checks does it set up highlights, folders and game-exit tracking.
        /// </summary>
        public void TurnOn(ODKv2API.ReplaysSettings setting, CallbackResult result)
        {
            StreamParams nativeParams;
            lock (this)
            {
                if (setting == null)
                {
                    result(false, new ReplayCallbackData() { Error = "no setting", ErrorCode = CaptureErrorCode.GeneralOptionError });
                    return;
                }

                if (IsRunning())
                {
                    result(true, new ReplayCallbackData() { Error = "already running", ErrorCode = CaptureErrorCode.CaptureAlreadyEngaged });
                    return;
                }

                if (setting.settings.fail_if_running && Service.Instance.IsRunning)
                {
                    result(false, new ReplayCallbackData() { Error = "already running", ErrorCode = CaptureErrorCode.CaptureAlreadyEngaged });
                    return;
                }

                try
                {
                    var currentGameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
                    // With no current game the comparison is null, not false, so desktop capture
                    // is allowed.
                    if (currentGameInfo?.IsGameAllowsVideoCapture() == false)
                    {
                        result(false, new ReplayCallbackData() { Error = "recording not allow for game.", ErrorCode = CaptureErrorCode.ContentNotAllowed });
                        return;
                    }

                    // An exception from the game lookup is swallowed and leaves _gameId as it was.
                    _gameId = currentGameInfo?.NativeID ?? 0;
                }
                catch
                {
                    // do nothing.
                }

                // Preset so that a throw before SetAutoHighlights assigns its out value still
                // reports ControllerInternalError.
                CaptureErrorCode errorCode = CaptureErrorCode.ControllerInternalError;
                try
                {
                    SetAutoHighlights(setting.highlights, out errorCode);
                }
                catch (Exception ex)
                {
                    result(false, new ReplayCallbackData() { Error = ex.Message, ErrorCode = errorCode });
                    return;
                }

                // Must precede Service.Instance.TurnOn, because file names for replays are built
                // from SessionMediaFolder.
                SetMediaFolder(setting);

                SeparateAudioTracks = ((ODKv2API.BaseStreamParams)setting.settings)?.audio?.separate_tracks ?? false;

                VideoSources = null;
                // The callback captures this variable rather than its value, so it reads whatever
                // StreamParams the out argument holds when the callback runs.
                nativeParams = new StreamParams();

                TrackGameExit(setting);

                Service.Instance.TurnOn(this, setting, (bool success, Controller.ReplayCallbackData info) =>
                {
                    // True only for a successful start whose video options declare a secondary
                    // file; a failure resets it to false.
                    HasSecondaryVideoFile = success && (setting?.settings?.GetVideoOption()?.HasSecondaryVideoFile() ?? false);

                    if (success)
                    {
                        _assureMediaAccess = true;
                        VideoSources = nativeParams.VideoOptions?.sources;
                        SetQuota(((ODKv2API.BaseStreamParams)setting.settings)?.quota);
                    }
                    else
                    {
                        // A failed start also turns highlights off, which removes the game-exit
                        // handler added by TrackGameExit.
                        TurnOffAutoHighlight();
                    }

                    result(success, info);
                }, out nativeParams);
            }
        }

        /// <summary>
        /// Highlights are stopped before the service is asked to stop, and both happen under _sync.
        /// </summary>
        public void TurnOff(CallbackResult result)
        {
            lock (_sync)
            {
                TurnOffAutoHighlight();
                Service.Instance.TurnOff(this, result);
            }
        }

        /// <summary>
        /// Clamps the durations: a positive future below 200 is raised to 200 (50 becomes 200, 500
        /// stays 500), a negative future becomes 200, zero stays 0, and a negative past becomes 0.
        /// </summary>
        public void CaptureReplay(int pastDuration, int futureDuration, ReplayCaptureCallback startReplayCallback,
            IReplayCaptureHandler finishedReplayCallback)
        {
            lock (_sync)
            {
                if (futureDuration > 0)
                {
                    futureDuration = Math.Max(futureDuration, 200);
                }
                else if (futureDuration < 0)
                {
                    futureDuration = 200;
                }

                if (pastDuration < 0)
                {
                    pastDuration = 0;
                }

                Service.Instance.StartCaptureReplay(this, pastDuration, futureDuration, finishedReplayCallback,
                    startReplayCallback);
            }
        }


        /// <summary>
        /// Unlike CaptureReplay, this call is not taken under _sync.
        /// </summary>
        public void StopCaptureReplay(string replayId, IReplayCaptureHandler finishedReplayCallback)
        {
            Service.Instance.StopCaptureReplay(this, replayId, finishedReplayCallback);
        }

        public bool IsRunning()
        {
            lock (_sync)
            {
                return Service.Instance.IsControllerRunning(this);
            }
        }

        /// <summary>
        /// Cleared together by Reset.
        /// </summary>
        internal CallbackResult PendingStartCallback { get; set; }
        internal CallbackResult PendingStopCallback { get; set; }
        internal ReplayCaptureCallback PendingStartReplayCallback { get; set; }

        internal bool HasFinishCB => _pendingFinishedReplayCallbacks?.Count > 0;
        private int _replaysCounter;
        private int _gameId;

        /// <summary>
        /// Null is ignored, and a handler already pending is not added again, so it is invoked once
        /// per replay.
        /// </summary>
        internal void AddFinishReplayCB(IReplayCaptureHandler callback)
        {
            if (callback == null)
            {
                return;
            }

            if (!_pendingFinishedReplayCallbacks.Contains(callback))
            {
                _pendingFinishedReplayCallbacks.Add(callback);
            }
        }

        /// <summary>
        /// Takes a copy of the pending handlers and clears the list first, so handlers added during
        /// dispatch wait for the next replay. For a successful replay with a secondary file, each
        /// handler gets OnBeforePostReplayProcess, and the "_secondary" sibling is attached when it
        /// exists on disk.
        /// </summary>
        internal async Task InvokeFinishCallback(bool success, ReplayData data, string error = "")
        {
            if (!HasFinishCB)
            {
                return;
            }

            var callBacks = _pendingFinishedReplayCallbacks?.ToList();

            _pendingFinishedReplayCallbacks.Clear();
            try
            {
                if (data.HasSecondaryFile & success)
                {
                       callBacks?.ForEach(h => h.OnBeforePostReplayProcess(data));

                    var secondaryFilePath = Path.Combine(Path.GetDirectoryName(data.Path),
                        $"{Path.GetFileNameWithoutExtension(data.Path)}{kSecondaryFileSuffix}{Path.GetExtension(data.Path)}");
                    if (File.Exists(secondaryFilePath))
                    {
                        data.ExtendedSourceVideos = new List<FileInfo>();
                        data.ExtendedSourceVideos.Add(new FileInfo(secondaryFilePath));
                    }
                }
            }
            catch (Exception e)
            {
                // Errors while preparing the secondary file are logged, and the handlers are still
                // invoked.
                s_Logger.LogErrorEx("split expand canvas ", e);
            }

            // Becomes true if any handler's OnReplayCreated returns true; results are OR-ed, so
            // one claim is enough.
            var extended_handeld = false;


            callBacks?.ForEach(x =>
            {
                try
                {
                    if (success)
                        extended_handeld |=
                            x?.OnReplayCreated(
                                data) ?? false;
                    else
                        x?.OnReplayError(data, error);
                }
                catch (Exception e)
                {
                    // One failing handler is logged and does not stop the rest.
                    s_Logger.LogErrorEx("invoke replay callback error", e);
                }
            });


            // if the extension didnt ask for file return it as dropped
            if (!extended_handeld)
            {
                // Unclaimed secondary files are deleted here; a failed replay never claims them.
                data.ExtendedSourceVideos?.ForEach(x =>
                {
                    s_Logger.LogInfo($"deleting extended canvas video file '{x.FullName}'");
                    IxneVia.Client.CommonUtils.SharedFramework.FilesHelper.SafeDeleteFile(x.FullName);
                });
            }
        }





        #region Replay


        /// <summary>
        /// Builds "&lt;name&gt;.mp4" inside SessionMediaFolder and derives the replay id from it;
        /// filePath and replayId are assigned even when it returns false. It returns false only
        /// when the session folder cannot be created, using AntiRansomware instead of
        /// ExtensionDirectoryCreationError when folder protection is blocking. A thumbnail folder
        /// failure only empties thumbnailFolder.
        /// </summary>
        internal bool GenerateReplayFileName(out string filePath, out string thumbnailFolder, out string replayId,
            ref string error,
            ref CaptureErrorCode? errorCode)
        {
            thumbnailFolder = string.Empty;
            var name = IxneVia.Client.BL.Managers.MediaManager.Recorder.GenerateVideoFileName(_gameTitle);
            var fileName = name + ".mp4";
            filePath = Path.Combine(SessionMediaFolder, fileName);
            replayId = GetReplayIdFromFileName(fileName);
            try
            {
                if (!Directory.Exists(SessionMediaFolder))
                {
                    Directory.CreateDirectory(SessionMediaFolder);
                }

                if (_assureMediaAccess)
                {
                    // Started without awaiting, and the flag is cleared at once, so later file
                    // names skip this step until the flag is reset.
                    Task.Run(() => { return DiskMediaExtensionAccessor.CreateExtensionAccessibleMediaFolder(MediaFolder, AppId); });
                    _assureMediaAccess = false;
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to create output directory: " + SessionMediaFolder, ex);
                error = "Failed to create output directory";
                errorCode = CaptureErrorCode.ExtensionDirectoryCreationError;
                if (IxneviaStreaming.IsFolderProtectionBlocking())
                {
                    errorCode = CaptureErrorCode.AntiRansomware;
                }

                return false;
            }


            thumbnailFolder = SessionMediaFolder;

            try
            {
                thumbnailFolder = Path.Combine(SessionMediaFolder, "Thumbnails");
                if (!Directory.Exists(thumbnailFolder))
                {
                    // The Thumbnails folder is created hidden; an existing folder keeps its
                    // attributes.
                    Directory.CreateDirectory(thumbnailFolder).Attributes |= FileAttributes.Hidden;
                }
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Failed to create thumbnail folder: " + thumbnailFolder, e);
                thumbnailFolder = string.Empty;
            }


            return true;
        }

        /// <summary>
        /// Takes three digits after a "-" that directly precede the last extension: "clip-042.mp4"
        /// gives "042", while "clip-42.mp4" and "clip-0421.mp4" give an empty string.
        /// </summary>
        internal string GetReplayIdFromFileName(string fileName)
        {
            var matches = Regex.Match(fileName, "-(\\d{3})(?=\\.[^.]+$)", RegexOptions.IgnoreCase);
            // Check if a match was found
            if (matches.Success && matches.Groups.Count > 1)
            {
                // Extract the value from the capture group
                return matches.Groups[1].Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Observers see Success as the inverse of error. After the lock is released, media access
        /// is re-armed and highlights are stopped, which also ends game-exit tracking.
        /// </summary>
        internal void NotifyReplayStopped(bool error, string reason, string metaData = "")
        {
            lock (_sync)
            {
                _observers.ForEach(x =>
                {
                    x.OnCaptureStopped(new CaptureStoppedEventArgs
                    {
                        Success = !error,
                        Reason = reason,
                        Metadata = metaData
                    });
                });
            }

            _assureMediaAccess = true;
            TurnOffAutoHighlight();
        }

        /// <summary>
        /// The error text goes into Reason and the reason text into AdditionalInfo.
        /// </summary>
        internal void NotifyCaptureError(string error, string reason)
        {
            lock (_sync)
            {
                var args = new CaptureErrorEventArgs
                {
                    Reason = error,
                    AdditionalInfo = reason
                };
                _observers.ForEach(x => { x.OnCaptureError(args); });
            }
        }

        internal void NotifyStreamingWarnning(string warning, string reason)
        {
            lock (_sync)
            {
                var args = new CaptureWarningEventArgs()
                {
                    Warning = warning,
                    Reason = reason
                };
                _observers.ForEach(x => { x.OnCaptureWarning(args); });
            }
        }

        private string _gameTitle;


        /// <summary>
        /// The counter is raised outside the lock and read by SessionEnded. When a quota is active,
        /// the highlight file is then reported to it after the observers are notified.
        /// </summary>
        public void NotifyReplayHighlightEvent(ReplayData replayData, object  eventInfo) {

            _replaysCounter++;

            lock (_sync) {
                var args = new ReplayHighlightEventArgs() {
                    ReplayData = replayData,
                    EventInfo   = eventInfo,
                };

                _observers.ForEach(x => { x.OnReplayHighlight(args); });
            }

            if (_quotaHelper == null) return;
            _quotaHelper.OnFileCreated(replayData.Path);

       }

        #endregion Replay

        /// <summary>
        /// Returns at once; on a pool thread the finish handlers run first, and only then is the
        /// file reported to the quota helper.
        /// </summary>
        internal void OnMediaCreatedAsync(ReplayData replayInfo, string filePath)
        {
            Task.Run(async () =>
            {
                await InvokeFinishCallback(true, replayInfo);
                if (_quotaHelper == null) return;
                _quotaHelper.OnFileCreated(filePath);
            });
        }

        /// <summary>
        /// Drops every pending start, stop and replay callback without invoking any of them.
        /// </summary>
        internal void Reset()
        {
            PendingStartCallback = null;
            PendingStopCallback = null;
            ResetOnGoingCallbacks();
        }

        internal void ResetOnGoingCallbacks()
        {
            PendingStartReplayCallback = null;
            _pendingFinishedReplayCallbacks?.Clear();
        }

        /// <summary>
        /// String members start empty rather than null.
        /// </summary>
        public sealed class ReplayCallbackData
        {
            public ReplayCallbackData()
            {
                Error = string.Empty;
                Description = string.Empty;
                MetaData = string.Empty;
            }

            public string Error { get; set; }

            public string Description { get; set; }

            public string MetaData { get; set; }

            public bool IsGameWindowCapture { get; set; }

            public CaptureErrorCode ErrorCode { get; set; }
        }

        public delegate void CallbackResult(bool success, ReplayCallbackData data);

        public delegate void CallbackResult2(bool success, string error);

        /// <summary>
        /// Returning true from OnReplayCreated keeps the attached secondary videos; otherwise
        /// InvokeFinishCallback deletes them.
        /// </summary>
        public interface IReplayCaptureHandler
        {
            void OnReplayError(ReplayData data, string error = "");
            bool OnReplayCreated(ReplayData data);
            void OnBeforePostReplayProcess(ReplayData data);
        }

        public delegate void ReplayCaptureCallback(bool success, ReplayData data, string error = "",
            CaptureErrorCode? errorCode = null);


        /// <summary>
        /// A null or non-positive quota leaves any existing helper in place. The gigabyte value is
        /// scaled by 1024 three times, so 1 becomes 1073741824 bytes, and the helper watches
        /// MediaFolder.
        /// </summary>
        private void SetQuota(ODKv2API.StreamQuotaParams settings)
        {
            if (settings == null)
            {
                return;
            }

            if (settings.max_quota_gb <= 0)
                return; // expected that the default will be other  case from container

            var bytes = (ulong) (settings.max_quota_gb * 1024 * 1024 * 1024);
            s_Logger.LogInfo($"Replay {AppName} media folder Quota {bytes / (1024.0 * 1024 * 1024)}");
            _quotaHelper = new DirectoryQuotaHelper(new IxneviaMediaDirectorySupplier(MediaFolder), bytes,
                settings?.excluded_directories, true);
        }


        /// <summary>
        /// The sanitized current game name, or "Desktop" when it is empty, becomes _gameTitle. The
        /// session folder adds a timestamp formatted month-day-year_hour-minute-second-millisecond
        /// with a 24-hour hour. ignore_session_folder drops the timestamped level, so every session
        /// of that game shares one folder.
        /// </summary>
        private void SetMediaFolder(ODKv2API.ReplaysSettings replaySetting)
        {
            _gameTitle = PathUtils.ValidateNamePathString(LoginSession.Instance.GamesManager.GetCurrentlyPlayedGameName());
            if (string.IsNullOrEmpty(_gameTitle))
            {
                _gameTitle = "Desktop";
            }

            var sessionFolder = _gameTitle + "_" + DateTime.Now.ToString("MM-dd-yyyy_H-mm-ss-fff");

            if (replaySetting != null)
            {
                if ((replaySetting.settings?.ignore_session_folder ?? false) == true)
                {
                    sessionFolder = string.Empty;
                }
            }

            SetMediaSubFolerFolder(sessionFolder);
        }


        /// <summary>
        /// An empty session name gives MediaFolder\title; otherwise the sanitized session name is
        /// nested under the title.
        /// </summary>
        private void SetMediaSubFolerFolder(string sessionFolder)
        {
            if (string.IsNullOrEmpty(sessionFolder))
            {
                SessionMediaFolder = Path.Combine(MediaFolder, _gameTitle);
            }
            else
            {
                SessionMediaFolder = Path.Combine(MediaFolder, _gameTitle, PathUtils.ValidateNamePathString(sessionFolder));
            }

            s_Logger.LogInfo("replays sub folder: " + SessionMediaFolder);
        }

        /// <summary>
        /// Disabled or missing highlights report HighlightsNotEnabledOnSetup without throwing, so
        /// TurnOn goes on. An empty required list only logs a warning; otherwise HighlightsService
        /// starts with the names de-duplicated into a set.
        /// </summary>
        private void SetAutoHighlights(ODKv2API.ReplayHighlightsSetting highlightSetting, out CaptureErrorCode errorCode)
        {
            if (highlightSetting == null || !highlightSetting.enable)
            {
                // This error will be send next to otehrs erros from startting the caputre which will came right after that and than it will be send to the extensions but this is an initail state error
                errorCode = CaptureErrorCode.HighlightsNotEnabledOnSetup;
                return;
            }

            if (highlightSetting.requiredHighlights == null || highlightSetting.requiredHighlights.Length == 0)
            {
                s_Logger.LogWarning($"'{AppName}': disable auto highlights ('requiredHighlights' is empty).");
                errorCode = CaptureErrorCode.HighlightsRequiredHighlightsIsEmpty;
                return;
            }

            HighlightsService.Instance.TurnOn(this, new HashSet<string>(highlightSetting.requiredHighlights), out errorCode);
        }


        /// <summary>
        /// Errors from the highlights service are logged. The game-exit handler is removed in every
        /// case.
        /// </summary>
        private void TurnOffAutoHighlight()
        {
            try
            {
                HighlightsService.Instance.TurnOff(this);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("error while turn on highlights for: " + AppId, e);
            }

            RunningGameInfoTracker.Instance.RunningGameInfoChanged -= OnRunningGameInfoChanged;
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription when TurnOn runs repeatedly. Any
        /// exception here, including a missing video section, is swallowed and skips the
        /// subscription.
        /// </summary>
        private void TrackGameExit(ODKv2API.ReplaysSettings setting)
        {
            try
            {
                var disableAutoShutdown = setting?.settings?.video.disable_auto_shutdown_on_game_exit;
                DisableAutoShutdown = disableAutoShutdown ?? false;
                RunningGameInfoTracker.Instance.RunningGameInfoChanged -= OnRunningGameInfoChanged;
                RunningGameInfoTracker.Instance.RunningGameInfoChanged += OnRunningGameInfoChanged;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Acts only when the change reasons include exited and auto shutdown is not disabled. It
        /// then checks under _sync that this controller is still running and stops it with a no-op
        /// callback.
        /// </summary>
        private void OnRunningGameInfoChanged(object sender, RunningGameInfoChangedEventArgs args)
        {
            try
            {
                if (!args.Data.reason.Any(r => r == ODKv2API.GameInfoChangeReason.exited))
                {
                    // Game didn't exit, do nothing.
                    return;
                }

                if (DisableAutoShutdown)
                {
                    return;
                }

                lock (_sync)
                {
                    if (!IsRunning())
                    {
                        return;
                    }

                    TurnOff((a, b) => {});
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx($"handle game exit for replay controller '{AppName}' error", ex);
            }
        }

        /// <summary>
        /// Unsubscribes and requests a stop whether or not a capture is running.
        /// </summary>
        public void Dispose()
        {
            RunningGameInfoTracker.Instance.RunningGameInfoChanged -= OnRunningGameInfoChanged;
            TurnOff((a, b) => {});
        }


        #region ReplayController

        public string ID => AppId;

        public Controller ReplayController => this;

        /// <summary>
        /// Highlight clips use the same naming and session folder as manual replays.
        /// </summary>
        public bool GenerateHighlightFileName(out string filePath, out string thumbnailFolder, out string replayId,
            ref string error,
            ref CaptureErrorCode? errorCode)
        {
            return GenerateReplayFileName(out filePath, out thumbnailFolder, out replayId, ref error, ref errorCode);
        }

        public void SessionEnded()
        {
            if ( _replaysCounter == 0 ) return;
            try
            {
                var dict = new Dictionary<string,string>()
                {
                    {"ext", AppId },
                    {"app_channel", LoginSession.Instance.NewSettingManager.GetExtensionChannel(AppId) },
                    {"game_id", _gameId.ToString() },
                    {"config_app", RemoteConfiguration.RemoteConfiguration.Version?.ToString() ?? "0.0.0.0" }
                };
                
                    // The send is not awaited; the discard starts it and moves on.
                    _ = LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.extension_highlight_recording_session, _replaysCounter, dict);
           }
            catch ( Exception e )
            {
                s_Logger.LogWarningEx("report extension highlight session analytics error", e);
            }

            _replaysCounter = 0;
        }

        #endregion
    }
}
