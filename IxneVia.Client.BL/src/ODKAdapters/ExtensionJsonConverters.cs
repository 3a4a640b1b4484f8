/*
 * Maps extension manifest JSON to client objects. The icon converters read a JSON string into a
 * Bitmap; the string is either a data:image URI or a path relative to a base directory. On writing
 * they emit only a resource URI built from the extension's UID and the converter's Name. The path
 * converter keeps the base directory and the raw path side by side, so the raw path can be written
 * back unchanged. When reading, both kinds take the base directory string from
 * serializer.Context.Context; the icon converters expect an IExtensionDataContainer there when
 * writing. ExtensionWindowData, with OwSize and OwPoint, holds one extension window's manifest
 * settings and their defaults.
 */
using System.IO;
using System.Windows;
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.DataStructures;
using System;
using System.Drawing;
using System.ComponentModel;
using Newtonsoft.Json.Converters;
using IxneVia.Client.BL.Utils;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Subclasses differ only in Name and, optionally, in DefaultIconUrl. Name labels the property
    /// in error messages and in the written resource URI. DefaultIconUrl gives the image used when
    /// none could be read.
    /// </summary>
    abstract class ExtensionIconJsonConverterBase : JsonConverter
    {
        /// <summary>
        /// Null here means no fallback image, so reading can return null.
        /// </summary>
        protected virtual String DefaultIconUrl => null;
        protected abstract string Name { get; }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof (Bitmap);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                                        JsonSerializer serializer)
        {
            // The cast throws InvalidCastException if the context holds anything other than a
            // string or null; a null prefix makes Path.Combine throw ArgumentNullException in the
            // file branch.
            string filePrefix = (string)serializer.Context.Context;
            Bitmap retval = null;
            // A null or non-string token skips both branches and falls through to the default
            // image.
            if (reader.Value is String)
            {
                String path = (String) reader.Value;
                // Everything after the first comma is decoded; with no comma, IndexOf returns -1,
                // so Substring(0) passes the whole string to the base64 decoder.
                if (path.StartsWith("data:image/"))
                {
                    // BASE64 data can contain the "/" character, so take everything after the first comma
                    String base64Data = path.Substring(path.IndexOf(',') + 1);
                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64Data)))
                    {
                        try
                        {
                            // The image is copied into a new Bitmap because GDI+ needs the source
                            // stream for the whole life of an image made from it; the copy lets
                            // the stream be disposed.
                            using (Image img = Image.FromStream(ms)) retval = new Bitmap(img);
                        }
                        catch (Exception ex)
                        {
                            throw new JsonSerializationException("Could not read image from 'data:image/' string. Property: " + Name, ex);
                        }
                    }
                }
                else
                {
                    // Path.Combine returns the path unchanged when it is rooted, so absolute paths
                    // ignore the prefix; e.g. "icons/a.png" under "C:\ext" is read from
                    // "C:\ext\icons/a.png". A missing file gives null, not an error.
                    String fullPath = Path.Combine(filePrefix, path);
                    if (File.Exists(fullPath))
                    {
                        using (FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                        {
                            try
                            {
                                using (Image img = Image.FromStream(fs)) retval = new Bitmap(img);
                            }
                            catch (Exception ex)
                            {
                                throw new JsonSerializationException("Could not read image file '" + fullPath + "'. Property: " + Name, ex);
                            }
                        }
                    }
                }
            }

            // Only converters that set a DefaultIconUrl substitute an image; the others return
            // null for a missing file or a non-string value.
            if (retval == null && DefaultIconUrl != null)
            {
                // Resolved as a WPF pack URI from the application's resources.
                using (Stream defaultIconStream = Application.GetResourceStream(new Uri(DefaultIconUrl)).Stream)
                {
                    using (Image img = Image.FromStream(defaultIconStream)) retval = new Bitmap(img);
                }
            }
            return retval;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            IExtensionDataContainer container = serializer.Context.Context as IExtensionDataContainer;
            if (container != null)
            {
                writer.WriteValue("ixnevia://extension-resources/" + container.ExtensionData.UID + "/" + Name);
            }
            else
            {
                writer.WriteValue("ixnevia://resources/Images/ErrorImage");
            }
        }
    }

    /// <summary>
    /// The only converter with a fallback image, so a broken main icon becomes the error widget
    /// icon instead of null.
    /// </summary>
    class ExtensionIconJsonConverter : ExtensionIconJsonConverterBase
    {
        protected override string Name => "icon";

        protected override string DefaultIconUrl =>
            "pack://application:,,,/IxneVia.Client.Core;component/Resources/Images/Icons/ErrorWidgetIcon_256x256_MouseOver.png";
    }
    class ExtensionGrayIconJsonConverter : ExtensionIconJsonConverterBase
    {
        protected override string Name => "icon_gray";
    }
    class ExtensionMessageBoxBackgroundImageJsonConverter : ExtensionIconJsonConverterBase
    {
        protected override string Name => "messagebox_background_image";
    }
    class ExtensionSettingsBackgroundImageJsonConverter : ExtensionIconJsonConverterBase
    {
        protected override string Name => "settings_background_image";
    }
    class ExtensionSettingsScreenshotImageJsonConverter : ExtensionIconJsonConverterBase
    {
        protected override string Name => "settings_screenshot_image";
    }
    class ExtensionSettingsLargeIconJsonConverter : ExtensionIconJsonConverterBase
    {
        protected override string Name => "settings_large_icon";
    }
    class ExtensionPreviewImageJsonConverter : ExtensionIconJsonConverterBase
    {
        protected override string Name => "preview_image";
    }

    /// <summary>
    /// Lets a path make a round trip while keeping where it was loaded from: reading pairs the base
    /// directory (A) with the raw string (B), and writing emits only B.
    /// </summary>
    class ExtensionPathJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof (Pair<string, string>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                                        JsonSerializer serializer)
        {
            // A null prefix is stored as A without complaint; only a non-string context makes the
            // cast throw.
            string filePrefix = (string)serializer.Context.Context;
            if (reader.Value is String)
            {
                String path = (String) reader.Value;
                return new Pair<string, string> {A = filePrefix, B = path};
            }
            // Non-string tokens, such as null or numbers, are returned as read and not wrapped in
            // a Pair.
            return reader.Value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Pair<string, string> pair = value as Pair<string, string>;
            if (pair != null)
            {
                writer.WriteValue(pair.B);
            }
            else
            {
                // Anything that is not a Pair, including null, is written as a plain value.
                writer.WriteValue(value);
            }
        }
    }

    /// <summary>
    /// Both coordinates are nullable, so default(OwPoint) and a JSON object without top or left
    /// leave them null; the constructor sets both.
    /// </summary>
    public struct OwPoint
    {
        private int? m_Top;
        private int? m_Left;

        public OwPoint(int left, int top)
        {
            m_Left = left;
            m_Top = top;
        }

        [JsonProperty("top")]
        public int? Top
        {
            get { return m_Top; }
            set { m_Top = value; }
        }
        [JsonProperty("left")]
        public int? Left
        {
            get { return m_Left; }
            set { m_Left = value; }
        }
    }

    /// <summary>
    /// As with OwPoint, a missing width or height stays null unless set through the constructor.
    /// </summary>
    public struct OwSize
    {
        private int? m_Width;
        private int? m_Height;

        public OwSize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        [JsonProperty("width")]
        public int? Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }
        [JsonProperty("height")]
        public int? Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }
    }

    /// <summary>
    /// Settings for one extension window as read from a manifest. The constructor gives the value a
    /// property keeps when its JSON key is absent. The DefaultValue attributes take effect when
    /// reading only where a property asks for DefaultValueHandling.Populate (show_in_taskbar,
    /// show_minimize, show_maximize), or where serializer settings use them.
    /// </summary>
    public class ExtensionWindowData
    {
        public ExtensionWindowData()
        {
            GrabFocusOnDesktop = true;
            FocusGameTakeOver = eFocusGameTakeOverJsonType.None;
            BackgroundOptimization = true;
            ShowMaximize = false;
            DisableBlur = false;
            DesktopAsNativeWindow = false;
            IsBackgroundPage = false;
            DisableDirectRendering = false;
            IsolatedOrigins = string.Empty;
            EnableTopSiteIsolation = true;
            AllowLocalFileAccess = false;
            Style = null;
		    // The constructor sets block_top_window_navigation, popup_blocker and mute to true,
		    // matching their DefaultValue attributes.
		    BlockTopWindowNavigation = true;
            PopupBlocker = true;
            IsMuted = true;
        }

        [JsonIgnore]
        public string Name { get; set; }
        /// <summary>
        /// Required.Always makes deserialization throw if "file" is missing or null.
        /// </summary>
        [JsonProperty("file", Required = Required.Always)]
        public string File { get; set; }
        /// <summary>
        /// The constructor does not set this, so Populate is what makes a missing key read as true;
        /// without it the property would stay false.
        /// </summary>
        [JsonProperty("show_in_taskbar", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(true)]
        public bool ShowInTaskBar { get; set; }
        [JsonProperty("transparent")]
        [DefaultValue(false)]
        public bool IsTransparent { get; set; }
        [JsonProperty("override_on_update")]
        [DefaultValue(false)]
        public bool ShouldOverride { get; set; }
        [JsonProperty("resizable")]
        [DefaultValue(false)]
        public bool CanResize { get; set; }
        [JsonProperty("show_minimize", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(true)]
        public bool ShowMinimize { get; set; }
        [JsonProperty("show_maximize", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool ShowMaximize { get; set; }
        [JsonProperty("clickthrough")]
        [DefaultValue(false)]
        public bool IsClickthrough { get; set; }
        [JsonProperty("disable_rightclick")]
        [DefaultValue(false)]
        public bool DisableRightClick { get; set; }
        [JsonProperty("forcecapture")]
        [DefaultValue(false)]
        public bool ForceCapture { get; set; }
        [JsonProperty("show_only_on_stream")]
        [DefaultValue(false)]
        public bool ShowOnlyOnStream { get; set; }
        [JsonProperty("ignore_keyboard_events")]
        [DefaultValue(false)]
        public bool IgnoreKeyboardEvents { get; set; }
        [JsonProperty("in_game_only")]
        [DefaultValue(false)]
        public bool InGameOnly { get; set; }
        [JsonProperty("dpi_unaware")]
        [DefaultValue(false)]
        public bool IsDPIUnaware { get; set; }
        [JsonProperty("desktop_only")]
        [DefaultValue(false)]
        public bool DesktopOnly { get; set; }
        [JsonProperty("block_top_window_navigation")]
        [DefaultValue(true)]
        public bool BlockTopWindowNavigation { get; set; }
        [JsonProperty("popup_blocker")]
        [DefaultValue(true)]
        public bool PopupBlocker { get; set; }
        [JsonProperty("disable_restore_animation")]
        [DefaultValue(false)]
        public bool DisableAnimations { get; set; }
        [JsonProperty("grab_keyboard_focus")]
        [DefaultValue(false)]
        public bool GrabKeyboardFocus { get; set; }

        [JsonProperty("grab_focus_on_desktop")]
        [DefaultValue(true)]
        public bool GrabFocusOnDesktop { get; set; }
        [JsonProperty("focus_game_takeover")]
        [JsonConverter(typeof(FocusGameTakeOverTypeJsonConverter))]
        public eFocusGameTakeOverJsonType FocusGameTakeOver { get; set; }
        /// <summary>
        /// A public field rather than a property; Json.NET still reads and writes it through its
        /// JsonProperty attribute, and Clone copies it.
        /// </summary>
        [JsonProperty("focus_game_takeover_release_hotkey")]
        public string FocusGameTakeOverReleaseHotkey;
        /// <summary>
        /// Unless the serializer is set to populate defaults, a missing size leaves Size at
        /// default(OwSize), so Width and Height read null rather than 400 and 300.
        /// </summary>
        [JsonProperty("size")]
        [DefaultValue("{\"width\":400, \"height\":300}")]
        public OwSize Size { get; set; }
        [JsonProperty("restrict_to_game_bounds")]
        public bool RestrictToGameBounds { get; set; }
        [JsonIgnore]
        public int? Width
        {
            get { return Size.Width; }
        }
        [JsonIgnore]
        public int? Height
        {
            get { return Size.Height; }
        }
        [JsonProperty("min_size")]
        [DefaultValue("{\"width\":100, \"height\":100}")]
        public OwSize MinSize { get; set; }
        [JsonIgnore]
        public int? MinWidth
        {
            get { return MinSize.Width; }
        }
        [JsonIgnore]
        public int? MinHeight
        {
            get { return MinSize.Height; }
        }
        [JsonProperty("max_size")]
        [DefaultValue("{\"width\":1920, \"height\":1080}")]
        public OwSize MaxSize { get; set; }
        [JsonIgnore]
        public int? MaxWidth
        {
            get { return MaxSize.Width; }
        }
        [JsonIgnore]
        public int? MaxHeight
        {
            get { return MaxSize.Height; }
        }
        [JsonProperty("start_position")]
        [DefaultValue("{\"top\":0, \"left\":0}")]
        public OwPoint StartPosition { get; set; }
        [JsonProperty("topmost")]
        [DefaultValue(false)]
        public bool IsTopmost { get; set; }
        [JsonProperty("bottommost")]
        [DefaultValue(false)]
        public bool IsBottomMost { get; set; }
        /// <summary>
        /// Top and Left come from start_position and are null when it is absent or lacks that key.
        /// </summary>
        [JsonIgnore]
        public int? Top
        {
            get { return StartPosition.Top; }
        }
        [JsonIgnore]
        public int? Left
        {
            get { return StartPosition.Left; }
        }

        [JsonProperty("keep_window_location")]
        [DefaultValue(false)]
        public bool KeepWindowLocation { get; set; }
        [JsonProperty("background_optimization")]
        [DefaultValue(false)]
        public bool BackgroundOptimization { get; set; }
        [JsonProperty("mute")]
        [DefaultValue(true)]
        public bool IsMuted { get; set; }
        [JsonProperty("mute_excluded_hosts")]
        public string[] MuteExcludedHosts { get; set; }
        [JsonProperty("disable_blur")]
        [DefaultValue(false)]
        public bool DisableBlur { get; set; }
        [JsonProperty("native_window")]
        [DefaultValue(false)]
        public bool DesktopAsNativeWindow { get; set; }
        [JsonProperty("disable_auto_dpi_sizing")]
        [DefaultValue(false)]
        public bool DisableAutoDPISizing { get; set; }
        [JsonProperty("disable_direct_rendering")]
        [DefaultValue(false)]
        public bool DisableDirectRendering { get; set; }
        [JsonProperty("is_background_page")]
        [DefaultValue(false)]
        public bool IsBackgroundPage { get; set; }
        [JsonProperty("enable_top_isolation")]
        [DefaultValue(true)]
        [Obsolete("This method is deprecated. moved to extension data section.")]
        public bool EnableTopSiteIsolation { get; set; }
        [JsonProperty("style")]
        [JsonConverter(typeof(StringEnumConverter))]
        public IxneVia.BL.Interfaces.Enums.WindowStyle? Style { get; set; }
        // Left here for compatibility with older configurations. The value is not used anymore
        [JsonProperty("isolated_origins")]
        [Obsolete("This method is deprecated. moved to extension data section.")]
        public string IsolatedOrigins { get; set; }
        /// <summary>
        /// Nullable, so an absent key can be told apart from an explicit false.
        /// </summary>
        [JsonProperty("disable_hardware_acceleration")] 
        public bool? DisableGPUComposition { get; set; }
        [JsonProperty("allow_local_file_access")]
        public bool AllowLocalFileAccess { get; set; }
        [JsonProperty("is_alt_f4_blocked")]
        public bool IsAltF4Blocked { get; set; }
        [JsonProperty("dev_tools_window_style")]
        public bool DevToolsAsWindow { get; set; }
        [JsonProperty("open_dev_tools")]
        public bool OpenDevTools { get; set; }
        [JsonProperty("debug_url")]
        public string OverrideDebugUrl { get; set; }
        [JsonProperty("optimize_accelerate_rendering")] 
        public bool OptimizeAcceleration { get; set; }
        [JsonProperty("show_background_layer")]
        public bool ShowBackgroundLayer { get; set; }

        /// <summary>
        /// Copies member by member. OwSize and OwPoint are structs and copy by value, but the
        /// MuteExcludedHosts array is shared with the original, so changing its elements affects
        /// both. A member added to this class needs a line here too, or clones get its constructor
        /// value.
        /// </summary>
        public ExtensionWindowData Clone()
        {
            return new ExtensionWindowData
                       {
                           Name = Name,
                           File = File,
                           StartPosition = StartPosition,
                           MaxSize = MaxSize,
                           MinSize = MinSize,
                           Size = Size,
                           InGameOnly = InGameOnly,
                           IsDPIUnaware = IsDPIUnaware,
                           DesktopOnly = DesktopOnly,
                           DisableAnimations = DisableAnimations,
                           CanResize = CanResize,
                           ForceCapture = ForceCapture,
                           ShowOnlyOnStream = ShowOnlyOnStream,
                           ShouldOverride = ShouldOverride,
                           IsClickthrough = IsClickthrough,
                           DisableRightClick = DisableRightClick,
                           IgnoreKeyboardEvents = IgnoreKeyboardEvents,
                           BlockTopWindowNavigation = BlockTopWindowNavigation,
                           PopupBlocker = PopupBlocker,
                           IsTransparent = IsTransparent,
                           ShowInTaskBar = ShowInTaskBar,
                           ShowMinimize = ShowMinimize,
                           ShowMaximize = ShowMaximize,
                           GrabKeyboardFocus = GrabKeyboardFocus,
                           GrabFocusOnDesktop = GrabFocusOnDesktop,
                           IsTopmost = IsTopmost,
                           IsBottomMost = IsBottomMost,
                           KeepWindowLocation = KeepWindowLocation,
                           IsMuted = IsMuted,
                           MuteExcludedHosts = MuteExcludedHosts,
                           FocusGameTakeOver = FocusGameTakeOver,
                           FocusGameTakeOverReleaseHotkey = FocusGameTakeOverReleaseHotkey,
                           Style = Style,
                           BackgroundOptimization = BackgroundOptimization,
                           DisableBlur = DisableBlur,
                           DesktopAsNativeWindow = DesktopAsNativeWindow,
                           DisableAutoDPISizing = DisableAutoDPISizing,
                           IsBackgroundPage = IsBackgroundPage,
                           DisableDirectRendering = DisableDirectRendering,
                           IsolatedOrigins = IsolatedOrigins,
                           EnableTopSiteIsolation = EnableTopSiteIsolation,
                           AllowLocalFileAccess = AllowLocalFileAccess,
                           DisableGPUComposition = DisableGPUComposition,
						   IsAltF4Blocked = IsAltF4Blocked,
                           DevToolsAsWindow = DevToolsAsWindow,
                           OverrideDebugUrl = OverrideDebugUrl,
                           OptimizeAcceleration = OptimizeAcceleration,
                           RestrictToGameBounds = RestrictToGameBounds,
                           OpenDevTools = OpenDevTools,
                           ShowBackgroundLayer = ShowBackgroundLayer
            };
        }

        /// <summary>
        /// Values held by FocusGameTakeOver; how JSON text maps onto them is left to
        /// FocusGameTakeOverTypeJsonConverter.
        /// </summary>
        public enum eFocusGameTakeOverJsonType
        {
            None = 0,
            ReleaseOnHidden = 1,
            ReleaseOnLostFocus = 2
        }
    }
}
