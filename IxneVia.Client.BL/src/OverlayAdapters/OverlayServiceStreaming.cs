/*
 * Passes the app's streaming and recording requests to OWServerCLIWrapper and keeps the list of
 * video encoders the backend can use. QuerySupportedVideoEncoders sends a JSON command, and calls
 * within 30 seconds of the last sent query return false without sending. The reply arrives later
 * through HandleEvent, which parses it on the thread pool, updates the shared static encoder
 * catalog, publishes it as the cache and raises SupportedVideoEncodersEvent. The encoder lookups
 * read that cache, which stays null until the first reply is processed. The start, update and stop
 * calls convert the app's option objects into the wrapper's types and pass them on.
 */
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.OWCommandLine;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using OWServerCLIWrapper;
using OWServerCLIWrapper.Streaming;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace IxneVia.Client.BL.OverlayAdapters
{
	public class OverlayServiceStreaming : OverlayServiceEventHandler, IOverlayServiceStreaming
	{
        /// <summary>
        /// Shape of one entry in the reply's "encoders" array, filled by JToken.ToObject. Type is
        /// the backend's encoder id and becomes the dictionary key, while Valid and Code feed the
        /// catalog's valid flag and error fields.
        /// </summary>
        private class EncoderInfo
        {
            public string Type { get; set; }
            public string Description { get; set; }
            public string Status { get; set; }
            public bool Valid { get; set; }
            public string Code { get; set; }
        }

        /// <summary>
        /// Class and method names of the query command; the method name is also the event name
        /// matched in HandleEvent.
        /// </summary>
        private const string kClassStreaming = "Streaming";
        private const string kMethodQueryEncoders = "QuerySupportedEncoders";
        private const string kFieldEncoders = "encoders";
        private const string kSupportedEncoder = "True";
        private const string kNotSupportedEncoder = "not supported";
        /// <summary>
        /// Backend encoder ids; a catalog entry is enabled only when its type equals a Type string
        /// in the query reply.
        /// </summary>
        private const string kVideoEncoderX264 = "obs_x264";
        private const string kVideoEncoderQuickSync = "obs_qsv11_v2";
        private const string kVideoEncoderQuickSyncOld = "obs_qsv11";
        private const string kVideoEncoderQuickSync_HEVC = "obs_qsv11_hevc";
        private const string kVideoEncoderQuickSync_AV1 = "obs_qsv11_av1";
        private const string kVideoEncoderAMF = "h264_texture_amf";
        private const string kVideoEncoderAMF_HEVC = "h265_texture_amf";
        private const string kVideoEncoderAMF_AV1 = "av1_texture_amf";
        private const string kVideoEncoderNVENCNew = "jim_nvenc";
        private const string kVideoEncoderNVENC_HEVC = "jim_hevc_nvenc";
        private const string kVideoEncoderNVENC_AV1 = "jim_av1_nvenc";

        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Only these three H.264 ids count for IsGpuEncoderSupported; the HEVC and AV1 GPU
        /// encoders are not listed, so they never make it return true.
        /// </summary>
        private readonly static string[] kGpuEnncoders = new string[] {
                kVideoEncoderAMF,            
                kVideoEncoderNVENCNew,
                kVideoEncoderQuickSync,
            };

        /// <summary>
        /// Static, so every instance shares it, and UpdateEncoders writes enabled, valid, type and
        /// the error fields into these same entries. presets and rateControls list C# enum member
        /// names, the same text that Enum.TryParse in the config classes accepts.
        /// </summary>
        private static readonly List<EncoderData> _supportedEncoders = new List<EncoderData>
        {
            new EncoderData {
                // When the reply lacks this id, the older ids in obsOldTyps are tried; a match
                // replaces type in this shared entry, where it stays for later queries.
                type = kVideoEncoderQuickSync,
                obsOldTyps = new HashSet<string> { kVideoEncoderQuickSyncOld },
                name = EncoderConfig.eEncoderName.INTEL.ToString(),
                display_name = "Intel® Quick Sync (uses iGPU)",
                presets = Enum.GetNames(typeof(EncoderConfigIntel.eTargetUsage)),
                rateControls = Enum.GetNames(typeof(eStreamEncoderRateControlIntel)),
            },
            new EncoderData {
                type = kVideoEncoderQuickSync_HEVC,
                name = EncoderConfig.eEncoderName.INTEL_HEVC.ToString(),
                display_name = "Intel® Quick Sync HEVC (uses iGPU)",
                presets = Enum.GetNames(typeof(EncoderConfigIntel.eTargetUsage)),
                rateControls = Enum.GetNames(typeof(eStreamEncoderRateControlIntel)),
            },
            new EncoderData {
                type = kVideoEncoderQuickSync_AV1,
                name = EncoderConfig.eEncoderName.INTEL_AV1.ToString(),
                display_name = "Intel® Quick Sync AV1 (uses iGPU)",
                presets = Enum.GetNames(typeof(EncoderConfigIntel.eTargetUsage)),
                rateControls = Enum.GetNames(typeof(eStreamEncoderRateControlIntel)),
            },
            new EncoderData {
                type = kVideoEncoderX264,
                name = EncoderConfig.eEncoderName.X264.ToString(),
                display_name = "X264 (uses CPU)",
                presets = Enum.GetNames(typeof(EncoderConfigX264.ePreset)),
                rateControls = Enum.GetNames(typeof(eStreamEncoderRateControl_x264))
            },
            new EncoderData {
                type = kVideoEncoderNVENCNew,
                name = EncoderConfig.eEncoderName.NVIDIA_NVENC_NEW.ToString(),
                display_name = "NVIDIA® NVENC New (uses GPU)",
                presets = Enum.GetNames(typeof(EncoderConfigNvidiaNvencH264.ePreset)),
                rateControls = Enum.GetNames(typeof(eStreamEncoderRateControl_NVIDIA)),
            },
            new EncoderData {
                type = kVideoEncoderNVENC_HEVC,
                name = EncoderConfig.eEncoderName.NVIDIA_NVENC_HEVC.ToString(),
                display_name = "NVIDIA® NVENC HEVC (uses GPU)",
                presets = Enum.GetNames(typeof(EncoderConfigNvidiaNvencH264.ePreset)),
                rateControls = Enum.GetNames(typeof(eStreamEncoderRateControl_NVIDIA)),
            },
            new EncoderData {
                type = kVideoEncoderNVENC_AV1,
                name = EncoderConfig.eEncoderName.NVIDIA_NVENC_AV1.ToString(),
                display_name = "NVIDIA® NVENC AV1 (uses GPU)",
                presets = Enum.GetNames(typeof(EncoderConfigNvidiaNvencH264.ePreset)),
                rateControls = Enum.GetNames(typeof(eStreamEncoderRateControl_NVIDIA))
            },
            new EncoderData {
                type = kVideoEncoderAMF,
                name = EncoderConfig.eEncoderName.AMD_AMF.ToString(),
                display_name = "AMD® HW H.264 (uses GPU)",
                presets = Enum.GetNames(typeof(EncoderConfigAmdAmf.ePreset)),
                rateControls = Enum.GetNames(typeof(eStreamEncoderRateControl_AMD_AMF))
            },
            new EncoderData {
                type = kVideoEncoderAMF_HEVC,
                name = EncoderConfig.eEncoderName.AMD_AMF_HEVC.ToString(),
                display_name = "AMD® HW H.265 (uses GPU)",
                presets = Enum.GetNames(typeof(EncoderConfigAmdAmf.ePreset)),
                rateControls = Enum.GetNames(typeof(eStreamEncoderRateControl_AMD_AMF))
            },
            new EncoderData {
                type = kVideoEncoderAMF_AV1,
                name = EncoderConfig.eEncoderName.AMD_AMF_AV1.ToString(),
                display_name = "AMD HW AV1 (uses GPU)",
                presets = Enum.GetNames(typeof(EncoderConfigAmdAmf.ePreset)),
                rateControls = Enum.GetNames(typeof(eStreamEncoderRateControl_AMD_AMF))
            },
        };

        /// <summary>
        /// Raised from a thread-pool thread after a reply has been applied to the cache.
        /// </summary>
        public event EventHandler<SupportedVideoEncodersEventArgs> SupportedVideoEncodersEvent;
        public override string ClassName { get { return kClassStreaming; } }

        private OWServerCLIWrapper.OWServerCLIWrapper _owservercliwrapper;
        /// <summary>
        /// JSON object mapping an encoder name to an array of GPU name strings; it is replaced only
        /// when a query is actually sent with a non-null argument.
        /// </summary>
        private JObject _encodersBlackList;
        /// <summary>
        /// Starts 30 seconds in the past so the first query is not held back by the throttle.
        /// </summary>
        private DateTime _lastTimeCheckedEncoders = DateTime.Now.AddSeconds(-30);
        /// <summary>
        /// Null until the first reply is processed, then the same list object as
        /// _supportedEncoders.
        /// </summary>
        private List<EncoderData> _supportedVideoEncodersCache;
        /// <summary>
        /// Lock object used around the throttle check, the cache publication and the locked
        /// lookups.
        /// </summary>
        private object _syncObject = new object();

        public OverlayServiceStreaming(OWServerCLIWrapper.OWServerCLIWrapper owservercliwrapper)
		{
            this._owservercliwrapper = owservercliwrapper;
		}
        
        public bool QuerySupportedVideoEncoders(JObject enodersBlacklist = null)
        {
            lock (this._syncObject)
            {
                // Example: after a query sent at 0 s, a call at 10 s returns false without
                // sending, and the first call after 30 s goes out.
                if ((DateTime.Now - _lastTimeCheckedEncoders).TotalSeconds < 30)
                {
                    return false;
                }
            }
            _lastTimeCheckedEncoders = DateTime.Now;
            // A null argument keeps the previously stored blacklist.
            if (enodersBlacklist != null)
            {
                _encodersBlackList = enodersBlacklist;
            }
            
            var command = JsonCommandHelper.CreateCommand(kClassStreaming, kMethodQueryEncoders);
            var strCommand = command.ToString(Newtonsoft.Json.Formatting.None);
            // The result only tells whether the command was sent; the encoder list arrives later
            // as a QuerySupportedEncoders event.
            return _owservercliwrapper.SendCommand(strCommand);            
        }

        public EncoderData[] GetSupportedVideoEncoders()
        {
            lock (this._syncObject)
            {
                // Returns a new array over the cached entries, or null before any reply.
                return _supportedVideoEncodersCache?.ToArray();
            }
        }

        public string GetSupportedEncoderId(string encoderName)
        {
            lock (this._syncObject)
            {
                // Matches only by name and ignores enabled and valid, unlike
                // GetSupportedEnabledEncoderId.
                return _supportedVideoEncodersCache?.FirstOrDefault(e => e.name == encoderName)?.type;
            }
        }

        public string GetSupportedEnabledEncoderId(string encoderName)
        {
            lock (this._syncObject)
            {
                // Requires the entry to be reported by the backend (enabled) and marked valid;
                // EncoderConfigFactory uses this lookup to decide whether it can build a config.
                return _supportedVideoEncodersCache?.FirstOrDefault(e => 
                    (e.name == encoderName &&
                     e.enabled &&
                     e.valid))?.type;
            }
        }

        public string GetDefaultEncoderId()
        {
            // Always the x264 id, whatever the query reported.
            return kVideoEncoderX264;
        }

        public bool IsGpuEncoderSupported()
        {
            // False while the cache is null, because the null-conditional chain then yields null.
            return _supportedVideoEncodersCache?
                .FirstOrDefault(e => e.enabled && 
                                     e.valid && 
                                     kGpuEnncoders.Contains(e.type)) != null;
        }

        public int StartRecording(StreamingVideoOptions i_StreamingVideoOptions, 
            StreamingAudioOptions i_StreamingAudioOptions, 
            string i_FileName, string i_ThumnailFolder, 
            ref int i_streamId)
        {
            #region Create folder
            // Creates the output file's folder and the thumbnail folder when they are missing; any
            // error here is swallowed and recording still starts.
            try
            {
                if (!string.IsNullOrEmpty(i_FileName))
                {
                    FileInfo fileInfo = new FileInfo(i_FileName);
                    if (!Directory.Exists(fileInfo.DirectoryName))
                    {
                        Directory.CreateDirectory(fileInfo.DirectoryName);
                    }
                }
                if (!string.IsNullOrEmpty(i_ThumnailFolder))
                {
                    if (!Directory.Exists(i_ThumnailFolder))
                    {
                        Directory.CreateDirectory(i_ThumnailFolder);
                    }
                }
            }
            catch
            {
            }
            #endregion
            s_Logger.LogInfo("Start recording...");
            OWServerCLIWrapper.Streaming.StreamingVideoOptions imt = CreateStreamingVideoOptions(i_StreamingVideoOptions);

            OWServerCLIWrapper.Streaming.StreamingAudioOptions audio = CreateStreamingAudioOptions(i_StreamingAudioOptions);

            // On Windows 7, any height above 1080 forces 1920x1080 whatever the width: 2560x1440
            // and 3440x1440 both become 1920x1080.
            if (OSInfoHelper.IsWindows7() && imt.height > 1080)
            {
                imt.width = 1920;
                imt.height = 1080;
            }

            var showWindow = MediaManager.ShouldRecordIxneviaWindows;
            // A failure here is only logged, and recording goes on.
            if (!_owservercliwrapper.SetVideoRecorderSettings_ShowOW(showWindow))
            {
                s_Logger.LogWarning(string.Format("Failed to set OWServerCLIWrapper.SetVideoRecorderSettings_ShowOW({0})", showWindow));
            }

            // Only an empty string selects streamPictures; a null name does not equal "" and
            // selects recordToDisk.
            eStreamType recordingType = i_FileName == "" ? eStreamType.streamPictures : eStreamType.recordToDisk;
            // Recording passes no RTMP parameters; the wrapper fills i_streamId, and its int
            // result is returned to the caller unchanged.
            int _success = _owservercliwrapper.StartStreaming(null, imt, audio, recordingType, ref i_streamId, i_FileName, i_ThumnailFolder);
            s_Logger.LogInfo("Recording started to {0}. success: {1}. stream id: {2}", recordingType, _success, i_streamId);

            return _success;
        }

        /// <summary>
        /// Converts both option sets the same way the start calls do before handing them to the
        /// wrapper.
        /// </summary>
        public bool UpdateStreamingSetting(int streamId, StreamingVideoOptions videoOptions, StreamingAudioOptions audioOptions)
        {
            var imt = CreateStreamingVideoOptions(videoOptions);
            OWServerCLIWrapper.Streaming.StreamingAudioOptions audio = CreateStreamingAudioOptions(audioOptions);
            int success = _owservercliwrapper.UpdateStreamingSetting(streamId, imt, audio);
            // The wrapper reports success as 1; any other value is logged with its code and mapped
            // to false.
            bool bSuccess = success == 1;
            if (!bSuccess)
            {
                s_Logger.LogError("Update recording setting failure: {0}", success);
            }

            return bSuccess;
        }

        private static OWServerCLIWrapper.Streaming.StreamingAudioOptions CreateStreamingAudioOptions(StreamingAudioOptions audioOptions)
        {
            // Copies each audio setting field by field and turns Options into a JSON string.
            return new OWServerCLIWrapper.Streaming.StreamingAudioOptions
            {
                GameVolume = audioOptions.GameVolume,
                MicrophoneVolume = audioOptions.MicrophoneVolume,
                InputDeviceId = audioOptions.InputDeviceId,
                OutputDeviceId = audioOptions.OutputDeviceId,
                audioEncoder = audioOptions.Encoder,
                InputDeviceMono = audioOptions.InputDeviceMono,
                OutputDeviceMono = audioOptions.OutputDeviceMono,
                ExtraOptionsJson = SerializeExtraOption(audioOptions.Options),
            };
        }


        /// <summary>
        /// Returns the JSON of options, or an empty string when options is null or serialization
        /// throws.
        /// </summary>
        private static string SerializeExtraOption(object options)
        {
            try
            {
                if (null != options)
                {
                    return Newtonsoft.Json.JsonConvert.SerializeObject(options);
                }
            }
            catch 
            {
            }
            
            return string.Empty;
        }

        private Dictionary<string, EncoderInfo> ConvertEncoderJson(JArray encoders)
        {
            var encodersList = encoders.Select(p => p.ToObject<EncoderInfo>()).ToList();
            var res = new Dictionary<string, EncoderInfo>();
            encodersList?.ForEach(encoderInfo =>
            {
                if (null != encoderInfo)
                {
                    // JSON null entries become null and are skipped above. A duplicate or null
                    // Type makes Dictionary.Add throw, which leaves UpdateEncoders before the
                    // catalog changes; HandleEventQuerySupportedEncoders then logs it.
                    res.Add(encoderInfo.Type, encoderInfo);
                }                
            });
            return res;
        }

        private void UpdateEncoders(JArray encoders)
        {
            // Built outside the try below, so its exceptions abort the whole update.
            Dictionary<string, EncoderInfo> encodersMap = ConvertEncoderJson(encoders);

            try
            {
                // Logs every reported id and tags the invalid ones; a logging failure is ignored.
                s_Logger.LogInfo("Supported video encoders:\n" + string.Join(", ", encodersMap.Values?.Select(x => $"'{x.Type}' {(x.Valid ? "" : " (invalid)")} ").ToArray()));
            }
            catch { }

            // With the EnableAllEncoders command-line switch, every entry is marked enabled and
            // valid without looking at the reply, and type and the error fields keep their
            // previous values.
            bool enableAllEncoders = IxneviaCommandLine.ForCurrentProcess.EnableAllEncoders;
            _supportedEncoders.ForEach(encoder =>
            {
                try
                {
                    if (enableAllEncoders == true)
                    {
                        encoder.enabled = true;
                        encoder.valid = true;
                        return;
                    }
                    var encoderType = encoder.type;
                    // Being reported at all enables an entry, even when the backend marks it
                    // invalid; validity is decided separately at the end.
                    bool enabled = encodersMap.ContainsKey(encoderType);
                    if (!enabled && encoder.obsOldTyps != null)
                    {
                        var foundEncoder = FindEncoder(encoder.obsOldTyps, encodersMap);
                        enabled = foundEncoder != null;
                        encoderType = foundEncoder?.Type ?? encoderType;
                    }
                    encoder.enabled = enabled;
                    // Looked up with encoderType, which may now be the older id found by
                    // FindEncoder.
                    var encoderInfo = !enabled ? null : encodersMap[encoderType];
                    encoder.type = encoderType;
                    // Unreported entries get NotSupported; reported ones get their Code parsed,
                    // which yields null when Code is empty.
                    encoder.error_description = !encoder.enabled ? ODKv2API.WellKnownEncoderErrors.NotSupported : ConvertStatusToEnum(encoderInfo?.Code);
                    if (encoder.enabled)
                    {
                        // vendor_error is left as it was for unreported entries.
                        encoder.vendor_error = encoderInfo?.Code;
                    }
                    // Valid only when the entry is reported and the reply's Valid is true; a null
                    // encoderInfo counts as invalid.
                    encoder.valid = encoder.enabled && (encoderInfo?.Valid ?? false);
                }
                catch (Exception e)
                {
                    // An error on one entry is logged, and the loop goes on with the next entry.
                    s_Logger.LogErrorEx($"setting encoder {encoder.type} error", e);
                }
            });

            lock (this._syncObject)
            {
                // Publishes the shared list itself; readers see null until this first runs.
                _supportedVideoEncodersCache = _supportedEncoders;
            }
        }

        /// <summary>
        /// Returns the reply entry for the first old id found, in HashSet order, or null when none
        /// is present or an argument is null.
        /// </summary>
        private EncoderInfo FindEncoder(HashSet<string> obsOldTyps, Dictionary<string, EncoderInfo> encodersMap)
        {
            if (obsOldTyps == null || encodersMap == null)
            {
                return null;
            }

            foreach (var encoderType in obsOldTyps)
            {
                if (encodersMap.ContainsKey(encoderType))
                {
                    return encodersMap[encoderType];
                }
            }

            return null;
        }

        /// <summary>
        /// Maps the backend's status code to WellKnownEncoderErrors. Null or empty gives null, a
        /// member name such as "NotSupported" gives that member, and any other text or an exception
        /// gives InternalError.
        /// </summary>
        private ODKv2API.WellKnownEncoderErrors? ConvertStatusToEnum(string status)
        {
            try
            {
                if (string.IsNullOrEmpty(status))
                {
                    return null;
                }
                ODKv2API.WellKnownEncoderErrors errorStatusEnum = ODKv2API.WellKnownEncoderErrors.InternalError;
                if (!Enum.TryParse(status, out errorStatusEnum))
                {
                    return ODKv2API.WellKnownEncoderErrors.InternalError;
                }
                return errorStatusEnum;
            }
            catch
            {
                return ODKv2API.WellKnownEncoderErrors.InternalError;
            }
        }

        /// <summary>
        /// Decides from _encodersBlackList whether the first GPU of this machine blocks the
        /// encoder. Every entry under the encoder's name is split into words, and the entry matches
        /// when all its words occur among the GPU name's words, ignoring case. Example: with GPU
        /// "Vendor Model 100 Ti", the entry "model 100" blocks and "Model 200" does not. No list,
        /// no entry for the encoder, no GPU info, or any exception all mean not blocked.
        /// </summary>
        private bool IsEncoderBlackListed(EncoderConfig.eEncoderName encoder) 
        {
            try
            {
                if (_encodersBlackList == null || _encodersBlackList.Count == 0)
                {
                    return false;
                }

                var blockedGpu = _encodersBlackList[encoder.ToString()];
                if (blockedGpu == null)
                {
                    return false;
                }

                SystemInfo system = LoggerHelper.GetSystemInfo();
                if (system == null || system.GPUs == null || system.GPUs.Count == 0)
                {
                    return false;
                }

                // Split on single spaces, so words are compared whole.
                var gpuName = system.GPUs[0].Name.Split(' ');
                foreach (var name in blockedGpu)
                {
                    var str = (string)name;
                    var words = str.Split(' ');
                    // Intersect yields distinct words, so an entry that repeats a word counts more
                    // words than the intersection and never matches.
                    if (words.Intersect(gpuName, StringComparer.OrdinalIgnoreCase).Count() == words.Count())
                    {
                        s_Logger.LogInfo("Encoder '{0}' block due to blacklisted: {1}", encoder.ToString(), str);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }            
        }

        /// <summary>
        /// Works like StartRecording but sends RTMP parameters and a caller-chosen stream type,
        /// with no folder creation and no Windows 7 size limit.
        /// </summary>
        public int StartStreaming(StreamingRTMPParams i_StreamingRTMPParams, StreamingVideoOptions i_StreamingVideoOptions, StreamingAudioOptions i_StreamingAudioOptions, eStreamType i_eStreamType, ref int i_streamId)
        {
            s_Logger.LogInfo("Start streaming...");

            // i_StreamingRTMPParams must not be null; only the server URL and stream key are
            // passed on.
            OWServerCLIWrapper.Streaming.StreamingRTMPParams rtmp = new OWServerCLIWrapper.Streaming.StreamingRTMPParams
            {
                ServerURL = i_StreamingRTMPParams.ServerURL,
                StreamKey = i_StreamingRTMPParams.StreamKey
            };

            OWServerCLIWrapper.Streaming.StreamingVideoOptions imt = CreateStreamingVideoOptions(i_StreamingVideoOptions);
            OWServerCLIWrapper.Streaming.StreamingAudioOptions audio = CreateStreamingAudioOptions(i_StreamingAudioOptions);
            // i_eStreamType is passed through unchanged, and the wrapper fills i_streamId.
            int _success = _owservercliwrapper.StartStreaming(rtmp, imt, audio, i_eStreamType, ref i_streamId);
            s_Logger.LogInfo("Streaming started to {0}. success: {1}. stream id: {2}", i_eStreamType, _success, i_streamId);

            return _success;
        }

        public bool StopStreaming(int i_StreamId)
        {
            s_Logger.LogInfo("Stop streaming. stream id: {0}", i_StreamId);

            bool _success = _owservercliwrapper.StopStreaming(i_StreamId);
            s_Logger.LogInfo("Streaming stopped. stream id: {0} (result: {1})", i_StreamId, _success);

            return _success;
        }

        public bool SplitVideo(int streamId, ref string error)
        {
            // Passes straight to the wrapper, which reports failure text through error.
            return _owservercliwrapper.SplitVideo(streamId, ref error);
        }

        /// <summary>
        /// Saves the replay stream's buffer and its next futureMs into a file; onDone gets the
        /// outcome and the file's length in ms.
        /// </summary>
        public bool StartReplayCapture(int streamId, uint pastMs, uint futureMs, string fileName, string thumbnailFolder,
            Action<bool, ulong, string> onDone, ref string error)
        {
            return _owservercliwrapper.StartReplayCapture(streamId, pastMs, futureMs, fileName, thumbnailFolder, onDone, ref error);
        }

        public bool StopReplayCapture(int streamId, string fileName, ref string error)
        {
            return _owservercliwrapper.StopReplayCapture(streamId, fileName, ref error);
        }

        public bool UpdateOWOBSPath(string owobs_path)
        {
            // Returns false without calling the wrapper while LoginSession's overlay service
            // reports OverlayStarted as false.
            if (!LoginSession.Instance.OverlayService.OverlayStarted)
            {
                return false;
            }

            return _owservercliwrapper.UpdateOWOBSLocation(owobs_path);
        }

        private static OWServerCLIWrapper.Streaming.StreamingVideoOptions CreateStreamingVideoOptions(StreamingVideoOptions i_StreamingVideoOptions)
        {
            // Without desktop options, desktop capture is off, with monitor handle 0 and method
            // value 0.
            bool desktopCapture = i_StreamingVideoOptions.desktopCaptureOptions != null;
            OWServerCLIWrapper.Streaming.StreamingVideoOptions imt = new OWServerCLIWrapper.Streaming.StreamingVideoOptions
            {
                autoCalcKbps = i_StreamingVideoOptions.autoCalcKbps,
                mouseCaptureMethod = i_StreamingVideoOptions.captureMouse,
                extraOptionsJson = SerializeExtraOption(i_StreamingVideoOptions.Options),
                desktopOptions = new OWServerCLIWrapper.Streaming.DesktopCaptureOptions
                {
                    captureDesktop = desktopCapture ? i_StreamingVideoOptions.desktopCaptureOptions.captureDesktop : false,
                    desktopMonitorHandle = (uint)(desktopCapture ? i_StreamingVideoOptions.desktopCaptureOptions.desktopMonitorHandle : 0),
                    method = (eDesktopCaptureMethod)(desktopCapture ? i_StreamingVideoOptions.desktopCaptureOptions.state : 0),
                },
                fps = i_StreamingVideoOptions.fps,
                maxKbps = i_StreamingVideoOptions.maxKbps,
                width = i_StreamingVideoOptions.width,
                height = i_StreamingVideoOptions.height,
                replayTailMS = i_StreamingVideoOptions.replayTailMS,
                notifyDroppedFrameRatioLimit = (float)i_StreamingVideoOptions.notifyDroppedFramesRatio,
                testDropFramesInterval = i_StreamingVideoOptions.testDropFramesInterval,
                maxFileSizeBytes = i_StreamingVideoOptions.maxFileSizeBytes,
                maxFileTimeSec = i_StreamingVideoOptions.maxFileTimeSec,
                enableOnDemandSplit = i_StreamingVideoOptions.enableOnDemandSplit,
                includeFullSizeVideo = i_StreamingVideoOptions.includeFullSizeVideo,
                compatibilityMode = (SettingsBL.StaticGeneral.VideoSettingsPage_CompatibilityMode.Value || i_StreamingVideoOptions.compatibilityMode || !LoginSession.Instance.OverlayService.IsShtSupported),
                oopoOptions = new OWServerCLIWrapper.Streaming.OOPOVideoCapture
                {
                    enableOOPOGameCapture = true,
                    disableWgc = i_StreamingVideoOptions.OOPOWindowCapture.DisableWGCWindowCapture,
                    recordIxneviaWindowWGC = !i_StreamingVideoOptions.OOPOWindowCapture.DisableIxneviaWindowCapture,
                },
                keepCaptureGameOnLostFocus = i_StreamingVideoOptions.keepGameCapturOnLostFocus
            };

            // compatibilityMode is on when the settings page flag, the caller's option or missing
            // SHT support asks for it. Tracking then reports "detection" if SHT is unsupported,
            // and "user" otherwise, that is, when only the setting or the option turned it on.
            if (imt.compatibilityMode)
            {
                string type = LoginSession.Instance.OverlayService.IsShtSupported ? "user" : "detection";
                LoginSession.Instance.IxneviaTracking.TrackEvent(eIxneviaTracking.Application_StartStreaming_Compatibility_Mode, 1, type);
                try
                {
                    // An exception while building this log line is swallowed, and the start goes
                    // on.
                    s_Logger.LogWarning($"Starting video in compatibility mode [setting:{SettingsBL.StaticGeneral.VideoSettingsPage_CompatibilityMode.Value} options:{i_StreamingVideoOptions.compatibilityMode} sht:{!LoginSession.Instance.OverlayService.IsShtSupported}] ");
                }
                catch { }
                LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.video_compatibility_mode, type, 1);
            }

            // encoderConfig must be set; its ToOBSJsonCongif output is the encoder settings passed
            // to the wrapper.
            imt.encoderConfigJson = i_StreamingVideoOptions.encoderConfig.ToOBSJsonCongif();

            AddVideoSources(i_StreamingVideoOptions.sources, ref imt);

            return imt;
        }

        private static void AddVideoSources(VideoSource[] sources, ref OWServerCLIWrapper.Streaming.StreamingVideoOptions streamingVideoOptions)
        {
            // With no sources, auxSources is left unset.
            if (sources == null || sources.Length == 0)
            {
                return;
            }

            // One aux source per input, in the same order.
            streamingVideoOptions.auxSources = new OWServerCLIWrapper.Streaming.auxSource[sources.Length];
            for (int i = 0; i < sources.Length; i++)
            {
                VideoSource videoSource = sources[i];
                // Every source is enabled, IsStreach picks stretch or no transform, and position
                // and scale are cast to float.
                OWServerCLIWrapper.Streaming.auxSource auxSourceOWS = new OWServerCLIWrapper.Streaming.auxSource
                {
                    enabled = true,
                    transformSource = videoSource.IsStreach ? OWServerCLIWrapper.Streaming.auxSource.eTransformSource.stretchTransform : OWServerCLIWrapper.Streaming.auxSource.eTransformSource.noTransform,
                    secondaryFile = videoSource.SecondaryFile,
                    name = videoSource.Name,
                    sourceId = videoSource.Id,
                    parameters = videoSource.ParamtersJson,
                    posX = (float)videoSource.Position.X,
                    posY = (float)videoSource.Position.Y,
                    scaleX = (float)videoSource.Scale.X,
                    scaleY = (float)videoSource.Scale.Y,
                };
                streamingVideoOptions.auxSources[i] = auxSourceOWS;
            }
        }

        public override void HandleEvent(string eventName, JObject eventObject)
        {
            // Matched case-insensitively; every other event name is ignored by this handler.
            if (eventName?.Equals(kMethodQueryEncoders, StringComparison.InvariantCultureIgnoreCase) == true)
            {
                // Runs on the thread pool so the caller returns at once; the handler catches its
                // own exceptions.
                Task.Run(() => HandleEventQuerySupportedEncoders(eventObject));
            }
        }

        private void HandleEventQuerySupportedEncoders(JObject eventObject)
        {
            try
            {
                // Each missing piece of the reply (arguments, a true status, the encoders array)
                // is logged and ends handling without touching the cache.
                var argsObj = eventObject[JsonCommandHelper.kFieldArguments];
                if (argsObj == null)
                {
                    s_Logger.LogError($"missing arguments");
                    return;
                }

                var status = false;
                try
                {
                    status = (bool)argsObj[JsonCommandHelper.kFieldStatus];
                }
                catch (Exception)
                {
                    /* if we didn't get a value for status we assume it failed */
                }

                if (!status)
                {
                    s_Logger.LogError($"received status == false");
                    return;
                }

                // A non-array value here makes the cast throw, and the outer catch logs it.
                var encoders = (JArray)argsObj[kFieldEncoders];
                if (encoders == null)
                {
                    s_Logger.LogError($"missing encoders");
                    return;
                }

                UpdateEncoders(encoders);
                // Raised only after the cache is published, so a handler can read it; status is
                // always true at this point.
                SupportedVideoEncodersEvent?.Invoke(this, new SupportedVideoEncodersEventArgs
                {
                    status = status
                });
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Query supported encoders error", e);
            }
        }
    }
}
