/*
 * Turns per-capture video options into capture decisions and into overlay video sources. The two
 * capture-flag extensions let an explicit per-options value win and otherwise defer to
 * MediaManager. ObsSources.Create parses the source type and hands webcam sources and all other
 * sources to separate builders, each producing a JSON parameter string. Both builders finish in
 * SetCommonSourceSetting, which sets the stretch flag and scale, and a position that
 * GetPositionFromDock converts from pixel offsets into fractions of the output size.
 */
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.OverlayAdapters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using ODKv2API;
using OWServerCLIWrapper;
using VideoSource = IxneVia.Client.BL.OverlayAdapters.VideoSource;

namespace IxneVia.Client.Core.Capture
{
    public static class BaseVideoOptionsExt
    {
        /// <summary>
        /// An explicit enable_when_available in the options wins and is negated, so false there
        /// means capture is disabled; only when game_window_capture or that flag is null does
        /// MediaManager decide.
        /// </summary>
        public static bool IsOOPOWindowCaptureDisabled(this BaseVideoOptions videoOptions)
        {
            if (videoOptions.game_window_capture?.enable_when_available is { })
            {
                return !videoOptions.game_window_capture.enable_when_available.Value;
            }

            return (MediaManager.IsOOPOWindowCaptureDisabled());
        }

        /// <summary>
        /// The same precedence holds here: the per-options flag is negated, and otherwise
        /// MediaManager.ShouldRecordIxneviaWindows decides.
        /// </summary>
        public static bool IsOOPOIxneviaWindowCaptureDisabled(this BaseVideoOptions videoOptions)
        {
            if (videoOptions.game_window_capture?.capture_ixnevia_windows is { })
            {
                return !videoOptions.game_window_capture.capture_ixnevia_windows.Value;
            }

            return !MediaManager.ShouldRecordIxneviaWindows;
        }

        /// <summary>
        /// A source that is also recorded to a file of its own gives the capture a second video
        /// file ("_secondary" beside the main one).
        /// </summary>
        public static bool HasSecondaryVideoFile(this BaseVideoOptions videoOptions)
        {
            // A null source list counts as having no secondary file.
            return videoOptions.sources?.Any(x => !string.IsNullOrEmpty(x.secondary_file)) ?? false;
        }
    }

    public sealed class ObsSources
    {
        /// <summary>
        /// Cast to int when written as a parameter's type, so member order sets the numbers:
        /// TypeString is 2.
        /// </summary>
        private enum eParamType
        {
            TypeInt,
            TypeBool,
            TypeString,
            TypeDouble,
        };

        /// <summary>
        /// Every webcam source gets this fixed Id, whatever id the settings carry.
        /// </summary>
        private const string kOBSWebcamSourceId = "dshow_input";

        public static VideoSource Create(BaseVideoOptions videoOptions, ODKv2API.VideoSource settingSource)
        {
            var sourceType = ODKv2API.eSourceType.App;
            // The parse ignores letter case; a null or unrecognized source_type falls back to App,
            // so any source that is not WebCam takes the generic path.
            if(!Enum.TryParse(settingSource.source_type, true, out sourceType))
            {
                sourceType = ODKv2API.eSourceType.App;
            }

            if (sourceType == ODKv2API.eSourceType.WebCam)
            {
                return CreateWebCamSource(videoOptions, settingSource);
            }
            else
            {
                return CreateGenericSource(videoOptions, settingSource);
            }
        }

        private static VideoSource CreateGenericSource(BaseVideoOptions videoOptions, ODKv2API.VideoSource settingSource)
        {
            // A source without its own id is identified by its source_type string.
            var newSource = new VideoSource()
            {
                Name = settingSource.name,
                Id = settingSource.id ?? settingSource.source_type
            };

            var jsonSettings = new JsonSerializerSettings
            {
                Converters = { new StringEnumConverter() }
            };
            var serializer = JsonSerializer.Create(jsonSettings);
            // Parameters are serialized with enums as strings, while the source's own fields on
            // the next line use default serializer settings.
            JObject parametersJson = JObject.FromObject(settingSource.parameters, serializer);
            JObject commonParamasJson = JObject.FromObject(settingSource);
            // The nested parameters object is dropped and its keys are merged into the top level
            // instead, so a parameter named like a top-level field overrides that field. For
            // example, fields {name:"a"} merged with parameters {name:"b", fps:30} give
            // {"name":"b",...,"fps":30}; arrays present on both sides are merged item by item by
            // index.
            commonParamasJson.Remove("parameters");
            commonParamasJson.Merge(parametersJson, new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Merge
            });
            newSource.ParamtersJson = commonParamasJson.ToString(Formatting.None);

            SetCommonSourceSetting(videoOptions, settingSource, newSource);

            return newSource;
        }

        private static VideoSource CreateWebCamSource(BaseVideoOptions videoOptions, ODKv2API.VideoSource settingSource)
        {
            // The parameters go through a JObject into WebCamParam; an absent or empty device_id
            // throws ArgumentException, which Create passes on to its caller.
            var settingParameters = JObject.FromObject(settingSource.parameters).ToObject<WebCamParam>();

            if (string.IsNullOrEmpty(settingParameters?.device_id))
            {
                throw new ArgumentException($"Webcam source: missing |device_id| parameters");
            }

            // "default" in any letter case is replaced by the ID of the first device the overlay
            // service reports; with no devices the ID becomes null and is written as is.
            if (settingParameters.device_id.ToLower() == "default")
            {
                settingParameters.device_id = LoginSession.Instance.OverlayService.GetVideoDevices()?.FirstOrDefault()?.ID;
            }

            var newSource = new VideoSource()
            {
                Name = settingSource.name,
                Id = kOBSWebcamSourceId
            };

            var jParams = new JArray();

            // Unlike the flat object of generic sources, webcam parameters are an array of typed
            // entries, e.g. [{"type":2,"name":"video_device_id","value":"<device id>"}].
            var jParam = JObject.FromObject(new { type = (int)eParamType.TypeString, name = "video_device_id", value = settingParameters.device_id });
            jParams.Add(jParam);

            newSource.ParamtersJson = jParams.ToString(Formatting.None, new StringEnumConverter());

            SetCommonSourceSetting(videoOptions, settingSource, newSource);

            return newSource;
        }

