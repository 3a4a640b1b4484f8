/*
 * Reports extension crashes. After a crash it waits, works out the cause from dump and error
 * files, sends tracking events, asks a server whether logs are wanted, and uploads zipped logs to
 * the URLs the server returns. OnExtensionCrash throttles each extension UID through
 * _lastLogCollected and schedules a delayed continuation that calls HandleExtenionCrash; the delay
 * lets IsFalsePositiveCrash match the crash against a helper-process crash. The same timestamps
 * are rewritten when handling finishes. On shutdown the shared cancellation token ends every
 * delay; only upgrade shutdowns still report, and the shutdown handler blocks until pending tasks
 * drain or the delay time passes.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;
using IxneVia.Client.CommonUtils.Utils.Privacy;
using IxneVia.Client.Core.ODKv2.Crash.Protocol;
using Ixnevia.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixnevia.Cef.Browser.Views;
using CommonConfiguration = IxneVia.Client.CommonUtils.HelperCommonConfiguration;
using Ionic.Zip;
using IxneVia.Client.CommonUtils.IxneviaAPI;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.BL.Interfaces;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.ODKv2.Utils;
using IxneVia.Client.BL.Framework.Settings;

namespace IxneVia.Client.Core.ODKv2.Crash
{
    public class ExtensionCrashHandler 
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Lazy builds the single instance on first access to Instance, and its default thread-safe
        /// mode runs the constructor once, so the shutdown handler is subscribed once.
        /// </summary>
        private static readonly Lazy<ExtensionCrashHandler> _instance = new Lazy<ExtensionCrashHandler>(() => new ExtensionCrashHandler());
        public static ExtensionCrashHandler Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        /// <summary>
        /// Used three ways: the wait before a crash is reported, the longest time the shutdown
        /// handler blocks, and, plus 10 seconds, the false-positive window around a helper crash.
        /// </summary>
        private const int kReportCrashDelayMS = 45000;
        /// <summary>
        /// Number of GetResponse attempts in QueryServerRespose.
        /// </summary>
        private const int kResposeRetries = 3;
        /// <summary>
        /// In seconds; a crash of the same extension within this interval of its recorded time is
        /// dropped by OnExtensionCrash.
        /// </summary>
        private const int kIntervalBettwenLogs = 60;
        /// <summary>
        /// Set by the shutdown handler before it cancels the delays, so continuations woken by that
        /// cancellation know whether to still report (upgrade shutdowns) or drop the crash.
        /// </summary>
        private bool _executePendingTaskOnShutdown;

        private const string k_ExtensionCrashUrl = "https://crashlog.example/Exceptions/LogExtensionCrash";
        private const string k_ExtensionLogsUrl = "https://crashlog.example/LogSystem/SendExtensionLogs";

        private const string k_LogFilesUrl = "";

        /// <summary>
        /// Dictionary contain extension UID and the last time a client log was uploaded 
        /// </summary>
        Dictionary<string, DateTime> _lastLogCollected = new Dictionary<string, DateTime>();

        /// <summary>
        /// One token shared by every pending delay, so a single Cancel on shutdown ends all the
        /// waits at once; once cancelled it stays cancelled.
        /// </summary>
        CancellationTokenSource _cancellationExtensionLog = new CancellationTokenSource();

        /// <summary>
        ///  avoid uploading client logs if we failed uploading the extension crash log
        /// </summary>
        private bool _disableCrashUpload;

        private ExtensionCrashHandler()
        {
            LoginSession.Instance.IxneviaShuttingDown += IxneviaShuttingDown;
        }

        /// <summary>
        /// Delay tasks whose continuation has not finished yet; the shutdown handler polls its
        /// Count to know when reports are done.
        /// </summary>
        List<Task> _pendingTasks = new List<Task>();

        /// <summary>
        /// Serialises UploadLogs so uploads for crashes handled at the same time run one after
        /// another.
        /// </summary>
        object _sync = new object();

        /// <summary>
        /// Returns at once during shutdown or when the extension has no data; otherwise it records
        /// the time and runs HandleExtenionCrash after the delay, on a pool thread. Example:
        /// crashes of one UID at 0 s, 30 s and 70 s: the first is scheduled and the second is
        /// dropped because 30 ≤ 60. The third is dropped as well, because the first handling
        /// rewrites the timestamp when it finishes, at 45 s or later.
        /// </summary>
        public void OnExtensionCrash(ExtensionWebApp extension, ProcessTerminationStatus? terminationStatus, string reason = "", int? pid = null)
        {
            if (IsShuttingDown())
            {
                // shutting down
                return;
            }
            if (extension?.ExtensionData == null)
            {
                return;
            }

            var uid = extension.ExtensionData.UID;
            // A pid from the caller wins; otherwise the extension's last known process id is used.
            var processId = pid ?? extension.LastProcessId;
            // The test is strict, so a crash exactly 60 seconds after the recorded time is still
            // throttled.
            if ((!_lastLogCollected.ContainsKey(uid)) ||
                (DateTime.Now - _lastLogCollected[uid]).TotalSeconds > kIntervalBettwenLogs)
            {
                // Stored before the delay, so repeated crash signals during the wait are
                // throttled, and IsFalsePositiveCrash later compares the helper crash time with
                // this moment.
                _lastLogCollected[uid] = DateTime.Now;

                // If the helper process crashed the extension will be detached as well.
                // To avoid reporting such false positives we wait before we report the crash.
                var pendingTask = Task.Delay(kReportCrashDelayMS, _cancellationExtensionLog.Token);
                // Registered before the continuation is attached so the shutdown handler counts
                // it; the continuation removes it in finally, whatever the outcome.
                AddTask(pendingTask);

                // we want to execute send crash analytics event when OW close. 
                // cont send it when OW will resatrt so there will be no false positive reporting
                pendingTask.ContinueWith(t =>
                {
                    try
                    {
                        // ContinueWith with no options also runs after cancellation, so this check
                        // decides: a shutdown that is not an upgrade drops the report, while an
                        // upgrade reports at once without waiting out the delay.
                        if (t.IsCanceled && !_executePendingTaskOnShutdown)
                        {
                            // we got OW shutdown before the timeout, do not sent report
                            return;
                        }

                        HandleExtenionCrash(extension, processId, terminationStatus, reason);
                    }
                    finally
                    {
                        RemoveTask(pendingTask);
                    }
                });
            }
        }

        internal bool QueryServerForExtensionLogs(ExtensionWebApp extension, ODKv2API.UploadClientLogsOptions options, out CrashResponse response)
        {
            response = null;
            if (extension == null)
            {
                return false;
            }

            return QueryServerForExtension(extension, k_ExtensionLogsUrl, string.Empty, options, out response);
        }
        #region Shutdown
        private void IxneviaShuttingDown(object sender, IxneviaShutdownEventArgs args)
        {
            try
            {
                // Order matters: the flag must be set before Cancel, because cancelling wakes the
                // continuations, which read it.
                _executePendingTaskOnShutdown = args.Reason == ShutdownReason.Upgrade || args.Reason == ShutdownReason.UpgradeHelper;

                _cancellationExtensionLog.Cancel();

                // A shutdown that is not an upgrade returns without waiting, since its
                // continuations will drop their reports.
                if (!_executePendingTaskOnShutdown || _pendingTasks.Count == 0)
                {
                    return;
                }

                s_Logger.LogWarning($"waiting for pending crash anayltics {_pendingTasks.Count}");
                DateTime startWait = DateTime.Now;
                // Polls on the calling thread in 10 ms steps for up to 45 seconds, letting
                // continuations finish their queries and uploads while shutdown is held.
                while (_pendingTasks.Count > 0 && (DateTime.Now - startWait).TotalMilliseconds < kReportCrashDelayMS)
                {
                    // we can not use Task whaite, since we are using the main thread. delay to let thr OW close by itself
                    Thread.Sleep(10);
                }

                if (_pendingTasks.Count != 0)
                {
                    s_Logger.LogError("waiting for pending crash analytics timeout");
                }
            }
            catch
            {
            }
        }

        private void AddTask(Task task)
        {
            try
            {
                // The list itself is the lock, because RemoveTask runs on pool threads.
                lock (_pendingTasks)
                {
                    _pendingTasks.Add(task);
                }
            }
            catch { }
        }

        private void RemoveTask(Task task)
        {
            try
            {
                lock (_pendingTasks)
                {
                    _pendingTasks.Remove(task);
                }
            }
            catch { }
        }

        private bool IsShuttingDown()
        {
            try
            {
                return LoginSession.Instance.IsShuttingDown;
            }
            catch
            {
            }

            // If the session cannot be read, the process is treated as shutting down, so
            // OnExtensionCrash does nothing.
            return true;
        }
        #endregion

        /// <summary>
        /// Their ToString() names become the reason string sent to the server.
        /// </summary>
        private enum ExtensionCrashReason
        {
            PluginCrash,
            CEFCrash,
            RendererError
        }

        /// <summary>
        /// Runs on a pool thread after the delay. It settles the reason, filters false positives,
        /// sends tracking, then asks the server and uploads when allowed. Every exception is
        /// swallowed, and finally always stamps the UID with the finish time, which restarts the
        /// throttle window.
        /// </summary>
        private void HandleExtenionCrash(
            ExtensionWebApp extension, 
            int processId, 
            ProcessTerminationStatus? terminationStatus, 
            string reason = "")
        {
            try
            {
                if (string.IsNullOrEmpty(reason))
                {
                    // Only reached when the caller gave no reason; reason stays empty if no dump
                    // or error file names the crash.
                    FindCrashReason(extension, processId, ref reason);
                }

                var reasonByFile = !string.IsNullOrEmpty(reason);

                // The false-positive check applies only when no crash file was found.
                if (!reasonByFile && IsFalsePositiveCrash(extension))
                {
                    return;
                }

                // Falls back to the name of the termination status, or to an empty string when the
                // status is null.
                if (!reasonByFile)
                {
                    // we didn't find a specific reason
                    reason = terminationStatus?.ToString() ?? string.Empty;
                }

                // Tracking is sent for every crash that gets this far, even when uploads are
                // disabled, privacy forbids them, or the server declines.
                ExtensionCrashedTracking(extension.ExtensionData);

                // did we fail report the previous log? dont spam the server
                if (_disableCrashUpload)
                {
                    return;
                }

                // User may have disabled mode extension crash. 
                if (!PrivacyHelper.ModeAllowed(PrivacyMode.extension_crash, showMessageBox: false))
                {
                    return;
                }

                // ask the server if we want to upload the logs
                CrashResponse queryServerResponse = null;
                // A blocking POST with up to three response attempts; a false result or a null
                // response ends handling without any upload.
                if (!QueryServerForExtension(extension, k_ExtensionCrashUrl, reason, new ODKv2API.UploadClientLogsOptions(), out queryServerResponse) ||
                    queryServerResponse == null)
                {
                    return;
                }

                if (!queryServerResponse.SendLogs)
                {
                    s_Logger.LogInfo("Dismiss extension crash log for:" + extension.ExtensionData.UID);
                    return;
                }

                // Which of the two uploads run depends on the URLs in this response.
                UploadLogs(extension, processId, queryServerResponse);
            }
            catch
            {
            }
            finally 
            {
                try
                {
                    // Stamping here, after handling that may have taken minutes, moves the
                    // throttle window forward to the finish time.
                    _lastLogCollected[extension.ExtensionData.UID] = DateTime.Now;
                }
                catch
                {
                }
                
            }
        }

        /// <summary>
        /// Checks the evidence in a fixed order and stops at the first hit: a Windows dump of the
        /// renderer process, then a crashpad metadata file for the pid, then a renderer error log.
        /// Any exception leaves reason as it was.
        /// </summary>
        private void FindCrashReason(ExtensionWebApp extension, int processId, ref string reason)
        {
            try
            {
                string path = GetWindowsCrashDumpFilePath(extension, processId);

                if (!string.IsNullOrEmpty(path))
                {
                    reason = ExtensionCrashReason.PluginCrash.ToString();
                    return;
                }

                path = GetCefCrashHandlerDumpFilePath(processId);
                if (!string.IsNullOrEmpty(path))
                {
                    reason = ExtensionCrashReason.CEFCrash.ToString();
                    return;
                }


                path = GetRendererErroFile(processId);
                if (!string.IsNullOrEmpty(path))
                {
                    reason = ExtensionCrashReason.RendererError.ToString();
                }
            }
            catch 
            { 
            }
        }

        /// <summary>
        /// Compares the time this crash was recorded with the helper manager's last crash time.
        /// Example: crash recorded at 0 s and helper crash at 50 s gives 50,000 ms, within 45,000 +
        /// 10,000 = 55,000, so the crash is dropped; a helper crash 60 s away lets it through.
        /// </summary>
        private bool IsFalsePositiveCrash(ExtensionWebApp extension)
        {
            // logic to detect false positive extension crash
            // in case the helper process crashed close to the extension crash
            // we want to threat this as a false positive.
            var lastAppTest = _lastLogCollected[extension.ExtensionData.UID];


            var crashTime = IxneviaHelpersProcesesManager.Instance.LastCrashTime;
            // Duration() takes the absolute value, so a helper crash before or after the extension
            // crash counts the same.
            var diff = (crashTime - lastAppTest).Duration();

            if (diff.TotalMilliseconds <= kReportCrashDelayMS + 10000)
            {
                s_Logger.LogWarning("False positive extension '" + extension.ExtensionData.DisplayName + "' crash (helper disconnect)!");

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends a stat keyed by UID and version, and an analytics counter of 1 with id, channel
        /// and version. Example: UID abc with version 1.2.3 gives the stat value abc.1_2_3, as the
        /// dots of the version become underscores. Errors are logged and not thrown.
        /// </summary>
        protected void ExtensionCrashedTracking(IExtensionData extData)
        {
            try
            {
                string sVersion = getVersionString(extData);
                var loginSession = LoginSession.Instance;

                loginSession.IxneviaTracking.TrackStats(eIxneviaTracking.UserApp_Crashed, extData.UID + "." + sVersion.Replace(".", "_"));

                var appCrashed = LoginSession.Instance.IxneviaService;

                appCrashed.SendAnalyticsCounterAsync(eIxneviaAnalytics.ExtensionThatCrashedSincePreviousSessions, 1, new Dictionary<string, string>
                {
                    { "id", extData.UID },
                    { "app_channel", LoginSession.Instance.NewSettingManager.GetExtensionChannel(extData.UID) },
                    { "version", sVersion }
                });
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("error sending extension crash '" + extData?.UID + "' ", ex);
            }
        }

        /// <summary>
        /// Builds a CrashRequest from the extension, session and settings, posts it as UTF-8 JSON
        /// with a 60 s timeout, then hands reading to QueryServerRespose. Any exception, including
        /// a network failure while writing, is logged and gives false.
        /// </summary>
        private bool QueryServerForExtension(
            ExtensionWebApp extension, 
            string url, 
            string reason, 
            ODKv2API.UploadClientLogsOptions options, 
            out CrashResponse response)
        {
            response = null;
            try
            {
                WebRequest request = WebRequest.Create(url);

                request.Timeout = 60000;
                request.Method = "POST";

                // Falls back to the last stored user name when nobody is logged in.
                var userName = LoginSession.Instance.NewLoginService.Username;
                if (string.IsNullOrEmpty(userName))
                {
                    // if we didnt found a logged in user get last ixnevia username
                    userName = SettingsBL.StaticGeneral.OW_Name.Value;
                }

                var data = new CrashRequest
                {
                    uid = extension.ExtensionData.UID,
                    version = extension.ExtensionData.Version?.ToString(),
                    ixneviaVersion = LoginSession.CurrentVersion,
                    muid = LoginSession.Instance.IxneviaService?.API?.MachineGuid,
                    username = userName,
                    reason = reason ?? string.Empty,
                    filePrefix = options?.FilePrefix ?? string.Empty,
                    muidV2 = MuidHelper.MUIDV2
                };

                byte[] byteArray = Encoding.UTF8.GetBytes(data.GetJson());

                request.ContentType = "application/json";
                // ContentLength is the byte count of the UTF-8 body, not the string length, so
                // names with non-ASCII characters still match.
                request.ContentLength = byteArray.Length;

                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Flush();
                    dataStream.Close();
                }

                return QueryServerRespose(extension, request, out response);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("QueryServerForExtension fail for extension" + extension.ExtensionData.UID, ex);
                return false;
            }
        }

        /// <summary>
        /// Tries up to three times. Only 200 and 204 are read: the body is parsed as CrashResponse
        /// and the method returns at once, true only for a non-null result, while a parse exception
        /// ends it with false and no retry. Other statuses and exceptions, including the
        /// WebException GetResponse throws for error statuses, are logged and the loop goes on.
        /// </summary>
        private bool QueryServerRespose(ExtensionWebApp extension, WebRequest request, out CrashResponse responseData)
        {
            responseData = null;

            if (request == null)
            {
                return false;
            }

            for (int retries = 0; retries < kResposeRetries; ++retries)
            {
                try
                {
                    using (WebResponse response = request.GetResponse())
                    {
                        var status = ((HttpWebResponse)response).StatusCode;
                        switch (status)
                        {
                            case HttpStatusCode.OK:
                            case HttpStatusCode.NoContent:
                                using (var streamReader = new StreamReader(((HttpWebResponse)response).GetResponseStream()))
                                {
                                    var content = streamReader.ReadToEnd();
                                    try
                                    {
                                        responseData = DataBase<CrashResponse>.GetFromJson(content);
                                        return responseData != null;
                                    }
                                    catch (Exception ex)
                                    {
                                        s_Logger.LogErrorEx($"fail to parse response for [{extension.ExtensionData.UID}]: {content}", ex);
                                        return false;
                                    }
                                }

                            default:
                                break;
                        }
                        s_Logger.LogError($"Extension crash Serve response ({retries + 1}/{kResposeRetries} [{extension.ExtensionData.UID}] error: {status.ToString()} [url:{request.RequestUri.ToString()}] ");
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx($"QueryServerRespose error [{extension.ExtensionData.UID}]", ex);
                }

            }
            return responseData != null;
        }

        /// <summary>
        /// Holds _sync for the whole upload, so the upload for a second crash waits here. Client
        /// logs go when SendUrl is set and extension logs when sendOwnLogsUrl is set; both, one or
        /// neither may run.
        /// </summary>
        private void UploadLogs(ExtensionWebApp extension, int processId, CrashResponse response)
        {
            lock (_sync)
            {
                try
                {
                    if (!string.IsNullOrEmpty(response.SendUrl))
                    {
                        UploadAllClientLogs(extension, processId, response);
                    }

                    if (!string.IsNullOrEmpty(response.sendOwnLogsUrl))
                    {
                        UploadExtensionLogs(extension, processId, response);

                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx($"UploadLogs extension[{extension.ExtensionData.UID}] crash log error", ex);
                }
            }
        }

        /// <summary>
        /// Zips the extension's own log folders into memory and PUTs them to sendOwnLogsUrl;
        /// nothing is sent when there is nothing to zip.
        /// </summary>
        private void UploadExtensionLogs(ExtensionWebApp extension, int processId, CrashResponse response)
        {
            try
            {
                using (MemoryStream mem = new MemoryStream())
                {
                    if (!ZipExtensionLogsFolder(mem, extension, processId, response))
                    {
                        return;
                    }

                    // Saving leaves the position at the end, and UploadStream reads from the
                    // current position, so without rewinding it would send no bytes against a
                    // non-zero ContentLength.
                    mem.Seek(0, SeekOrigin.Begin);

                    s_Logger.LogInfo($"update extension[{extension.ExtensionData.UID}] crash log size: {mem.Length}");
                    UploadStream(mem, extension.ExtensionData.UID, response.sendOwnLogsUrl);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx(string.Concat("error uploading '", extension.ExtensionData.UID, "' app crash logs"), ex);
            }
        }

        /// <summary>
        /// Same steps as UploadExtensionLogs, but with the general client log zip and SendUrl.
        /// </summary>
        private void UploadAllClientLogs(ExtensionWebApp extension, int processId, CrashResponse response)
        {
            try
            {
                using (MemoryStream mem = new MemoryStream())
                {
                    if (!ZipLogFolder(extension, mem, processId))
                    {
                        return;
                    }

                    mem.Seek(0, SeekOrigin.Begin);

                    s_Logger.LogInfo("update extension [" + extension.ExtensionData.UID + "] " +
                        $"crash log size: {mem.Length}");

                    UploadStream(mem, extension.ExtensionData.UID, response.SendUrl);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("error uploading " + extension.ExtensionData.UID + " app client logs ", ex);
            }
        }

        /// <summary>
        /// PUTs the stream in 1 KB chunks with write buffering off, so the bytes written must equal
        /// ContentLength; that holds because both come from the stream, rewound to 0. A non-200
        /// status is only logged, and exceptions go to the caller.
        /// </summary>
        private void UploadStream(MemoryStream memoryStream, string uid, string url)
        {
            var request = WebRequest.Create(url) as HttpWebRequest;

            request.AllowWriteStreamBuffering = false;
            request.AllowReadStreamBuffering = false;
            request.Method = "PUT";
            request.Timeout = 3600000; // 60 mins
            request.ContentLength = memoryStream.Length;
            using (var writeStream = request.GetRequestStream())
            {
                const int totalBufferBytes = 1024;
                byte[] buffer = new byte[totalBufferBytes];
                int writtenBytes = 0;
                while ((writtenBytes = memoryStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    writeStream.Write(buffer, 0, writtenBytes);
                }
            }
            using (var response = request.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    s_Logger.LogError($"Error sending log files [{uid}] to {url} status {response.StatusCode}");
                }
            }
        }

        private void ReportServerAfterUpload(ExtensionWebApp extension, CrashResponse response)
        {

        }

        /// <summary>
        /// Builds the client log zip: selected log files at the root, the app log folder under
        /// Apps, CEF crash metadata and dump, the Windows dump, and the extension's own files.
        /// PostUploadCrashLogs runs in finally whether or not zipping worked; the result is true
        /// only after Save succeeds.
        /// </summary>
        private bool ZipLogFolder(ExtensionWebApp extension, Stream stream, int processId)
        {
            try
            {
                if (stream == null)
                {
                    return false;
                }

                // don't upload too many files
                var files = IxneVia.Client.CommonUtils.Logging.LogItemsService.GetLogsFilesToUpload(CommonConfiguration.LogsFolder, 3, true);
                using (var zipFile = new Ionic.Zip.ZipFile())
                {
                    zipFile.AddFiles(files, ".");
                    if (Directory.Exists(CommonConfiguration.AppsLogsFolder))
                    {
                        try
                        {
                            // it might fail beacsue the ActivityLogs folder might be locked and has logs file from today
                            zipFile.AddDirectory(CommonConfiguration.AppsLogsFolder, "Apps");
                        }
                        catch { }
                    }

                    ZipMetaDataAndCrashDump(zipFile, processId);
                    ZipWindowErrorCrashDump(zipFile, extension, processId);
                    extension.AddFilesToCrashLog(zipFile, processId);

                    zipFile.Save(stream);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("fail to zip log folder", ex);
                return false;
            }
            finally
            {
                extension?.PostUploadCrashLogs();
            }

            return true;
        }

        /// <summary>
        /// Adds log files from the folders named after the extension's display name and its name,
        /// plus the renderer error log. False if the app log root is missing, neither folder
        /// exists, or zipping throws.
        /// </summary>
        private bool ZipExtensionLogsFolder(Stream stream, ExtensionWebApp extension, int processId, CrashResponse response)
        {
            if (stream == null || extension == null)
            {
                return false;
            }

            try
            {
                if (!Directory.Exists(CommonConfiguration.AppsLogsFolder))
                {
                    return false;
                }
                var displayNamePath = Path.Combine(CommonConfiguration.AppsLogsFolder, extension.ExtensionData.DisplayName);
                var namePath = Path.Combine(CommonConfiguration.AppsLogsFolder, extension.ExtensionData.Name);

                // Inside, the non-short-circuit | calls AddFolderToZip for both paths even when
                // the first succeeds, and the zip is abandoned only when neither folder was added.
                // Example: only the name folder exists, so false | true gives true.
                using (var zipFile = new Ionic.Zip.ZipFile())
                {
                    // don't upload too many files
                    if (!(AddFolderToZip(zipFile, displayNamePath) |
                          AddFolderToZip(zipFile, namePath)))
                    {
                        return false;
                    }

                    // Called for its side effect of adding the error log to the zip; the returned
                    // path is ignored.
                    GetRendererErroFile(processId, zipFile);

                    zipFile.Save(stream);
                }

            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to zip apps log folder", ex);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Adds the Windows dump of the renderer process under crash, unless the folder is missing,
        /// the pid is 0, no file exists, or the dump is over 80 MiB (83,886,080 bytes). Failures
        /// are logged as warnings.
        /// </summary>
        private void ZipWindowErrorCrashDump(Ionic.Zip.ZipFile zip, ExtensionWebApp extension, int processId)
        {
            try
            {
                if (!Directory.Exists(CommonConfiguration.AppsWindowsCrashDumpFolder))
                {
                    return;
                }

                if (processId == 0)
                {
                    return;
                }

                string filePath = GetWindowsCrashDumpFilePath(extension, processId);

                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }

                FileInfo info = new FileInfo(filePath);

                //larger the 80M user need to debug
                const long largerFileSizeThreshold = 80 * 1024 * 1024;
                if (info.Length > largerFileSizeThreshold)
                {
                    return;
                }

                zip.AddFile(filePath, "\\crash");
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("add dmp file error: " + processId, ex);
            }
        }

        /// <summary>
        /// Wraps the CEF lookup, which has no try of its own, so a bad metadata file does not stop
        /// the rest of the zip.
        /// </summary>
        private void ZipMetaDataAndCrashDump(Ionic.Zip.ZipFile zip, int processId)
        {
            try
            {
                GetCefCrashHandlerDumpFilePath(processId, zip);
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("ZipMetaDataAndCrashDump error:" + processId, ex);
            }
        }

        /// <summary>
        /// False for a null zip, a missing folder or any exception; otherwise adds the files chosen
        /// by the log service, with count argument 3, at the zip root.
        /// </summary>
        private static bool AddFolderToZip(Ionic.Zip.ZipFile zip, string folder)
        {
            try
            {
                if (zip == null)
                {
                    return false;
                }
                if (!Directory.Exists(folder))
                {
                    return false;
                }

                var files = LogItemsService.GetLogsFilesToUpload(folder, 3, false);
                zip.AddFiles(files, ".");
                return true;
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Serves two uses: without a zip it only reports whether
        /// IxneviaBrowserError_&lt;pid&gt;.log exists in the logs folder, and with one it also adds
        /// that file. Null when the file is absent or on error.
        /// </summary>
        private static string GetRendererErroFile(int processId, Ionic.Zip.ZipFile zip = null)
        {
            try
            {
                string filename = $"IxneviaBrowserError_{processId}.log";

                string filePath = Path.Combine(CommonConfiguration.LogsFolder, filename);
                if (!File.Exists(filePath))
                {
                    return null;
                }
                zip?.AddFile(filePath);
                return filePath;
            }
            catch
            { }

            return null;
        }

        /// <summary>
        /// Finds the crashpad metadata file &lt;pid&gt;.json, reads its filename property and
        /// resolves that name inside the same folder. With a zip, the metadata is added even when
        /// the dump itself is missing. There is no try, so malformed JSON or IO errors reach the
        /// caller.
        /// </summary>
        private static string GetCefCrashHandlerDumpFilePath(int processId, Ionic.Zip.ZipFile zip = null)
        {
            if (!Directory.Exists(CommonConfiguration.CrashPadFolder))
            {
                return null;
            }

            // path to the metadata file that was created with process crash
            string crashMetadataFile = Path.Combine(CommonConfiguration.CrashPadFolder, processId + ".json");
            if (!File.Exists(crashMetadataFile))
            {
                return null;
            }

            zip?.AddFile(crashMetadataFile, "\\crash");

            // parse the file to get the path of the dump file
            var jsonAdapter = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(crashMetadataFile));

            if (jsonAdapter == null)
            {
                return null;
            }

            Newtonsoft.Json.Linq.JToken filePath = null;
            if (!jsonAdapter.TryGetValue("filename", out filePath) || filePath == null)
            {
                return null;
            }

            string fullPath = Path.Combine(CommonConfiguration.CrashPadFolder, (string)filePath);
            if (!File.Exists(fullPath))
            {
                return null;
            }

            zip?.AddFile(fullPath, "\\crash");

            return fullPath;
        }

        /// <summary>
        /// Looks for &lt;renderer process name&gt;.exe.&lt;pid&gt;.dmp in the Windows dump folder;
        /// a pid of 0 or any error gives null.
        /// </summary>
        private static string GetWindowsCrashDumpFilePath(ExtensionWebApp extension, int processId)
        {
            try
            {
                if (processId == 0)
                {
                    return null;
                }

                var path = Path.Combine(CommonConfiguration.AppsWindowsCrashDumpFolder, $"{extension.GetRendererProcessName()}.exe.{processId}.dmp");
                if (!new System.IO.FileInfo(path).Exists)
                {
                    return null;
                }
                return path;
            }
            catch { }
            return null;
        }

        private static string getVersionString(IExtensionData data)
        {
            try
            {
                // every extension that can crashing needs to have version
                return data.Version?.ToString() ?? "0.0.0.0";
            }
            catch { }
            return "0.0.0.0";
        }
    }
}
