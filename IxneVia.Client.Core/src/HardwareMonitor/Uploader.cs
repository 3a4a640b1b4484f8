/*
 * Uploads one match's recorded data in the background: a GET asks the hardware-stats service for
 * an upload target, then the match JSON is gzip-compressed and sent with PUT to the returned URL.
 * UploadMatch starts the work on the thread pool and handles errors, RequestTargetAndUpload
 * performs the request, DoUploadMatchInfo serializes and compresses, and UploadStream sends the
 * bytes. Failures at each stage are caught and passed to ReportFauiler with a stage-specific error
 * type instead of reaching the caller.
 */
using Ionic.Zlib;
using Newtonsoft.Json;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.HardwareMonitor.Structures;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace IxneVia.Client.Core.HardwareMonitor
{
    public sealed class Uploader
    {
        #region Const and Readonly
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// The placeholders are, in order: the client phase percentage, the machine GUID, the game
        /// id and the client version.
        /// </summary>
        private const string kHardwareBaseUrl = "https://api.hwstats.example/users/Hardware/events?percentage={0}&muid={1}&gameid={2}&version={3}";
        #endregion
        public static void UploadMatch(MatchInfo matchInfo)
        {
            // The caller returns at once; all the work, including the null check, runs on a
            // thread-pool task.
            Task.Run(() =>
                {
                    if (matchInfo == null)
                        return;

                    var monitor = matchInfo.ProcessesMonitor;
                    try
                    {
                        // ProcessesMonitor is detached so the uploaded JSON leaves out per-process
                        // data, and the finally block puts it back whether or not the upload
                        // succeeds. Until then, other code reading this MatchInfo sees it as null.
                        matchInfo.ProcessesMonitor = null;
                        RequestTargetAndUpload(matchInfo);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarningEx("upload match info request failure.", ex);
                        ReportFauiler(ReportErrorType.RequestError);
                    }
                    finally
                    {
                        matchInfo.ProcessesMonitor = monitor;
                    }
                });
        }

        /// <summary>
        /// Runs synchronously; any status other than 200 or 204 throws and is
        /// handled by the caller's catch.
        /// </summary>
        private static void RequestTargetAndUpload(MatchInfo matchInfo)
        {
            var phase = PartnersHelper.PersistClientPhasePrecent();
            var muid = LoginSession.Instance.IxneviaService.API.MachineGuid;
            var version = "0.300.0.11";
            var requestUrl = string.Format(kHardwareBaseUrl, phase,
                                muid, matchInfo.GameId, version);
            var targetRequest = WebRequest.Create(requestUrl);
            targetRequest.Method = "GET";
            // GetResponse throws a WebException for error statuses; like the status exception
            // thrown below, it reaches the RequestError catch in UploadMatch.
            using (WebResponse response = targetRequest.GetResponse())
            {
                var status = ((HttpWebResponse)response).StatusCode;
                switch (status)
                {
                    case HttpStatusCode.OK:
                    case HttpStatusCode.NoContent:
                        try
                        {
                            var targetJson = string.Empty;
                            using (StreamReader reader = new StreamReader(((HttpWebResponse)response).GetResponseStream()))
                            {
                                targetJson = reader.ReadToEnd();
                                // The machine GUID is written into the match just before the match
                                // is serialized for upload.
                                matchInfo.MUID = muid;
                                var uploadInfo = JsonUtils.Deserialize<UploadTargetInfo>(targetJson, false, false);
                                DoUploadMatchInfo(matchInfo, uploadInfo);
                            }
                        }
                        catch (Exception)
                        {
                            // A reading or parsing error here, or the exception DoUploadMatchInfo
                            // throws for a null target, is reported as a response error and ends
                            // the call normally.
                            ReportFauiler(ReportErrorType.ResponseError);
                        }
                        return;
                }
                throw new Exception("Received Status Code: " + status);
            }
        }

        private static void DoUploadMatchInfo(MatchInfo matchInfo, UploadTargetInfo updateData)
        {
            // A missing target counts as an error, but an empty URL means there is nothing to
            // upload, so the method returns quietly.
            if (updateData == null)
                throw new Exception("result error");
            if (string.IsNullOrEmpty(updateData.URL))
                return;
            try
            {
                // Serialization and compression failures are reported as a stream-generation
                // error; UploadStream handles its own failures.
                var content = JsonUtils.Serialize(matchInfo);
                byte[] compress = CompressString(content);
                UploadStream(updateData.URL,compress);
            }
            catch (Exception)
            {
                ReportFauiler(ReportErrorType.GenerateStreamError);
            }
        }

        private static void UploadStream(string url, byte[] compress)
        {
            try
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "PUT";
                // HttpWebRequest.Timeout is in milliseconds, so this allows one hour.
                request.Timeout = 3600000;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(compress, 0, compress .Length);
                }
                using (var result = request.GetResponse() as HttpWebResponse)
                {
                    // Statuses up to 202 Accepted pass. Any higher code that does not throw is
                    // logged and reported as a server error, while error statuses that make
                    // GetResponse throw land in the catch below.
                    if (result.StatusCode > HttpStatusCode.Accepted)
                    {
                        _logger.LogWarning(string.Format("Error update match info to {0} status {1}", url, result.StatusCode));
                        ReportFauiler(ReportErrorType.UploadServerError);
                    }
                }
            }
            catch (Exception)
            {
                ReportFauiler(ReportErrorType.UploadError);
            }
        }

        private static byte[] CompressString(string json)
        {
            return CompressString(json, Encoding.UTF8);
        }

        private static byte[] CompressString(string json, Encoding encoding)
        {
            return Compress(encoding.GetBytes(json));
        }

        private static byte[] Compress(byte[] data)
        {
            using (MemoryStream compressedMS = new MemoryStream())
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (var gzs = new GZipStream(compressedMS, Ionic.Zlib.CompressionMode.Compress))
                    {
                        // Disposing the gzip stream flushes the last compressed bytes and the
                        // trailer, so the result is read only after the inner using block ends;
                        // MemoryStream.ToArray still works after the stream is closed.
                        ms.CopyTo(gzs);
                    }
                }
                return compressedMS.ToArray();
            }
        }

        private static void ReportFauiler(ReportErrorType error)
        {
        }

        private enum ReportErrorType
        {
            RequestError,
            ResponseError,
            GenerateStreamError,
            UploadError,
            UploadServerError
        }

        /// <summary>
        /// Newtonsoft can fill these private setters because the properties carry JsonProperty
        /// attributes.
        /// </summary>
        private class UploadTargetInfo
        {
            [JsonProperty("uploadUrl")]
            public string URL { get; private set; }
            [JsonProperty("expiration")]
            public long Expiration { get; private set; }
        }
    }
}