        private static void SetCommonSourceSetting(BaseVideoOptions videoOptions, ODKv2API.VideoSource settingSource, VideoSource source)
        {
            // Scale counts as set only when both axes are present and nonzero; {x:0.5, y:0} is
            // treated as unset.
            bool isScaleSet = settingSource.size_scale != null && settingSource.size_scale.x != 0 && settingSource.size_scale.y != 0;

            source.SecondaryFile = settingSource.secondary_file;
            // Stretch is on for fullscreen or an explicit scale, so a docked source with no usable
            // scale is not stretched.
            source.IsStreach = settingSource.transform == eVideoSourceTransform.fullscreen || isScaleSet;

            if (settingSource.transform == eVideoSourceTransform.fullscreen)
            {
                // Fullscreen ignores position and size_scale and covers the whole output from its
                // origin.
                source.Position = new System.Windows.Point(0, 0);
                source.Scale = new System.Windows.Point(1, 1);
            }
            else
            {
                source.Position = GetPositionFromDock(videoOptions, settingSource);
                // Missing scale axes are stored as 0, while GetPositionFromDock lays the source
                // out as if each missing axis were 0.25.
                source.Scale = new System.Windows.Point(settingSource.size_scale?.x ?? 0, settingSource.size_scale?.y ?? 0);
            }
        }

        /// <summary>
        /// Each docked case anchors the source inside the output, adds the configured pixel offset,
        /// then divides by the output size. Example: a 1920x1080 output with scale 0.25 gives a
        /// 480x270 source; dock_bottom_right with offset (-10,-10) gives x = 1920-480-10 = 1430 and
        /// y = 1080-270-10 = 800, returned as (0.745, 0.741).
        /// </summary>
        private static System.Windows.Point GetPositionFromDock(BaseVideoOptions videoOptions, ODKv2API.VideoSource settingSource)
        {
            var videoWidth = videoOptions.width;
            var videoHeight = videoOptions.height;
            var sourceWidth = videoWidth * (settingSource.size_scale?.x ?? 0.25);
            var sourceHeight = videoHeight * (settingSource.size_scale?.y ?? 0.25);

            // A missing position means the offset of a default-constructed point.
            var sourcePosition = settingSource.position ?? new ODKv2API.Odkv2Point();
            switch (settingSource.transform)
            {
                case eVideoSourceTransform.dock_top_left:
                    return new System.Windows.Point(sourcePosition.x / videoWidth, sourcePosition.y / videoHeight);
                case eVideoSourceTransform.dock_top_center:
                    {
                        // Centering adds half the space left beside the source.
                        var x = ((videoWidth - sourceWidth) * 0.5) + sourcePosition.x;
                        return new System.Windows.Point(x / videoWidth, sourcePosition.y / videoHeight);
                    }
                case eVideoSourceTransform.dock_top_right:
                    {
                        var x = videoWidth - sourceWidth + sourcePosition.x;
                        return new System.Windows.Point(x / videoWidth, sourcePosition.y / videoHeight);
                    }

                case eVideoSourceTransform.dock_center_left:
                    {
                        var y = ((videoHeight - sourceHeight) * 0.5) + sourcePosition.y;
                        return new System.Windows.Point(sourcePosition.x / videoWidth, y / videoHeight);
                    }
                case eVideoSourceTransform.dock_center:
                    {
                        var x = ((videoWidth - sourceWidth) * 0.5) + sourcePosition.x;
                        var y = ((videoHeight - sourceHeight) * 0.5) + sourcePosition.y;
                        return new System.Windows.Point(x / videoWidth, y / videoHeight);
                    }
                case eVideoSourceTransform.dock_center_right:
                    {
                        var x = videoWidth - sourceWidth + sourcePosition.x;
                        var y = ((videoHeight - sourceHeight) * 0.5) + sourcePosition.y;
                        return new System.Windows.Point(x / videoWidth, y / videoHeight);
                    }

                case eVideoSourceTransform.dock_bottom_left:
                    {
                        var y = videoHeight - sourceHeight + sourcePosition.y;
                        return new System.Windows.Point(sourcePosition.x / videoWidth, y / videoHeight);
                    }
                case eVideoSourceTransform.dock_bottom_center:
                    {
                        var x = ((videoWidth - sourceWidth) * 0.5) + sourcePosition.x;
                        var y = videoHeight - sourceHeight + sourcePosition.y;
                        return new System.Windows.Point(x / videoWidth, y / videoHeight);
                    }
                case eVideoSourceTransform.dock_bottom_right:
                    {
                        var x = videoWidth - sourceWidth + sourcePosition.x;
                        var y = videoHeight - sourceHeight + sourcePosition.y;
                        return new System.Windows.Point(x / videoWidth, y / videoHeight);
                    }

                // SetCommonSourceSetting handles fullscreen before calling this method; fullscreen
                // and any unlisted transform map to the origin.
                case eVideoSourceTransform.fullscreen:
                default:
                    return new System.Windows.Point(0, 0);
            }
        }
    }
}
