using System;
using System.Windows;

namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>A size in pixels.</summary>
    public struct oSize
    {
        public int Width;
        public int Height;
    }

    /// <summary>A rectangle in screen pixels.</summary>
    public struct oRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>How the overlay engine places and shows one of the client's windows in a game.</summary>
    public class WidgetProperties
    {
        public oSize sizeMax;
        public oSize sizeMin;
        public oRect? dragHotZone;
        public int shadowBorder;
        public eWidgetStyle style;
        public IxneVia.BL.Interfaces.ODKv2.eStreamingMode streamingMode;
    }

    /// <summary>A video capture device (web cam) the engine can record from.</summary>
    public class VideoCaptureDevice
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Capture of windows by the out-of-process overlay.</summary>
    public class OOPOWindowCaptureSettings
    {
        public bool DisableWGCWindowCapture { get; set; }
        public bool DisableIxneviaWindowCapture { get; set; }
    }

    /// <summary>An extra source (image, web cam, ...) drawn into a recording or stream.</summary>
    public class VideoSource
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string ParamtersJson { get; set; }
        public string SecondaryFile { get; set; }
        public bool IsStreach { get; set; }
        public Point Position { get; set; }
        public Point Scale { get; set; }
    }

    /// <summary>The video part of a recording or stream request.</summary>
    public class StreamingVideoOptions
    {
        public bool autoCalcKbps;
        public eMouseCaptureMethod captureMouse;
        public object Options;
        public StreamingDesktopCaptureOptions desktopCaptureOptions;
        public uint fps;
        public uint maxKbps;
        public uint width;
        public uint height;
        public uint replayTailMS;
        public double notifyDroppedFramesRatio;
        public uint testDropFramesInterval;
        public ulong maxFileSizeBytes;
        public uint maxFileTimeSec;
        public bool enableOnDemandSplit;
        public bool includeFullSizeVideo;
        public bool compatibilityMode;
        public OOPOWindowCaptureSettings OOPOWindowCapture = new OOPOWindowCaptureSettings();
        public bool keepGameCapturOnLostFocus;
        public EncoderConfig encoderConfig;
        public VideoSource[] sources;
    }

    /// <summary>The audio part of a recording or stream request; a volume of -1 leaves that device out.</summary>
    public class StreamingAudioOptions
    {
        public int GameVolume { get; set; }
        public int MicrophoneVolume { get; set; }
        public string InputDeviceId { get; set; }
        public string OutputDeviceId { get; set; }
        public string Encoder { get; set; }
        public bool InputDeviceMono { get; set; }
        public bool OutputDeviceMono { get; set; }
        public object Options { get; set; }
    }

    /// <summary>The server and key an RTMP stream goes to.</summary>
    public class StreamingRTMPParams
    {
        public string ServerURL { get; set; }
        public string StreamKey { get; set; }
    }

    /// <summary>The user's key on a streaming service.</summary>
    public class StreamingAuthParams
    {
        public string StreamKey { get; set; }
    }

    /// <summary>A streaming service's ingest server.</summary>
    public class StreamingIngestServer
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class ControlModeEventArgs : EventArgs
    {
        public eControlMode ControlMode { get; set; }
    }

    public class UnknwonProcessEventArgs : EventArgs
    {
        public OWProcessInfo Process { get; set; }
    }

    public class TouchControlEventArgs : EventArgs
    {
        public bool SkinChangeRequested { get; set; }
        public bool TouchControlVisible { get; set; }
    }
}
