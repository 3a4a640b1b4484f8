namespace Ixnevia.ODK.Common.ODKv2API.Streaming
{
    /// <summary>Why a capture (replay, highlight) request failed, as the app is told.</summary>
    public enum CaptureErrorCode
    {
        ControllerInternalError,
        GeneralOptionError,
        CaptureAlreadyEngaged,
        ContentNotAllowed,
        ExtensionDirectoryCreationError,
        AntiRansomware,
        HighlightsNotEnabledOnSetup,
        HighlightsRequiredHighlightsIsEmpty,
    }

    /// <summary>An audio endpoint as apps and the capture settings list it.</summary>
    public class AudioDeviceData
    {
        public string display_name { get; set; }

        public string device_id { get; set; }

        public string device_state { get; set; }

        public bool can_playback { get; set; }

        public bool can_record { get; set; }
    }
}
