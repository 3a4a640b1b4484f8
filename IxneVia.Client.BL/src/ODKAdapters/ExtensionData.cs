/*
 * Describes an installed extension read from its JSON manifest, with identity by UID and derived
 * flags that control launching, dock buttons and install state. Deserialization leaves Data and
 * MetadataObject as raw JSON tokens, so ParseData must run once afterwards to replace them by Type
 * with typed settings and metadata. The other members mostly read BasicMetadata and Metadata, so
 * they depend on that step. RefreshTaskbarIcon picks the first icon that exists on disk and
 * CacheExtensionTaskbarIcon stores it as an .ico under the packages cache, exposing the result
 * through TaskbarIcon. ToLocalAppData copies the fields the store and dock read into a
 * LocalAppData or LocalSkinData.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Enums.Converters;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Service;
using Ixnevia.Extensions;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.ODKAdapters
{
	public class ExtensionData : IEquatable<ExtensionData>, IExtensionData, IInternalExtensionData, IExtensionDataContainer
	{
		private static readonly ILogger _logger = LogHelper.GetLogger();

		#region Serialize properties
		/// <summary>
		/// Required.Always makes Json.NET throw when manifest_version is absent; the same holds for
		/// type and data below.
		/// </summary>
		[JsonProperty("manifest_version", Required = Required.Always)]
		public double ManifestVersion { get; set; }

		[JsonProperty("type", Required = Required.Always)]
		[JsonConverter(typeof(ExtensionTypeJsonConverter))]
		public ExtensionType Type { get; set; }

		/// <summary>
		/// Covers only ReactApp and WebApp; WebAppOnline and WebAppOnlineUrl are not counted, which
		/// also affects HasDevTools and HasDockButton.
		/// </summary>
		[JsonIgnore]
		public bool IsWebApp => Type == ExtensionType.ReactApp || Type == ExtensionType.WebApp;

		/// <summary>
		/// Required.AllowNull means the meta key must be present, though its value may be null; it
		/// stays a raw JToken until ParseData reads it.
		/// </summary>
		[JsonProperty("meta", Required = Required.AllowNull)]
		[DocumentationType(typeof(ExtensionMetadata))]
		public object MetadataObject { get; set; }

		/// <summary>
		/// This is a shortcut for Metadata when the extension type is BasicData or when the object has not yet been fully loaded.
		/// </summary>
		[JsonIgnore]
		public ExtensionBasicMetadata BasicMetadata { get; set; }

		/// <summary>
		/// ParseData fills this for every supported type except ContentProvider, which gets only
		/// BasicMetadata.
		/// </summary>
		[JsonIgnore]
		public ExtensionMetadata Metadata { get; set; }

	    private string _uID;
	    /// <summary>
	    /// UID is the identity used by Equals, GetHashCode, ToString and the icon cache folder, so
	    /// change it only before the object goes into a hashed collection or caches an icon.
	    /// </summary>
	    public string UID
	    {
	        get
	        {
	            return _uID;
	        }
	        set
	        {
	            if (_uID == value)
	            {
	                return;
	            }
	            _uID = value;
	        }
	    }

        [JsonProperty("permissions")]
		[JsonConverter(typeof(MyPermissionsConverter))]
		public Permissions Permissions { get; set; }

		[JsonProperty("channel-id")]
		public uint ChannelId { get; set; }

		[JsonProperty("in-game-plugin")]
		public string InGamePlugin { get; set; }

		/// <summary>
		/// Uses Metadata.DockButtonTitle; in case it's missing uses BasicMetadata.Name
		/// </summary>
		[JsonIgnore]
		public string DisplayName => Metadata == null || string.IsNullOrEmpty(Metadata.DockButtonTitle) ? BasicMetadata.Name : Metadata.DockButtonTitle;
		/// <summary>
		/// Unlike Name, this dereferences BasicMetadata directly, so it needs ParseData to have
		/// run; only a null AuthorDisplayName falls back to Author, not an empty one.
		/// </summary>
		[JsonIgnore]
		public string AuthorDisplayName => BasicMetadata.AuthorDisplayName ?? BasicMetadata.Author;

		[JsonProperty("ingame_plugins")]
		public InGamePluginData[] InGamePlugins { get; set; }

		[JsonProperty("dependencies")]
		public string[] Dependencies { get; set; }

		[JsonIgnore]
		public bool IsUnpacked { get; set; } // Did we extract it to OW direcotry

		[JsonIgnore]
		public string PathOnDisk { get; set; }

		[JsonIgnore]
		public bool LoadError { get; set; }

		[JsonIgnore]
		public bool IsBeingInstalledOnStartup { get; set; }

		[JsonIgnore]
		public bool MinVersionRequirementNotMet { get; set; }

		/// <summary>
		/// False both when Metadata is not parsed yet and when it has no launcher icon.
		/// </summary>
		[JsonIgnore]
		public bool HasLauncherIcon => !(Metadata?.LauncherIcon is null);

		/// <summary>
		/// Name in metadata. If metadata is not created, will be null
		/// </summary>
		[JsonIgnore]
		public string Name => BasicMetadata?.Name;

		/// <summary>
		/// Holds the raw JSON token after deserialization; ParseData replaces it with typed
		/// settings for Skin, GameEventsProvider and the web types, while other types keep the
		/// token.
		/// </summary>
		[JsonProperty("data", Required = Required.Always)]
		public object Data { get; set; }

		/// <summary>
		/// True only after ParseData has turned Data into WebAppSettings, which happens for WebApp,
		/// WebAppOnline and WebAppOnlineUrl.
		/// </summary>
		public bool OpenDevTools => (Data as WebAppSettings)?.OpenDevTools ?? false;
		#endregion

		public override int GetHashCode()
		{
			// Hashing goes through UID alone, matching Equals, so UID must be set first.
			return this.UID.GetHashCode();
		}

		public override bool Equals(object i_Obj)
		{
			// Null or any other type compares unequal; otherwise the typed overload decides.
			ExtensionData parsedObj = i_Obj as ExtensionData;
			if (parsedObj == null)
			{
				return false;
			}

			return this.Equals(parsedObj);
		}

		public bool Equals(ExtensionData i_Other)
		{
			// Ordinal string comparison of UIDs: two instances with the same UID are equal even
			// when their versions or metadata differ.
			return this.UID.Equals(i_Other.UID);
		}

        [JsonProperty("is_launchable")]
	    public bool IsLaunchable { get { return Type == ExtensionType.GameEventsProvider
                                         || Type == ExtensionType.WebApp
                                         || Type == ExtensionType.WebAppOnline
	                                     || Type == ExtensionType.WebAppOnlineUrl
                                         || Type == ExtensionType.BasicData
	                                     || Type == ExtensionType.Skin
	                                     || Type == ExtensionType.Skin
                                         || Type == ExtensionType.InOverlayWidget
                                         || Type == ExtensionType.ReactApp; } }

        [JsonProperty("has_devtools")]
		public bool HasDevTools => IsWebApp;

		[JsonProperty("is_enabled")]
		public bool IsEnabled { get; set; }

		[JsonProperty("disable_dockbutton")]
		public bool DisableDockbutton { get; set; }

		[JsonProperty("disable_add_to_uninstaller")]
		public bool DisableAddToUninstaller { get; set; }

		[JsonProperty("max_rotation_log_files")]
		public int MaxRotationLogFiles { get; set; }

		[JsonProperty("add_to_tray_menu")]
		public bool AddToTrayMenu { get; set; }

		[JsonProperty("has_dockbutton")]

        public bool HasDockButton => !DisableDockbutton && ( Type == ExtensionType.BasicData || IsWebApp );

        [JsonProperty("install_state")]
        public eInstallState InstallState { get; set; }

        [JsonProperty("is_installed")]
        public bool IsInstalled =>
            (InstallState == eInstallState.Installed) ||
            (InstallState == eInstallState.Installing) || 
            (InstallState == eInstallState.UpdateAvailable);

        [JsonProperty("options_page")]
        public string OptionsPage { get; set; }

        [JsonProperty("has_options_page")]
        public bool HasOptionsPage
	    {
	        // ParseData checks this to add an options window, so OptionsPage has to be
	        // deserialized before ParseData runs.
	        get { return !string.IsNullOrEmpty(OptionsPage); }
	    }

        [JsonProperty("hide_from_store")]
        public bool HideFromStore { get; set; }

        [JsonIgnore]
        public bool IsHidden => HideFromStore;

        [JsonProperty("is_bundled")]
        public bool IsBundled { get; set; }

        /// <summary>
        /// Call once, after JSON deserialization: on a second call Data is no longer a JToken and
        /// the cast below throws InvalidCastException. The caller's StreamingContext is passed to a
        /// fresh serializer and on to the nested ParseData calls; each supported branch sets
        /// Metadata and BasicMetadata to the same object, except ContentProvider.
        /// </summary>
        public void ParseData(StreamingContext i_Context)
		{
			JTokenReader dataReader = new JTokenReader((JToken)Data);
			JTokenReader metadataReader = new JTokenReader((JToken)MetadataObject);
			JsonSerializer dataSerializer = new JsonSerializer {Context = i_Context};
			switch (Type)
			{
				// Only the metadata is typed here; Data stays a raw token.
				case ExtensionType.InOverlayWidget:
					this.Metadata = dataSerializer.Deserialize<ExtensionMetadata>(metadataReader);
					this.BasicMetadata = this.Metadata;
					return;
				case ExtensionType.Skin:
					SkinSettings i_SkinData = dataSerializer.Deserialize<SkinSettings>(dataReader);
					// Skin settings run their own ParseData with the same context before they
					// replace Data.
					i_SkinData.ParseData(i_Context);
					this.Data = i_SkinData;
					this.Metadata = dataSerializer.Deserialize<ExtensionMetadata>(metadataReader);
					this.BasicMetadata = this.Metadata;
					return;
				case ExtensionType.GameEventsProvider:
					GameEventsProviderSettings i_GepData = dataSerializer.Deserialize<GameEventsProviderSettings>(dataReader);
					this.Data = i_GepData;
					this.Metadata = dataSerializer.Deserialize<ExtensionMetadata>(metadataReader);
					this.BasicMetadata = this.Metadata;
					return;
				case ExtensionType.WebApp:
				case ExtensionType.WebAppOnline:
                case ExtensionType.WebAppOnlineUrl:
					// Metadata is read before the settings' ParseData because that call needs the
					// app's Name.
					WebAppSettings i_WebData = dataSerializer.Deserialize<WebAppSettings>(dataReader);
					ExtensionMetadata i_Metadata = dataSerializer.Deserialize<ExtensionMetadata>(metadataReader);
					i_WebData.ParseData(i_Context, i_Metadata.Name);
					this.Data = i_WebData;
					if (HasOptionsPage)
					{
						// Registers the options page as an extra window under the key
						// OW_OptionsPage, shown in the taskbar and transparent.
						i_WebData.Windows.Add("OW_OptionsPage", new ExtensionWindowData { File = OptionsPage, ShowInTaskBar = true, IsTransparent = true });
					}
					this.Metadata = i_Metadata;
					this.BasicMetadata = this.Metadata;
					return;
				case ExtensionType.ContentProvider:
					// Only basic metadata is read, so Metadata stays null: DisplayName then falls
					// back to BasicMetadata.Name and RefreshTaskbarIcon returns at once.
					this.BasicMetadata = dataSerializer.Deserialize<ExtensionBasicMetadata>(metadataReader);
					return;
				case ExtensionType.RemoteControlProvider:
					this.Metadata = dataSerializer.Deserialize<ExtensionMetadata>(metadataReader);
					this.BasicMetadata = this.Metadata;
					return;
				default:
					// Types without a case, for example BasicData and ReactApp, throw here.
					throw new ArgumentException(string.Format("Unsupported type: {0}", this.Type));
			}
		}

		[JsonIgnore]
		IInternalExtensionData IExtensionDataContainer.ExtensionData => this;

		public override string ToString()
		{
			if (BasicMetadata != null)
			{
				// Gives "Name (UID)" once basic metadata is loaded, otherwise the UID alone.
				return $"{BasicMetadata.Name} ({UID})";
			}

			return UID;
		}

	    /// <summary>
	    /// Locks on the instance so synchronous and background refreshes run one at a time. The
	    /// window icon wins over the general icon, which wins over the launcher icon, and the first
	    /// whose file exists is used; with no Metadata or no existing file, TaskbarIcon is left as
	    /// it was.
	    /// </summary>
	    public void RefreshTaskbarIcon(bool forceUpdateCache = false)
        {
            lock (this)
            {
                try
                {
                    if (Metadata == null)
                        return;

                    Pair<string, string> IconPath = null;
                    if (IsIconExists(Metadata.WindowIconPath))
                    {
                        IconPath = Metadata.WindowIconPath;
                    }
                    else if (IsIconExists(Metadata.IconPath))
                    {
                        IconPath = Metadata.IconPath;
                    }
                    else if (IsIconExists(Metadata.LauncherIcon))
                    {
                        IconPath = Metadata.LauncherIcon;
                    }

                    if (IconPath is null)
                        return;

                    CacheExtensionTaskbarIcon(IconPath, forceUpdateCache);
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx($"error set task-bar icon for '{UID}'", ex);
                    // Any failure clears TaskbarIcon, so callers see no icon instead of a path
                    // that may be half written.
                    TaskbarIcon = null;
                }
            }
        }

	    /// <summary>
	    /// Joins the folder part A with the file part B; a null pair or any exception from building
	    /// or checking the path counts as missing.
	    /// </summary>
	    private static bool IsIconExists(Pair<string, string> iconPath)
	    {
	        try
	        {
	            if (iconPath is null)
	                return false;

	            return File.Exists(Path.Combine(iconPath.A, iconPath.B));
	        }
	        catch
	        {
	            return false;
	        }
	    }

	    public void RefreshTaskbarIconAsync(bool force = true)
	    {
	        // Runs on the thread pool without waiting; failures are logged inside
	        // RefreshTaskbarIcon, and unlike the synchronous call, force defaults to true.
	        System.Threading.Tasks.Task.Run(() => RefreshTaskbarIcon(force));
	    }

        private void CacheExtensionTaskbarIcon(Pair<string, string> iconPath, bool forceUpdateCache = false)
        {
            // The lock is re-entrant on the same thread, so entering it again from
            // RefreshTaskbarIcon does not deadlock.
            lock (this)
            {
                try
                {
                    // A path that is already cached is kept unless forced.
                    if (!String.IsNullOrEmpty(TaskbarIcon) && !forceUpdateCache)
                    {
                        return;
                    }

                    // The cache target is PackagesCacheFolder\<UID>\icon.ico, one file per
                    // extension.
                    TaskbarIcon = Path.Combine(HelperCommonConfiguration.PackagesCacheFolder, UID, "icon.ico");

                    bool fileExists = File.Exists(TaskbarIcon);

                    // A file left from an earlier run is reused unless forced.
                    if (fileExists && !forceUpdateCache)
                        return;

                    string realIconPath = Path.Combine(iconPath.A, iconPath.B);
                    // If the source file is missing, a cached file that already exists stays in
                    // use; otherwise TaskbarIcon becomes null. BasicData apps skip the warning.
                    if (!File.Exists(realIconPath))
                    {
                        if (Type != ExtensionType.BasicData)
                        {
                            _logger.LogWarning($"fail to create taskbar icon for '{UID}'. file not find '{realIconPath}'");
                        }

                        if (!fileExists)
                        {
                            TaskbarIcon = null;
                        }
                        return;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(TaskbarIcon));
                    // The extension check is case-sensitive, so an icon ending in ".ICO" goes
                    // through the bitmap conversion instead of a copy.
                    if (Path.GetExtension(realIconPath) == ".ico")
                    {
                        File.Copy(realIconPath, TaskbarIcon, true);
                    }
                    else
                    {
                        // Other formats are loaded as a bitmap and turned into an icon; when the
                        // bitmap comes back null, nothing is written.
                        using(Bitmap bitmap = ExtensionMetadata.ReadIconFromDisk(iconPath))
                        {
                            if (bitmap != null)
                            {
                                using (IcoFormat icon = IconUtil.CreateIcon(bitmap))
                                {
                                    // FileMode.Create overwrites an icon that was cached before.
                                    using (FileStream stream = new FileStream(TaskbarIcon, FileMode.Create))
                                    {
                                        icon.Save(stream);
                                        stream.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    if (Type != ExtensionType.BasicData)
                    {
                        _logger.LogWarningEx($"error creating taskbar icon for '{UID}'", exception);
                    }

                    // After an error, the path is kept only if a file actually exists there.
                    if (string.IsNullOrEmpty(TaskbarIcon) || !File.Exists(TaskbarIcon))
                    {
                        TaskbarIcon = null;
                    }
                }
            }
        }

        [JsonIgnore]
        public string TaskbarIcon
        {
            get;
            // Only the two icon methods above set this.
            private set;
        }

        [JsonIgnore]
        public Version Version => BasicMetadata?.Version;
        [JsonIgnore]
        string IExtensionData.Author => BasicMetadata?.Author;
        [JsonIgnore]
        string IExtensionData.Description => Metadata?.Description;
        [JsonIgnore]
        public string DockButtonTitle => Metadata?.DockButtonTitle;
        /// <summary>
        /// Exposes the Permissions enum through the interface as its integer value.
        /// </summary>
        int IExtensionData.Permissions => (int) Permissions;
        IExtensionBasicMetadata IExtensionData.BasicMetadata => BasicMetadata;

        /// <summary>The same for an app known by its interface (an ExtensionData).</summary>
        public static LocalAppData ToLocalAppData(IExtensionData i_ExtensionData)
        {
            // The cast throws InvalidCastException when the interface is implemented by any other
            // type.
            return ToLocalAppData((ExtensionData)i_ExtensionData);
        }

        /// <summary>
        /// The app as the store and the dock read it: a skin comes with its components, and the
        /// icon is the store icon, else the app icon.
        /// </summary>
        public static LocalAppData ToLocalAppData(ExtensionData i_ExtensionData)
        {
            // A skin becomes LocalSkinData carrying its components, which are null until ParseData
            // has made Data into SkinSettings.
            LocalAppData localAppData = i_ExtensionData.Type == ExtensionType.Skin
                ? new LocalSkinData { Components = (i_ExtensionData.Data as SkinSettings)?.Components }
                : new LocalAppData();

            localAppData.UID = i_ExtensionData.UID;
            localAppData.Version = i_ExtensionData.BasicMetadata?.Version;
            localAppData.Name = i_ExtensionData.BasicMetadata?.Name;
            localAppData.Author = i_ExtensionData.BasicMetadata?.Author;
            localAppData.InstallState = i_ExtensionData.InstallState;
            localAppData.PathOnDisk = i_ExtensionData.PathOnDisk;
            localAppData.IsUnpacked = i_ExtensionData.IsUnpacked;
            localAppData.AppType = i_ExtensionData.Type == ExtensionType.Skin ? AppType.CustomSkin : AppType.Extension;
            // Taken from HasDockButton, so it depends on the type and the disable flag.
            localAppData.IsCurrentlyInDock = i_ExtensionData.HasDockButton;

            // The store icon wins over the app icon; unlike the taskbar path, the file is not
            // checked for existence.
            Pair<string, string> icon = i_ExtensionData.Metadata?.StoreIconPath ?? i_ExtensionData.Metadata?.IconPath;
            if (icon != null)
            {
                localAppData.IconPathOnDisk = Path.Combine(icon.A, icon.B);
            }

            return localAppData;
        }
    }
}
