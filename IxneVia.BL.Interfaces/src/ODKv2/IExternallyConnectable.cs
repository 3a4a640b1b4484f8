using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
    /// <summary>
    /// Used by partner extensions and websites for the external connectivity feature.
    /// </summary>
    public interface IExternallyConnectable
    {
        /// <summary>
        /// Defines lists of URL patterns which can access this universal API.
        /// </summary>
        string[] Matches { get; } 
    }

    /// <summary>
    /// Bit 0 is never used, so Camera is the lowest flag at 2 and a value of 0 grants nothing.
    /// </summary>
    [Flags]
    public enum Permissions
    {
        Camera = 1 << 1, // 2
        Microphone = 1 << 2, // 4
        /// <summary>
        /// This combined value equals 2 | 4, so testing it with HasFlag needs both bits present.
        /// </summary>
        CameraAndMicrophone = Camera | Microphone, // 6
        Logging = 1 << 3, // 8
        Extensions = 1 << 4, // 16
        Streaming = 1 << 5, // 32
        DesktopStreaming = 1 << 6,  // 64
        Profile = 1 << 7,   // 128
        Clipboard = 1 << 8, // 256
        Hotkeys = 1 << 9, // 512
        Media = 1 << 10, // 1024
        GameInfo = 1 << 11, // 2048
        /// <summary>
        /// Flags combine by OR; for example Camera | Streaming | Hotkeys gives 2 + 32 + 512 = 546.
        /// </summary>
        GameControl = 1 << 12, // 4096
        Internal = 1 << 13, // 8192
        LogitechArx = 1 << 14, // 16384
        LogitechLed = 1 << 15, // 32768
        SubscriptionContentScript = 1 << 16 // 65536
    }
}
