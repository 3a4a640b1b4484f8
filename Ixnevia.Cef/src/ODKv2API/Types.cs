using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ODKv2API
{
    /// <summary>A part of a video to keep, in milliseconds from its start.</summary>
    public class VideoCompositionSegment
    {
        public int startTime { get; set; }

        public int endTime { get; set; }
    }

    /// <summary>Other overlays running beside a game, which the in-game overlay must live with.</summary>
    [Flags]
    public enum KnownOverlayCoexistenceApps
    {
        None = 0,
        BlizzardLauncher = 1 << 0,
        WC3Reforged = 1 << 1,
    }

    /// <summary>Why a video encoder cannot be used, as the capture engine reports it.</summary>
    public enum WellKnownEncoderErrors
    {
        InternalError,
        NotSupported,
    }

    /// <summary>The client settings pages that apps may read and change.</summary>
    public enum SettingsCategory
    {
        None,
        General,
        Capture,
        Games,
        Hotkeys,
        Language,
        Sounds,
        Privacy,
    }

    /// <summary>A rectangle on screen, as page script gives it.</summary>
    public class ODKRect
    {
        public int left { get; set; }

        public int top { get; set; }

        public int width { get; set; }

        public int height { get; set; }
    }

    /// <summary>Where in the store an install was started; kept as the page sends it.</summary>
    public class InstallOriginData
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; } = new Dictionary<string, JToken>();
    }
}
