/*
 * Decides, when an injected game process quits, whether the exit counts as an injection failure,
 * and reports it if so. HandleGameQuit derives one InjectionErrorReason from the tracker, the
 * state change and the exit code. It drops games that are not whitelisted, renderer mismatches and
 * short NoFirstRender runs, then moves the work to a background task. That task sends an analytics
 * counter. When privacy settings allow, it gathers recent logs, crash dumps, a process list and
 * DxDiag output into a new temp folder. It then writes a summary and uploads the files, with the
 * summary attached as Base64.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json;

using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.IxneviaAdapter;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;
using IxneVia.Kernel32;

using OWServerCLIWrapper;
using IxneVia.Client.CommonUtils.Utils.Privacy;

namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>
    /// Static only. The timing manager is read from LoginSession.Instance when the type is first
    /// used, so the session must exist before any call.
    /// </summary>
    internal sealed class GameNotInjectedReporter
    {
        #region Members

        /// <summary>
        /// The logger object
        /// </summary>
        static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Minimum time needed to crash (in our recording) the
        /// game after it was injected
        /// </summary>
        private readonly static TimeSpan kMinimumInjectionTime = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The timing manager
        /// </summary>
        static TimingManager _timingManager = LoginSession.Instance.TimingManager;

        /// <summary>
        /// Types of reason for injection failure detection
        /// </summary>
        enum InjectionErrorReason
        {
            /// <summary>
            /// The values are separate bits, but the code only ever holds one reason at a time. Its
            /// ToString() name is what the analytics "reason" field carries.
            /// </summary>
            NoError = 0x0,
            NoFirstRender = 0x2,
            InjectionTimeError = 0x4,
            EXitCodeError = 0x8,
            LaunchOOPError = 0x10,
            OOPOCrash = 0x20,
        }

        #endregion Members

        /// <summary>
        /// Handles the injection failure error - log analytics and send to server crash dumps collected.
        /// </summary>
        public static void HandleGameQuit(
            ProcessInfo info,
            eProcessStateChangeInfo stateInfo,
            OverlayService.GameInjectionTracker processTracker,
            GameInfo gameInfo,
            eFrameRendererType detectedEngine,
            int frameCount,
            OverlayModel model)
        {
            // The checks below overwrite each other in order, so the last match wins: OOPOCrash
            // beats LaunchOOPError, which beats NoFirstRender.
            var failureReason = InjectionErrorReason.NoError;

            #region Determine failure reason

            if (!processTracker.HadFirstFrame)
            {
                failureReason = InjectionErrorReason.NoFirstRender;
            }

            if (stateInfo == eProcessStateChangeInfo.e_LaunchOOPProcessFailed)
            {
                failureReason = InjectionErrorReason.LaunchOOPError;
            }

            if (stateInfo == eProcessStateChangeInfo.e_OopoProcessException)
            {
                failureReason = InjectionErrorReason.OOPOCrash;
            }

            // Applies only when no earlier reason was set. For example, a process injected at 10 s
            // that quits at 25 s has 15 s elapsed, which is under 30 s, so it gets
            // InjectionTimeError.
            if (kMinimumInjectionTime > _timingManager.CurrentTime - processTracker.InjectionTime &&
                failureReason == InjectionErrorReason.NoError)
            {
                failureReason = InjectionErrorReason.InjectionTimeError;
            }

            // MaxValue marks the exit code as not yet read from the OS handle.
            UInt32 exitCode = UInt32.MaxValue;

            try
            {
                // OOPO processes skip the handle query; their exit code comes from info.ExitCode
                // below.
                if (info != null && info.IsOOPO == false)
                {
                    if (Kernel32Wrapper.GetExitCodeProcess(processTracker.InjectedProcessHandle, out exitCode))
                    {
                        if (failureReason == InjectionErrorReason.NoError)
                        {
                            // 259 is the Win32 STILL_ACTIVE value, and 0 and 1 count as normal
                            // exits. Any other code, such as 5, becomes EXitCodeError, but only
                            // when no earlier reason was found.
                            const UInt32 stillActive = 259, ok = 0, gameWaitForProduct = 1;

                            if (exitCode != stillActive && exitCode != ok && exitCode != gameWaitForProduct)
                            {
                                failureReason = InjectionErrorReason.EXitCodeError;
                            }
                        }

                        _logger.LogInfo("Game Process [{0}] exit with code: {1}",
                            info.ProcessName ?? "unknown", exitCode);
                    }
                }
            }
            catch
            {
            }

            // Falls back to the code stored on ProcessInfo when the OS query was skipped, failed
            // or threw.
            if (info != null && exitCode == UInt32.MaxValue)
            {
                exitCode = info.ExitCode;
            }

            // Without game info nothing is reported, not even an OOPO recovery.
            if (gameInfo == null)
            {
                return;
            }

            #endregion

            // A clean exit is reported only as an OOPO recovery, and only when the process had
            // crashed at least once.
            if (failureReason == InjectionErrorReason.NoError)
            {
                // game was recovered
                if (info != null && info.IsOOPO && info.OOPOCrashCount > 0)
                {
                    OOPOverlayTrackingHelper.OOPORecoverd(gameInfo, info.OOPOCrashCount);
                }
                return;
            }

            // Reports only whitelisted games. It also skips games whose detected renderers are
            // known but share no bit with the expected GameRenderers, for example when a game is
            // expected on one API but detected only on another.
            if (gameInfo.InjectionDecision != eGamelistInjectionDecision.e_InWhitelist ||
                (gameInfo.ActualDetectedRenderers != eGameRenderer.e_None &&
                 (gameInfo.ActualDetectedRenderers & gameInfo.GameRenderers) == eGameRenderer.e_None))
            {
                return;
            }

            if (failureReason == InjectionErrorReason.NoFirstRender)
            {
                var injectionElapsed = _timingManager.CurrentTime - processTracker.InjectionTime;
                // A second 30 s guard for NoFirstRender, which the InjectionTimeError check never
                // covers. A run that is too short is still reported if the overlay had connected.
                if (injectionElapsed.TotalSeconds < 30.0 && !processTracker.OverlayConnected)
                {
                    _logger.LogInfo(
                        $"Skip report 'NoFirstRender', injection time is too short {injectionElapsed.TotalSeconds}");
                    return;
                }
            }

            // Stored on the tracker because the background task reads the exit code from
            // gameTracker.ExitCode, not from a parameter.
            processTracker.ExitCode = exitCode;

            {
                // The model is read on the calling thread, so the task uses the overlays known at
                // quit time.
                var coexistenceOverlays = model.CoexistenceOverlays;
                // Fire-and-forget: the caller never waits, and any failure in collection is only
                // logged.
                Task.Run(() =>
                {

                    try
                    {
                        collectAndSendInjectionFailureData(failureReason, gameInfo, info, frameCount,
                            detectedEngine, processTracker, coexistenceOverlays);
                    }
                    catch (Exception exp)
                    {
                        _logger.LogErrorEx("collect game failure error", exp);
                    }
                });
            }
        }
        /// <summary>
        /// Runs on a worker thread. It sends analytics first, then builds the upload file list,
        /// then uploads. Every step depends on LoginSession.Instance being available.
        /// </summary>
        private static void collectAndSendInjectionFailureData(
            InjectionErrorReason failureReason,
            GameInfo gameInfo,
            ProcessInfo processInfo,
            int frameCount,
            eFrameRendererType detectedEngine,
            OverlayService.GameInjectionTracker gameTracker,
            ODKv2API.KnownOverlayCoexistenceApps coexistenceOverlays)
        {
            // Measured when the task runs, so it can be slightly longer than the time at quit.
            var processRunningElapsed = _timingManager.CurrentTime - gameTracker.InjectionTime;

            {
                var userIxneviaService = LoginSession.Instance.IxneviaService;
                // Keys are sent exactly as spelled, including the trailing space in "hadframe "
                // and the colon in "actualRenderers: ", so changing them changes what the receiver
                // sees.
                userIxneviaService?.SendAnalyticsCounterAsync(
                    eIxneviaAnalytics.CrashOnGameInjectail,
                    gameInfo?.NativeID ?? 0,
                    new Dictionary<string, string>()
                    {
                        {"reason", failureReason.ToString()},
                        {"engine", detectedEngine.ToString()},
                        {"exitCode", gameTracker.ExitCode.ToString()},
                        {"os", OSInfoHelper.GetOsVerByKernelDllStr()},
                        {"injectionTime", processRunningElapsed.ToString()},
                        {"hadframe ", (gameTracker.FirstFrameTimeForInjectionIssues != null).ToString()},
                        {"actualRenderers: ", gameInfo?.ActualDetectedRenderers.ToString()},
                        {"oopo", gameInfo?.RunAsOOPO.ToString() ?? "false"},
                        {"coexistenceOverlays", CoexistenceOverlaysJson(coexistenceOverlays)}
                    });
            }
            // Used as the last segment of the upload path; "0" when there is no game.
            var classId = gameInfo?.GetGameClassId().ToString() ?? "0";

            string collectedFilesFolder;

            // Retries until the generated name is taken by neither a file nor a directory. The
            // directory itself is created only in the privacy branch below.
            do
            {
                collectedFilesFolder = IxneVia.Client.CommonUtils.HelperCommonConfiguration.GenerateTempFileName(null);
            } while (File.Exists(collectedFilesFolder) || Directory.Exists(collectedFilesFolder));

            var processListFile = Path.Combine(collectedFilesFolder, "Processes.txt");
            var infoFileName = Path.Combine(collectedFilesFolder, "Info.txt");
            var dxdiagFileName = Path.Combine(collectedFilesFolder, "DxDiag.txt");
            var hasCrashDump = false;

            // Starts with the three summary files; copied logs and dumps are appended below.
            var outputfiles = new List<string> { processListFile, infoFileName, dxdiagFileName };

            // Nothing is copied or written to disk unless the user allows automatic crash data
            // sharing.
            if (PrivacyHelper.ModeAllowed(IxneVia.Client.CommonUtils.IxneviaAPI.Privacy.PrivacyMode.AutoCrashDataSharing))
            {
                Directory.CreateDirectory(collectedFilesFolder);

                // Add to that all log files from the last 5 minutes (typically those will be the whole current game session)
                var directoryInfo = new DirectoryInfo(Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Log"));
                foreach (var fileInfo in directoryInfo.GetFiles())
                {
                    // LastWriteTime and DateTime.Now are both local time, so the 5-minute window
                    // is consistent.
                    if (fileInfo.LastWriteTime > DateTime.Now.AddMinutes(-5))
                    {
                        try
                        {
                            var destFile = Path.Combine(collectedFilesFolder, fileInfo.Name);
                            // FileInfo.CopyTo without overwrite throws if the name already exists
                            // in the folder. That file is logged and skipped, and the rest
                            // continue.
                            fileInfo.CopyTo(destFile);
                            outputfiles.Add(destFile);
                        }
                        catch (Exception exp)
                        {
                            _logger.HandleCatch(exp, $"Couldn't Copy file: {fileInfo.FullName}");
                        }
                    }
                }

                // Copy minidump files of game process crash
                var gameCrashAppLog = Path.Combine(HelperCommonConfiguration.CrashesFolder, gameTracker.ProcessId.ToString());
                // Dumps are kept in a folder named after the game's process id. It is deleted
                // after copying, so the same dumps are not sent again.
                if (Directory.Exists(gameCrashAppLog))
                {
                    var directory = new DirectoryInfo(gameCrashAppLog);
                    foreach (var fileInfo in directory.GetFiles())
                    {
                        try
                        {
                            var destFile = Path.Combine(collectedFilesFolder, fileInfo.Name);
                            fileInfo.CopyTo(destFile);
                            outputfiles.Add(destFile);
                            // Set only after a successful copy, so a folder whose copies all
                            // failed reports no dump.
                            hasCrashDump = true;
                        }
                        catch (Exception exp)
                        {
                            _logger.HandleCatch(exp, $"Couldn't Copy file: {fileInfo.FullName}");
                        }
                    }

                    try
                    {
                        Directory.Delete(gameCrashAppLog, true);
                    }
                    catch (Exception exp)
                    {
                        _logger.HandleCatch(exp, $"Couldn't delete game crash folder: {gameCrashAppLog}");
                    }
                }

                _logger.LogWarning("Injection problem detected",
                    "Injection problem detected. Collecting information into folder.",
                    null,
                    new Dictionary<string, string> { { "folder", collectedFilesFolder } });

                // Both files land in the new folder; a failure while listing processes is logged
                // inside collectRunningProcesses.
                collectRunningProcesses(processListFile);
                DXDiagHelper.EnsureDxDiagTxt(dxdiagFileName);
            }

            string errorInfo = "";
            // Always runs, even without privacy consent. The summary then travels only as Base64
            // text, because Info.txt is written only when the folder exists.
            collectFailureInfo(gameInfo, infoFileName, frameCount, gameTracker, hasCrashDump, out errorInfo);

            _logger.LogInfo("Collected DxDiag information");

            // Upload path is "<short version>/GameCrashes/<classId>/".
            var uploadFolder =  LoginSession.ShorterCurrentVersion + "/GameCrashes/" + classId + "/";
            // Not awaited, so the "sent" log below means queued, not confirmed.
            LoginSession.Instance.IxneviaService.UploadFileToCrashSystemAsync(uploadFolder, outputfiles, errorInfo);
            _logger.LogInfo("Injection failure information sent to server");
        }

        /// <summary>
        /// Writes the failure summary to outputFileName when its folder exists and returns the same lines as UTF-8 Base64.
        /// Durations are written as H:M:S.ms without padding, e.g. 1:5:3.40.
        /// </summary>
        private static void collectFailureInfo(GameInfo gameInfo, string outputFileName, int frameRenderersEvents, OverlayService.GameInjectionTracker gameTracker, bool hasCrashDump, out string outbase64data)
        {
            // Wall-clock UTC, compared below with the OS process creation time, which is also UTC.
            var staticlastTime = DateTime.UtcNow;
            // Run time on the timing manager's clock, independent of the OS start time below.
            var processRunningElapsed = _timingManager.CurrentTime - gameTracker.InjectionTime;
            var propertyList = new List<string>();

            propertyList.Add($"Injection time: {processRunningElapsed.Hours}:{processRunningElapsed.Minutes}:{processRunningElapsed.Seconds}.{processRunningElapsed.Milliseconds}");

            // Based on FirstFrameTimeForInjectionIssues, not on the HadFirstFrame flag that
            // HandleGameQuit checks, so the two can differ.
            var hadFirstFrame =
                gameTracker.FirstFrameTimeForInjectionIssues != null;

            propertyList.Add("HadFirstFrame: " + hadFirstFrame);

            if (hadFirstFrame)
            {
                TimeSpan firstFrameTimeForInject =
                        gameTracker.FirstFrameTimeForInjectionIssues.Value -
                        gameTracker.InjectionTime;
                propertyList.Add($"FirstFrameTimeSeensInject: {firstFrameTimeForInject.Hours}:{firstFrameTimeForInject.Minutes}:{firstFrameTimeForInject.Seconds}.{firstFrameTimeForInject.Milliseconds}");
            }

            propertyList.Add("FrameRenderersEvents: " + frameRenderersEvents);

            // --------------------------------------------------
            //	Collect OS information
            // --------------------------------------------------

            propertyList.Add("OS version: " + OSInfoHelper.GetOsVersionWithBits());
            propertyList.Add("OS info: " + OSInfoHelper.GetOSInfo());

            // --------------------------------------------------
            //	Collect game information
            // --------------------------------------------------

            if (gameInfo != null)
            {
                propertyList.Add("GameRenderers: " + gameInfo.GameRenderers);
                propertyList.Add("ActualDetectedRenderers: " + gameInfo.ActualDetectedRenderers);

                propertyList.Add(string.Format("Injected game: {0} [{1}]",
                    gameInfo.GetGameClassId(), gameInfo.GameTitle));
            }

            // A zero handle skips both OS queries, so the run-time and exit-code lines are left
            // out.
            if (gameTracker.InjectedProcessHandle != IntPtr.Zero)
            {
                // Converts the creation FILETIME to SYSTEMTIME in order to build a UTC DateTime.
                // If either call fails, the run-time line is skipped.
                if (Kernel32Wrapper.GetProcessTimes(gameTracker.InjectedProcessHandle, out var creationTime, out _, out _, out _)

                    && Kernel32Wrapper.FileTimeToSystemTime(ref creationTime, out var start))
                {
                    var startProcess = new DateTime(start.wYear, start.wMonth,
                        start.wDay, start.wHour, start.wMinute, start.wSecond,
                        start.wMilliseconds, DateTimeKind.Utc);

                    var processRunning = staticlastTime - startProcess;
                    // Hours excludes whole days, so a 26-hour run prints as 2:0:0.0.
                    propertyList.Add($"Process run-time: {processRunning.Hours}:{processRunning.Minutes}:{processRunning.Seconds}.{processRunning.Milliseconds}");
                }

                var exitCode = UInt32.MaxValue;
                if (Kernel32Wrapper.GetExitCodeProcess(gameTracker.InjectedProcessHandle, out exitCode))
                {
                    propertyList.Add("Process exit code: " + exitCode);
                }
            }

            propertyList.Add("Crash dump: " + hasCrashDump);

            // The folder exists only when the privacy branch created it, so Info.txt is otherwise
            // skipped.
            if (Directory.Exists(Path.GetDirectoryName(outputFileName)))
            {
                File.WriteAllLines(outputFileName, propertyList.ToArray());
            }
            _logger.LogInfo("Collected failure information");

            outbase64data = "";
            try
            {
                // Each line ends with Environment.NewLine, so on Windows ["A","B"] becomes
                // "A\r\nB\r\n" before UTF-8 and Base64 encoding.
                string dataToSend = "";
                foreach (var item in propertyList)
                {
                    dataToSend += item + Environment.NewLine;
                }

                byte[] plainInBytes = System.Text.Encoding.UTF8.GetBytes(dataToSend);
                outbase64data = Convert.ToBase64String(plainInBytes);
            }
            catch (Exception exp)
            {
                _logger.LogError("Failed to create base64 of info: " + exp);
            }
        }

        /// <summary>
        /// Serializes whatever EnumUtils.ConvertToValues returns for the flag set as JSON. It uses
        /// an empty array when that result is null and returns an empty string if anything throws.
        /// </summary>
        public static string CoexistenceOverlaysJson(ODKv2API.KnownOverlayCoexistenceApps coexistenceOverlays)
        {
            try
            {
                return JsonConvert.SerializeObject(
                    EnumUtils.ConvertToValues<ODKv2API.KnownOverlayCoexistenceApps>(coexistenceOverlays,
                        new ODKv2API.KnownOverlayCoexistenceApps[] { default(ODKv2API.KnownOverlayCoexistenceApps) }) ??
                    new string[] { });
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes one line per process as "name (pid)", followed by " [parent: id]" when the parent
        /// can be found. Any failure abandons the file and is logged.
        /// </summary>
        [DebuggerNonUserCode]
        private static void collectRunningProcesses(string i_OutputFileName)
        {
            try
            {
                using (var fileStream = File.Create(i_OutputFileName))
                {
                    using (var streamWriter = new StreamWriter(fileStream))
                    {
                        var processes = Process.GetProcesses();
                        foreach (var process in processes)
                        {
                            streamWriter.Write("{0} ({1})", process.ProcessName, process.Id);
                            try
                            {
                                // HasExited, Handle and the parent lookup can throw for processes
                                // this client cannot open. The inner catch drops only the parent
                                // part, and the line is still ended.
                                var parent = process.HasExited ? null : OSInfoHelper.GetParentProcess(process.Handle);
                                if (parent != null)
                                {
                                    streamWriter.Write(" [parent: {0}]", parent.Id);
                                }
                            }
                            catch
                            {
                                // we don't care - just don't print the parent
                            }
                            streamWriter.WriteLine();
                        }

                        _logger.LogInfo("Collected information of {0} running processes", processes.Length);
                    }
                }
            }
            catch (Exception exp)
            {
                _logger.LogErrorEx("Collect running process error", exp);
            }
        }
    }
}
