/*
 * Holds window settings read from JSON by Newtonsoft.Json, with each member bound to the key named
 * in its JsonProperty attribute. Nullable members stay null when their key is absent, so later
 * code can tell an unset option from an explicit false or zero. Plain bool members fall back to
 * false or to their initializer. Both public fields and public setters are filled.
 */
using Newtonsoft.Json;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.Utils;
using System.ComponentModel;

namespace IxneVia.Client.Core.ODKv2
{
    public class WindowOptions
    {
        [JsonProperty("visible")]
        public bool? Visible;
        [JsonProperty("url")]
        public string URL { get; set; }
        [JsonProperty("x")]
        public int? X;
        [JsonProperty("y")]
        public int? Y;
        [JsonProperty("width")]
        public int? Width;
        [JsonProperty("height")]
        public int? Height;
        [JsonProperty("minWidth")]
        public int? MinWidth { get; set; }
        [JsonProperty("minHeight")]
        public int? MinHeight { get; set; }
        [JsonProperty("maxWidth")]
        public int? MaxWidth { get; set; }
        [JsonProperty("maxHeight")]
        public int? MaxHeight { get; set; }
        [JsonProperty("topmost")]
        public bool? TopMost { get; set; }
        [JsonProperty("bottommost")]
        public bool? Bottommost { get; set; }
        [JsonProperty("resizable")]
        public bool? Resizable { get; set; }
        [JsonProperty("autoDpi")]
        public bool? AutoDpi { get; set; }
        [JsonProperty("autoZoom")]
        public bool? AutoZoom { get; set; }
        [JsonProperty("keepWindowLocation")]
        public bool? KeepWindowLocation { get; set; }
        /// <summary>
        /// The JSON key is taken from the attribute exactly as written, not from the property name.
        /// </summary>
        [JsonProperty("isAltF4Bloocked")]
        public bool? IsAltF4Blocked { get; set; }
        /// <summary>
        /// An absent key leaves the initializer's value, since the serializer only writes members
        /// that appear in the input.
        /// </summary>
        [JsonProperty("showInTaskbar")]
        public bool ShowInTaskbar { get; set; } = false;
        [JsonProperty("disableBackgroundOptimization")]
        public bool? DisableBackgroundOptimization { get; set; }
        [JsonProperty("grabFocusOnDesktop")]
        public bool? GrabFocusOnDesktop { get; set; }
        [JsonProperty("showMaximize")]
        public bool? ShowMaximize { get; set; }
        [JsonProperty("showMinimize")]
        public bool? ShowMinimize { get; set; }
        [JsonProperty("allowLocalFileAccess")]
        public bool? AllowLocalFileAccess { get; set; }
        /// <summary>
        /// DefaultValue alone does not set the property: Newtonsoft applies it on reading only when
        /// DefaultValueHandling is set to populate, so with default settings a missing key leaves
        /// false.
        /// </summary>
        [JsonProperty("popupBlocker")]
        [DefaultValue(true)]
        public bool PopupBlocker { get; set; }
        [DefaultValue(true)]
        [JsonProperty("blockTopWindowNavigation")]
        public bool BlockTopWindowNavigation { get; set; }
        [JsonProperty("disableAnimation")]
        public bool? DisableAnimation { get; set; }
        [JsonProperty("disableBlur")]
        public bool? DisableBlur { get; set; }
        /// <summary>
        /// Non-nullable bools such as this one read false both when the key is absent and when it
        /// is false.
        /// </summary>
        [JsonProperty("openDevTools")]
        public bool OpenDevTools { get; set; }
        [JsonProperty("disableRightClick")]
        public bool? DisableRightClick { get; set; }
        [JsonProperty("isMuted")]
        public bool? IsMuted { get; set; }
        [JsonProperty("muteExcludedHosts")]
        public string[] MuteExcludedHosts { get; set; }
        [JsonProperty("desktopOnly")]
        public bool DesktopOnly { get; set; }
        [JsonProperty("inGameOnly")]
        public bool InGameOnly { get; set; }
        [JsonProperty("clickThrough")]
        [DefaultValue(false)]
        public bool? IsClickThrough { get; set; }
        [JsonProperty("ignoreKeyboardEvents")]
        [DefaultValue(false)]
        public bool? IgnoreKeyboardEvents { get; set; }
        [JsonProperty("restrictToGameBounds")]
        [DefaultValue(false)]
        public bool? RestrictToGameBounds { get; set; }
        /// <summary>
        /// The value is read and written through FocusGameTakeOverTypeJsonConverter instead of the
        /// default enum handling.
        /// </summary>
        [JsonProperty("takeOverAction")]
        [JsonConverter(typeof(FocusGameTakeOverTypeJsonConverter))]
        public ExtensionWindowData.eFocusGameTakeOverJsonType? TakeOverAction { get; set; }
        [JsonProperty("takeOverReleaseHotkey")]
        public string TakeOverReleaseHotkey { get; set; }
        [JsonProperty("disableHardwareAcceleration")]
        [DefaultValue(false)]
        public bool? DisableHardwareAcceleration { get; set; }
        [JsonProperty("dpiUnAware")]
        public bool ISDPIUnAware { get; set; }

        [JsonProperty("desktopWindow")]
        public bool? DesktopWindow { get; set; }
        /// <summary>
        /// With no JsonProperty attribute, the default contract resolver skips the internal setter.
        /// Under default settings this value is not read from JSON and is set only by code in this
        /// assembly.
        /// </summary>
        public bool? IsBackgroundPage { get; internal set; }
        /// <summary>
        /// Defaults to true, so a window is transparent unless the JSON sets the key to false.
        /// </summary>
        [JsonProperty("transparent")]
        public bool Transparent { get; set; } = true;
    }
}
