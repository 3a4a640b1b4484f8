/*
 * Extends the basic extension metadata with a description, a dock button title and several icons
 * read from JSON. ExtensionPathJsonConverter turns each icon key into a pair of path parts. The
 * path property's setter at once loads that file into its matching Bitmap through
 * ReadIconFromDisk, so assigning a path also replaces the image. Any failure to load yields a null
 * Bitmap instead of an exception. Launcher and tray icons keep only their path pairs, and no image
 * is loaded for them.
 */
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;

namespace IxneVia.Client.BL.ODKAdapters
{
    [DocumentationInheritence(DocumentationInheritenceMode.Inherit)]
    public class ExtensionMetadata : ExtensionBasicMetadata
    {
        /// <summary>
        /// Static because ReadIconFromDisk is static and logs through it.
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        [JsonProperty("description", Required = Required.Always)]
        public string Description { get; set; }

        [JsonProperty("dock_button_title")]
        public string DockButtonTitle { get; set; }

        /// <summary>
        /// Filled by the IconPath setter; JsonIgnore keeps the Bitmap out of JSON in both
        /// directions.
        /// </summary>
        [JsonIgnore]
        public Bitmap Icon { get; set; }
        [JsonIgnore]
        public Bitmap WindownIcon { get; set; }

        [JsonProperty("splash_image")]
        public string splash_image { get; set; }

        /// <summary>
        /// Instance wrapper that passes this extension's inherited Name, so read errors in the log
        /// identify the extension.
        /// </summary>
        private Bitmap readIconFromDisk(Pair<string, string> i_PathParts)
        {
            return ReadIconFromDisk(i_PathParts, Name);
        }

        /// <summary>
        /// Joins A then B with Path.Combine and decodes the file at that path. Returns null for a
        /// null pair or a nonexistent file. A decode error is logged with the name and also returns
        /// null. Any other exception, such as one from Path.Combine, returns null without logging.
        /// </summary>
        internal static Bitmap ReadIconFromDisk(Pair<string, string> i_PathParts, string name = null)
        {
            if (i_PathParts == null)
            {
                return null;
            }

            try
            {
                string iconFullPath = Path.Combine(i_PathParts.A, i_PathParts.B);

                if (File.Exists(iconFullPath))
                {
                    try
                    {
                        // Reading every byte first means the file itself is not held open while
                        // the image is decoded.
                        using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(iconFullPath)))
                        using (Image decoded = Image.FromStream(ms))
                        {
                            // The decoded image is copied into a new bitmap before the stream is
                            // disposed, so the returned bitmap does not depend on the stream.
                            return new Bitmap(decoded);
                        }
                    }

                    catch (Exception ex)
                    {
                        s_Logger.LogErrorEx($"read icon error {iconFullPath}: {name ?? string.Empty}", ex);
                        return null;
                    }
                }
            }
            catch
            {
                // Catches failures outside decoding, such as Path.Combine rejecting a part, and
                // returns null with no log entry.
                return null;
            }

            // Reached when the combined path names no existing file.
            return null;
        }

        private Pair<string, string> m_IconPath;

        /// <summary>
        /// Assigning this path, including during deserialization, reads the disk synchronously and
        /// replaces Icon; assigning null clears Icon.
        /// </summary>
        [JsonProperty("icon")]
        [JsonConverter(typeof(ExtensionPathJsonConverter))]
        public Pair<string, string> IconPath
        {
            get { return m_IconPath; }
            set
            {
                m_IconPath = value;
                Icon = readIconFromDisk(value);
            }
        }

        private Pair<string, string> m_WindowIconPath;

        /// <summary>
        /// Same load-on-set pattern, filling WindownIcon from this path.
        /// </summary>
        [JsonProperty("window_icon")]
        [JsonConverter(typeof(ExtensionPathJsonConverter))]
        public Pair<string, string> WindowIconPath
        {
            get { return m_WindowIconPath; }
            set
            {
                m_WindowIconPath = value;
                WindownIcon = readIconFromDisk(value);
            }
        }

        [JsonIgnore]
        public Bitmap IconGray { get; set; }
        private Pair<string, string> m_IconGrayPath;

        /// <summary>
        /// IconGray is loaded from this path whenever it is assigned.
        /// </summary>
        [JsonProperty("icon_gray")]
        [JsonConverter(typeof(ExtensionPathJsonConverter))]
        public Pair<string, string> IconGrayPath
        {
            get { return m_IconGrayPath; }
            set
            {
                m_IconGrayPath = value;
                IconGray = readIconFromDisk(value);
            }
        }

        private Pair<string, string> m_StoreIconPath;

        /// <summary>
        /// StoreIcon is loaded from this path whenever it is assigned.
        /// </summary>
        [JsonProperty("store_icon")]
        [JsonConverter(typeof(ExtensionPathJsonConverter))]
        public Pair<string, string> StoreIconPath
        {
            get { return m_StoreIconPath; }
            set
            {
                m_StoreIconPath = value;
                StoreIcon = readIconFromDisk(value);
            }
        }
        [JsonIgnore]
        public Bitmap StoreIcon { get; set; }

        /// <summary>
        /// Unlike the icon paths above, launcher and tray paths are only stored; no Bitmap is read
        /// for them.
        /// </summary>
        [JsonProperty("launcher_icon")]
        [JsonConverter(typeof(ExtensionPathJsonConverter))]
        public Pair<string, string> LauncherIcon { get; set; }

        [JsonProperty("tray_icon")]
        [JsonConverter(typeof(ExtensionPathJsonConverter))]
        public Pair<string, string> TrayIcon { get; set; }
    }
}
