/*
 * Builds the client's current skin from a skin folder on disk and tells listeners when it changes.
 * A static table lists, per component, which images, frame sequences, MP3 files and
 * Definitions.json values make up each element; loadSkin walks it and turns each description into
 * a loaded property, or into placeholders when no skin is chosen. SetCurrentSkinParameters saves
 * the id, aims a file watcher at the folder and queues a refresh; refreshes run through the action
 * queue, merge while one is running, and end by raising CurrentSkinChanged, which also updates the
 * overlay.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.CommonUtils.SharedFramework;
using Ixnevia.Extensions;

namespace IxneVia.Client.BL.Managers
{
    public class SkinsManager
    {
        #region Classes
        /// <summary>
        /// Identity of a chosen skin: its id, the folder loadSkin reads every file from, and the
        /// components taken from the extension data.
        /// </summary>
        public class SkinParameters
        {
            public SkinParameters(string i_Uid, string i_PathOnDisk, SkinComponents i_Components)
            {
                Uid = i_Uid;
                PathOnDisk = i_PathOnDisk;
                Components = i_Components;
            }

            public SkinComponents Components { get; private set; }

            public string PathOnDisk { get; private set; }

            public string Uid { get; private set; }
        }

        /// <summary>
        /// One named skin element; loadSkin turns each description in SkinPropertyDescriptions into
        /// a property and adds them to the element in this list order.
        /// </summary>
        private class SkinElementDescription
        {
            #region Fields

            /// <summary>
            /// Filled from the constructor's params array through the List constructor, which
            /// copies the items, so later changes to that array do not reach this list.
            /// </summary>
            public List<SkinPropertyDescription> SkinPropertyDescriptions;

            #endregion Fields

            #region Properties

            public string Name { get; set; }

            #endregion Properties

            #region Constructors

            public SkinElementDescription(string i_Name, params SkinPropertyDescription[] i_SkinPropertyDescriptions)
            {
                Name = i_Name;
                SkinPropertyDescriptions = new List<SkinPropertyDescription>(i_SkinPropertyDescriptions);
            }

            #endregion Constructors
        }

        /// <summary>
        /// Base of all property descriptions; Name becomes the loaded property's name, and the
        /// file-based extractors join SubdirectoryPath onto the skin folder before adding their
        /// file name.
        /// </summary>
        private abstract class SkinPropertyDescription
        {
            #region Properties

            public string Name { get; set; }

            public string SubdirectoryPath { get; set; }

            #endregion Properties

            #region Constructors

            public SkinPropertyDescription(string i_Name, string i_SubDirectoryPath)
            {
                Name = i_Name;
                SubdirectoryPath = i_SubDirectoryPath;
            }

            #endregion Constructors
        }

        private class ImageSkinPropertyDescription : SkinPropertyDescription
        {
            #region Properties

            public string FileName { get; set; }

            /// <summary>
            /// When true, the file is decoded with System.Drawing and re-encoded as PNG before WPF
            /// loads it (loadImageSourceFromStreamFixDPI); when false, WPF reads the file's bytes
            /// directly.
            /// </summary>
            public bool ShouldFixDPI { get; set; }

            #endregion Properties

            #region Constructors

            public ImageSkinPropertyDescription(string i_Name, string i_SubdirectoryPath, string i_FileName,
                bool i_ShouldFixDPI = false)
                : base(i_Name, i_SubdirectoryPath)
            {
                FileName = i_FileName;
                ShouldFixDPI = i_ShouldFixDPI;
            }

            #endregion Constructors
        }

        /// <summary>
        /// One image cut into Rows by Columns tiles, each ColumnWidth by RowHeight pixels, read
        /// from the skin folder by the matrix overload of extractSkinPropertyByDescription.
        /// </summary>
        private class ImageMatrixPropertyDescription : ImageSkinPropertyDescription
        {
            #region Properties

            public int Rows { get; set; }

            public int Columns { get; set; }

            public int ColumnWidth { get; set; }

            public int RowHeight { get; set; }

            #endregion Properties

            #region Constructors

            /// <summary>
            /// The base gets an empty subdirectory and the relative path as FileName, so the
            /// extractor joins the skin folder with this path alone.
            /// </summary>
            public ImageMatrixPropertyDescription(string i_Name, string i_RelativePathToImage, int i_Rows, int i_Columns,
                int i_ColumnWidth, int i_RowHeight)
                : base(i_Name, "", i_RelativePathToImage)
            {
                Rows = i_Rows;
                Columns = i_Columns;
                ColumnWidth = i_ColumnWidth;
                RowHeight = i_RowHeight;
            }

            #endregion Constructors
        }

        private class Mp3ByteArraySkinPropertyDescription : SkinPropertyDescription
        {
            #region Properties

            public string FileName { get; set; }

            #endregion Properties

            #region Constructors

            public Mp3ByteArraySkinPropertyDescription(string i_Name, string i_SubdirectoryPath, string i_FileName)
                : base(i_Name, i_SubdirectoryPath)
            {
                FileName = i_FileName;
            }

            #endregion Constructors
        }

        private class StringSkinPropertyDescription : SkinPropertyDescription
        {
            #region Properties

            /// <summary>
            /// JSON path given to SelectToken on the parsed Definitions.json; for example
            /// "dockButton.isAlwaysColorIcon" reads the isAlwaysColorIcon member of the top-level
            /// dockButton object.
            /// </summary>
            public string ParamPathInDefinitionsFile { get; set; }

            #endregion Properties

            #region Constructors

            public StringSkinPropertyDescription(string i_Name, string i_ParamNameInDefinitionsFile)
                : base(i_Name, "")
            {
                ParamPathInDefinitionsFile = i_ParamNameInDefinitionsFile;
            }

            #endregion Constructors
        }

        /// <summary>
        /// Reads the same string as its base and then converts it with WPF's ColorConverter; a
        /// missing value or one that does not convert gives a null color.
        /// </summary>
        private class ColorSkinPropertyDescription : StringSkinPropertyDescription
        {
            #region Constructors

            public ColorSkinPropertyDescription(string i_Name, string i_ParamNameInDefinitionsFile)
                : base(i_Name, i_ParamNameInDefinitionsFile)
            { }

            #endregion Constructors
        }

        /// <summary>
        /// FileName here is a pattern, not one file: its stem and extension pick out numbered
        /// frames in SubdirectoryPath, such as CompactToRegular_0.png or CompactToRegular12.png,
        /// which are ordered by number.
        /// </summary>
        private class ImageSequencePropertyDescription : SkinPropertyDescription
        {
            #region Properties

            public string FileName { get; set; }

            public bool ShouldFixDPI { get; set; }

            #endregion Properties

            #region Constructors

            public ImageSequencePropertyDescription(string i_Name, string i_SubdirectoryPath, string i_FileName,
                bool i_ShouldFixDPI = false)
                : base(i_Name, i_SubdirectoryPath)
            {
                FileName = i_FileName;
                ShouldFixDPI = i_ShouldFixDPI;
            }

            #endregion Constructors
        }

        #endregion Classes

        #region Constants

        private const string k_DefaultSkinString = "Default";
        /// <summary>
        /// Resolved against the skin folder by loadSkin; when the file is absent, every string and
        /// color property gets no value.
        /// </summary>
        private const string k_DefinitionsRelativePath = "Definitions.json";
        #endregion Constants

        #region Delegate

        /// <summary>
        /// The first argument is true only for the event that ends a refresh started by a user
        /// selection; the second is the list created in s_BadDpiImagePaths for the load that just
        /// finished.
        /// </summary>
        public delegate void CurrentSkinChangedDelegate(bool i_WasSkinDirectlySetByUser,
            List<string> i_BadDpiImagePaths);
        #endregion Delegate

        #region Events

        public event CurrentSkinChangedDelegate CurrentSkinChanged;

        /// <summary>
        /// Raised from the IsRefreshing setter with the new value on every assignment, including
        /// ones that leave the value unchanged.
        /// </summary>
        public event Action<bool> IsRefreshingChanged;

        #endregion Events

        #region Enums

        /// <summary>
        /// loadSkin walks these values in declared order; a value with no entry in
        /// s_SkinElementComponents adds no elements, and here only Dock and Sounds are filled in.
        /// </summary>
        private enum SkinComponentsEnum
        {
            Dock,
            Sounds,
            Cursor,
            Fps,
            Windows,
            Colors
        }

        #endregion Enums

        #region Fields
        /// <summary>
        /// Queue through which selection changes, the off-thread load and the finishing step run;
        /// the load posts its result back through RegisterSyncAction in onSkinRefreshFinished.
        /// </summary>
        private readonly ActionQueue m_Actions;
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Null means no skin is chosen, in which case a refresh sets CurrentSkin to the shared
        /// placeholder skin.
        /// </summary>
        private SkinParameters m_CurrentSkinParameters;
        /// <summary>
        /// Carried into CurrentSkinChanged and then reset to false; when a pending refresh takes
        /// over, the finishing step returns before the reset, so the flag reaches the event raised
        /// after the rerun.
        /// </summary>
        private bool m_WasSkinDirectlySetByUser = false;

        /// <summary>
        /// Built once in the static constructor by loadSkin(null) and reused every time no skin
        /// parameters are set.
        /// </summary>
        public static Skin s_PlaceholderSkin;
        /// <summary>
        /// Maps each component to its element descriptions; filled once by
        /// initSkinElementDescriptions before any skin is loaded.
        /// </summary>
        private static Dictionary<SkinComponentsEnum, List<SkinElementDescription>>
            s_SkinElementComponents;

        /// <summary>
        /// Replaced by a new list at the start of each async load and handed to
        /// onSkinRefreshFinished for that load's event.
        /// </summary>
        private static List<string> s_BadDpiImagePaths;

        private bool m_IsRefreshing;
        /// <summary>
        /// Set when a refresh is requested while another runs; the finishing step then starts one
        /// more refresh instead of raising the event, so any number of requests during one load
        /// leads to a single extra load.
        /// </summary>
        private bool m_HasRefreshPending;

        /// <summary>
        /// One watcher shared by all instances; SetCurrentSkinParameters points it at the current
        /// skin folder or turns it off.
        /// </summary>
        private static FileSystemWatcher s_FileSystemWatcher = null;
        private static DispatcherTimer s_FileSystemWatcherTimer = null;
        /// <summary>
        /// Set by any watcher event and read by the timer tick, which requests a refresh and clears
        /// it.
        /// </summary>
        private static bool s_HasFileSystemWatcherDetectedChange = false;

        private const int k_SkinLoadRetries = 5;
        private static int s_SkinLoadRetryCounter = 0;

        #endregion Fields

        #region Properties

        public Skin CurrentSkin { get; private set; }

        /// <summary>
        /// True from refreshSkinAsync until the finishing action runs; applyOverlaySkinIfNecessary
        /// does nothing while it is true, and refreshSkinAsync only marks a pending refresh.
        /// </summary>
        private bool IsRefreshing
        {
            get { return m_IsRefreshing; }
            set
            {
                m_IsRefreshing = value;

                if (IsRefreshingChanged != null)
                {
                    IsRefreshingChanged(value);
                }
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Static field initializers run before this body, so the null assigned to s_PngEncoder at
        /// its declaration is replaced here; the element table is built before initPlaceholderSkin,
        /// because loadSkin reads it.
        /// </summary>
        static SkinsManager()
        {
            s_PngEncoder = FindEncoder(ImageFormat.Png);

            LoginSession.Instance.ExtensionDataManager.ExtensionRemoved += ExtensionDataManager_ExtensionRemoved;

            initSkinElementDescriptions();
            initFileSystemWatcher();
            initPlaceholderSkin();
        }

        ~SkinsManager()
        {
            LoginSession.Instance.ExtensionDataManager.ExtensionRemoved -= ExtensionDataManager_ExtensionRemoved;
        }

        /// <summary>
        /// When the removed extension is the skin in use, clearing the parameters stores an empty
        /// selected id and reloads the placeholder skin through the instance held by LoginSession.
        /// </summary>
        private static void ExtensionDataManager_ExtensionRemoved(object i_Sender, ExtensionRemovedEventArgs i_E)
        {
            var SkinsManager = LoginSession.Instance.SkinsManager;
            if (i_E.ExtensionData.Type == ExtensionType.Skin &&
                i_E.ExtensionData.UID == SkinsManager.GetCurrentSkinId())
            {
                SkinsManager.SetCurrentSkinParameters(null, false);
            }
        }

        private static void initPlaceholderSkin()
        {
            // With null parameters loadSkin reads nothing from disk and builds placeholder
            // elements and properties for every described element.
            s_PlaceholderSkin = loadSkin(null);
        }

        /// <summary>
        /// Subscribes to its own CurrentSkinChanged so the overlay is updated after each finished
        /// refresh, and also to game injection; exceptions from queued actions are written to the
        /// log.
        /// </summary>
        public SkinsManager(ISynchronizationContext i_SyncContext)
        {
            m_Actions = new ActionQueue(i_SyncContext, typeof(SkinsManager).Name, false);
            m_Actions.ThreadDispatcherUnhandledException += (s, e) =>
            {
                s_Logger.LogInfo("Error occured: " + e.Exception.ToLongString());
            };

            CurrentSkinChanged += SkinsManager_CurrentSkinChanged;
            LoginSession.Instance.ExtensionDataManager.ExtensionLoaded += ExtensionDataManager_ExtensionLoaded;

            initEventHandlersForOverlaySkin();
        }

        /// <summary>
        /// The skin app the user chose last (SelectedSkinAppId) is applied again when it loads, as
        /// the installed apps do at start.
        /// </summary>
        private void ExtensionDataManager_ExtensionLoaded(object i_Sender, ExtensionLoadedEventArgs i_E)
        {
            ExtensionData extension = i_E.ExtensionData;
            if (extension.Type == ExtensionType.Skin && extension.UID == SettingsBL.StaticGeneral.SelectedSkinAppId.Value)
            {
                // Components are read only when Data is a SkinSettings; any other Data gives null
                // components.
                SetCurrentSkinParameters(new SkinParameters(extension.UID, extension.PathOnDisk, (extension.Data as SkinSettings)?.Components));
            }
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// The selected id is written and saved at once on the caller's thread, while the state
        /// change and the refresh run later in a sync action; null parameters store an empty id and
        /// stop the watcher.
        /// </summary>
        public void SetCurrentSkinParameters(SkinParameters i_SkinParameters, bool i_WasDirectlySetByUser = false)
        {
            SettingsBL.StaticGeneral.SelectedSkinAppId.Value = i_SkinParameters != null ? i_SkinParameters.Uid : "";
            SettingsBL.StaticGeneral.SaveAsync();

            m_Actions.RegisterSyncAction(() =>
            {
                m_WasSkinDirectlySetByUser = i_WasDirectlySetByUser;
                if (i_SkinParameters != null)
                {
                    m_CurrentSkinParameters = i_SkinParameters;
                    // The path is set before raising is enabled, so the watcher starts on the new
                    // folder and not on the previous one.
                    s_FileSystemWatcher.Path = m_CurrentSkinParameters.PathOnDisk;
                    s_FileSystemWatcher.EnableRaisingEvents = true;
                }
                else
                {
                    m_CurrentSkinParameters = null;
                    // With raising off, edits in the old skin folder no longer trigger refreshes.
                    s_FileSystemWatcher.EnableRaisingEvents = false;
                }

                refreshSkinAsync();
            });
        }

        /// <summary>
        /// Returns null when no skin is chosen, which never matches an extension UID in
        /// ExtensionDataManager_ExtensionRemoved unless that UID is null.
        /// </summary>
        public string GetCurrentSkinId()
        {
            if (m_CurrentSkinParameters == null)
            {
                return null;
            }

            return m_CurrentSkinParameters.Uid;
        }

        #endregion Public methods

        #region Private methods

        #region Skin loading

        /// <summary>
        /// Merges requests: while a load is running, a call only marks one pending refresh and
        /// returns. For example, three calls during one load give exactly one more load after it
        /// ends.
        /// </summary>
        public void refreshSkinAsync()
        {
            if (IsRefreshing)
            {
                m_HasRefreshPending = true;
                return;
            }

            IsRefreshing = true;

            // The load reads m_CurrentSkinParameters when it runs, not when it is queued, so it
            // uses the latest selection made before it starts.
            m_Actions.RegisterAsyncAction(() =>
            {
                s_BadDpiImagePaths = new List<string>();
                if (m_CurrentSkinParameters != null)
                {
                    CurrentSkin = loadSkin(m_CurrentSkinParameters);
                }
                else
                {
                    CurrentSkin = s_PlaceholderSkin;
                }

                // Forces a collection once CurrentSkin no longer points at the previous skin's
                // images and sound bytes.
                GC.Collect();

                onSkinRefreshFinished(s_BadDpiImagePaths);
            }, true);
        }

        /// <summary>
        /// Clears IsRefreshing before checking the pending flag, so the rerun's call to
        /// refreshSkinAsync is not turned away by its own IsRefreshing check.
        /// </summary>
        private void onSkinRefreshFinished(List<string> i_BadDpiImagePaths)
        {
            m_Actions.RegisterSyncAction(() =>
            {
                IsRefreshing = false;

                if (m_HasRefreshPending)
                {
                    m_HasRefreshPending = false;
                    refreshSkinAsync();
                    // Returns without raising CurrentSkinChanged, so listeners only see the skin
                    // from the final load of a merged series.
                    return;
                }

                if (CurrentSkinChanged != null)
                {
                    CurrentSkinChanged(m_WasSkinDirectlySetByUser, i_BadDpiImagePaths);
                }

                m_WasSkinDirectlySetByUser = false;
            });
        }

        #endregion Skin loading

        #region Events

        private void SkinsManager_CurrentSkinChanged(bool i_WasDirectlySetByUser,
            List<string> i_BadDpiImagePaths)
        {
            applyOverlaySkinIfNecessary();
        }

        private void initEventHandlersForOverlaySkin()
        {
            LoginSession.Instance.ProcessManager.GameInjected += ProcessManager_GameInjected;
        }

        private void ProcessManager_GameInjected(object sender, GameInjectEventArgs e)
        {
            applyOverlaySkinIfNecessary();
        }

        /// <summary>
        /// Pushes the current skin's FPS image path and cursor folder to the overlay when a game is
        /// injected; it runs after each finished refresh and on each GameInjected event, and skips
        /// while a load is running.
        /// </summary>
        private void applyOverlaySkinIfNecessary()
        {
            if (IsRefreshing || LoginSession.Instance.OverlayService.Model.CurrentInjectedProcess == null)
            {
                return;
            }

            string fpsPath = null;
            string cursorsPath = null;

            // With no chosen skin or no loaded skin both paths stay null, so the placeholder
            // passes no files to the overlay.
            if (m_CurrentSkinParameters != null && CurrentSkin != null)
            {
                fpsPath = CurrentSkin.FpsPNGFilePath;
                cursorsPath = CurrentSkin.CursorFolderPath;
            }

            try
            {
                // Errors from the overlay service are swallowed so that a failed overlay update
                // does not stop the skin change from finishing.
                LoginSession.Instance.OverlayService.SetOverlaySkin(fpsPath, 0, cursorsPath);
            }
            catch { /* I dont mind */ }
        }
        #endregion Events

        #region Static – Skin Loading

        /// <summary>
        /// Builds a Skin from the element table: components in enum order, elements in list order,
        /// properties in description order. Definitions.json is parsed once and shared by all
        /// string and color properties; missing files give properties with null values, while
        /// errors reading or parsing Definitions.json leave this method.
        /// </summary>
        private static Skin loadSkin(SkinParameters i_CurrentSkinParameters)
        {
            bool isPlaceholderSkin = false;
            if (i_CurrentSkinParameters == null)
            {
                isPlaceholderSkin = true;
            }

            Skin skin = new Skin();
            skin.SkinElements = new List<SkinElement>();

            JToken definitions = null;
            if (!isPlaceholderSkin)
            {
                definitions = loadDefinitionsFile(Path.Combine(i_CurrentSkinParameters.PathOnDisk, k_DefinitionsRelativePath));
            }

            // Enum.GetValues returns the values sorted by their numbers, which here is the
            // declared order Dock, Sounds, Cursor, Fps, Windows, Colors.
            foreach (SkinComponentsEnum componentType in Enum.GetValues(typeof(SkinComponentsEnum)))
            {
                if (!s_SkinElementComponents.ContainsKey(componentType))
                {
                    continue;
                }

                foreach (SkinElementDescription elementDescription in s_SkinElementComponents[componentType])
                {
                    SkinElement skinElement;
                    if (!isPlaceholderSkin)
                    {
                        skinElement = new SkinElement(elementDescription.Name);
                    }
                    else
                    {
                        // Placeholder elements and properties keep the described names, so the
                        // placeholder skin has the same shape as a loaded one.
                        skinElement = new PlaceholderSkinElement(elementDescription.Name);
                    }

                    foreach (SkinPropertyDescription skinPropertyDescription in elementDescription.SkinPropertyDescriptions)
                    {
                        SkinProperty skinProperty;
                        if (!isPlaceholderSkin)
                        {
                            skinProperty = extractSkinPropertyByDescription(skinPropertyDescription, i_CurrentSkinParameters.PathOnDisk, definitions);
                        }
                        else
                        {
                            skinProperty = new PlaceholderSkinProperty(skinPropertyDescription.Name);
                        }

                        skinElement.SkinProperties.Add(skinProperty);
                    }

                    skin.SkinElements.Add(skinElement);
                }
            }

            if (!isPlaceholderSkin)
            {
                    // These paths are only built here; whether the PNG file or the Cursors folder
                    // exists is not checked.
                    skin.FpsPNGFilePath = Path.Combine(i_CurrentSkinParameters.PathOnDisk, "Images\\FPS.png");
                    skin.CursorFolderPath = Path.Combine(i_CurrentSkinParameters.PathOnDisk, "Cursors");
            }
            else
            {
                skin.FpsPNGFilePath = null;
                skin.CursorFolderPath = null;
            }

            return skin;
        }

        /// <summary>
        /// Watches file names, directory names and writes in the skin folder and every subfolder;
        /// all four events only set a flag, and the 100 ms dispatcher timer turns a burst of them
        /// into one refresh request.
        /// </summary>
        private static void initFileSystemWatcher()
        {
            s_FileSystemWatcher = new FileSystemWatcher();
            s_FileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
            s_FileSystemWatcher.IncludeSubdirectories = true;

            s_FileSystemWatcher.Changed += (sender, e) =>
            {
                fileSystemWatcherFoundChange();
            };

            s_FileSystemWatcher.Created += (sender, e) =>
            {
                fileSystemWatcherFoundChange();
            };

            s_FileSystemWatcher.Deleted += (sender, e) =>
            {
                fileSystemWatcherFoundChange();
            };

            s_FileSystemWatcher.Renamed += (sender, e) =>
            {
                fileSystemWatcherFoundChange();
            };

            // A DispatcherTimer created without a dispatcher binds to the dispatcher of the thread
            // that runs the static constructor, so Tick runs on that thread.
            s_FileSystemWatcherTimer = new DispatcherTimer();
            s_FileSystemWatcherTimer.Interval = TimeSpan.FromMilliseconds(100);

            s_FileSystemWatcherTimer.Tick += s_FileSystemWatcherTimer_Tick;
        }

        /// <summary>
        /// On a tick with a change flagged, asks the instance held by LoginSession to refresh;
        /// after the request returns, the flag is cleared, the counter reset and the timer stopped
        /// until the next watcher event.
        /// </summary>
        private static void s_FileSystemWatcherTimer_Tick(object sender, EventArgs e)
        {
            if (s_HasFileSystemWatcherDetectedChange)
            {
                bool exception = false;
                try
                {
                    LoginSession.Instance.SkinsManager.refreshSkinAsync();
                }
                catch (IOException)
                {
                    s_SkinLoadRetryCounter++;
                    if (s_SkinLoadRetryCounter > k_SkinLoadRetries)
                    {
                        exception = true;
                    }
                }

                if (!exception)
                {
                    s_SkinLoadRetryCounter = 0;
                    s_HasFileSystemWatcherDetectedChange = false;
                    s_FileSystemWatcherTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Several events before the next tick only set the flag again; the timer is started only
        /// if it is not running. For example, a save that raises Changed twice gives one refresh
        /// request about 100 ms later.
        /// </summary>
        private static void fileSystemWatcherFoundChange()
        {
            s_HasFileSystemWatcherDetectedChange = true;
            if (!s_FileSystemWatcherTimer.IsEnabled)
            {
                s_FileSystemWatcherTimer.Start();
            }
        }

        #region SkinElements Structure

        /// <summary>
        /// Fills the component table: six Dock elements and one Sounds element. The file names
        /// given here are what a skin folder must contain for each property to get a value; any
        /// file that is absent leaves that property with a null value.
        /// </summary>
        private static void initSkinElementDescriptions()
        {
            s_SkinElementComponents =
                 new Dictionary<SkinComponentsEnum, List<SkinElementDescription>>();

            //***********************************[ Dock ]***********************************//
            s_SkinElementComponents.Add(SkinComponentsEnum.Dock, new List<SkinElementDescription>());

            // IsAlwaysColorIcon comes from Definitions.json as a string; the four images get the
            // DPI fix, and the click sound is read from the Sounds folder.
            s_SkinElementComponents[SkinComponentsEnum.Dock].Add(new SkinElementDescription("DockButton",
                new StringSkinPropertyDescription("IsAlwaysColorIcon", "dockButton.isAlwaysColorIcon"),
                new ImageSkinPropertyDescription("Foreground", "Images", "DockButtonForeground.png", true),
                new ImageSkinPropertyDescription("Foreground_Over", "Images", "DockButtonForeground_MouseOver.png", true),
                new ImageSkinPropertyDescription("Background", "Images", "DockButtonBackground.png", true),
                new ImageSkinPropertyDescription("Background_Over", "Images", "DockButtonBackground_MouseOver.png", true),
                new Mp3ByteArraySkinPropertyDescription("Sound_Click", "Sounds", "DockButtonSound_MouseClick.mp3")));

            s_SkinElementComponents[SkinComponentsEnum.Dock].Add(new SkinElementDescription("DockSettingsButton",
                new ImageSkinPropertyDescription("Normal", "Images", "DockSettingsButton.png", true),
                new ImageSkinPropertyDescription("MouseOver", "Images", "DockSettingsButton_MouseOver.png", true),
                new Mp3ByteArraySkinPropertyDescription("Sound_Click", "Sounds", "DockButtonSound_MouseClick.mp3")));

            s_SkinElementComponents[SkinComponentsEnum.Dock].Add(new SkinElementDescription("DockHideButton",
                new ImageSkinPropertyDescription("Normal", "Images", "DockHideButton.png", true),
                new ImageSkinPropertyDescription("MouseOver", "Images", "DockHideButton_MouseOver.png", true),
                new Mp3ByteArraySkinPropertyDescription("Sound_Click", "Sounds", "DockHideButton_MouseClick.mp3")));

            // The two scroller pieces are loaded without the DPI fix, unlike the scroll bar
            // background.
            s_SkinElementComponents[SkinComponentsEnum.Dock].Add(new SkinElementDescription("AppBankScrollbar",
                new ImageSkinPropertyDescription("ScrollerEnd", "Images", "ScrollerEnd.png"),
                new ImageSkinPropertyDescription("ScrollerStretch", "Images", "ScrollerStretch.png"),
                new ImageSkinPropertyDescription("Background", "Images", "ScrollerBackground.png", true)));

            // Two frame sequences, each read from its own folder under Images\\DockAnimation
            // without the DPI fix, plus seven transition sounds.
            s_SkinElementComponents[SkinComponentsEnum.Dock].Add(new SkinElementDescription("DockBody",
                new ImageSequencePropertyDescription("CompactToRegular", "Images\\DockAnimation\\CompactToRegular", "CompactToRegular.png"),
                new ImageSequencePropertyDescription("RegularToExpanded", "Images\\DockAnimation\\RegularToExpanded", "RegularToExpanded.png"),
                new Mp3ByteArraySkinPropertyDescription("CompactToRegularSound", "Sounds", "Dock_CompactToRegular.mp3"),
                new Mp3ByteArraySkinPropertyDescription("RegularToCompactSound", "Sounds", "Dock_RegularToCompact.mp3"),
                new Mp3ByteArraySkinPropertyDescription("RegularToExpandedSound", "Sounds", "Dock_RegularToExpanded.mp3"),
                new Mp3ByteArraySkinPropertyDescription("ExpandedToCompactSound", "Sounds", "Dock_ExpandedToCompact.mp3"),
                new Mp3ByteArraySkinPropertyDescription("RegularToUnDockedSound", "Sounds", "Dock_RegularToUnDocked.mp3"),
                new Mp3ByteArraySkinPropertyDescription("UnDockedToCompactSound", "Sounds", "Dock_UnDockedToCompact.mp3"),
                new Mp3ByteArraySkinPropertyDescription("UnDockedToUnDockedSound", "Sounds", "Dock_UnDockedToUnDocked.mp3")));

            s_SkinElementComponents[SkinComponentsEnum.Dock].Add(new SkinElementDescription("DockLogo",
                new ImageSkinPropertyDescription("Logo", "Images", "DockLogo.png", true)));

            //***********************************[ Sounds ]***********************************//
            s_SkinElementComponents.Add(SkinComponentsEnum.Sounds, new List<SkinElementDescription>());

            s_SkinElementComponents[SkinComponentsEnum.Sounds].Add(new SkinElementDescription("General",
                new Mp3ByteArraySkinPropertyDescription("SkinLoadedSound", "Sounds", "Skin_Loaded.mp3")));

        }
        #endregion SkinElements Structure

        #region SkinProperties Structure
        /// <summary>
        /// Returns null when the file is missing, which the string extractors treat as no value; an
        /// IOException is thrown again, and a parse error from JToken.Parse is not caught here.
        /// </summary>
        private static JToken loadDefinitionsFile(string i_DefinitionsFilePath)
        {
            JToken Definitions = null;
            if (File.Exists(i_DefinitionsFilePath))
            {
                try
                {
                    string rawTextOfDefinitionsFile = File.ReadAllText(i_DefinitionsFilePath);
                    Definitions = JToken.Parse(rawTextOfDefinitionsFile);
                }
                catch (IOException ex)
                {
                    throw ex;
                }
            }

            return Definitions;
        }

        /// <summary>
        /// Picks the extractor overload by runtime type. Subclasses are tested before their bases,
        /// because an ImageMatrix description is also an Image description and a Color description
        /// is also a String one; the cast fixes which overload is called, and any other type
        /// throws.
        /// </summary>
        private static SkinProperty extractSkinPropertyByDescription(SkinPropertyDescription i_SkinPropertyDescription,
            string i_CurrentSkinDirectoryPath, JToken i_Definitions)
        {
            SkinProperty imageSkinProperty;
            if (i_SkinPropertyDescription is ImageSkinPropertyDescription)
            {
                if (i_SkinPropertyDescription is ImageMatrixPropertyDescription)
                {
                    imageSkinProperty = extractSkinPropertyByDescription(
                        ((ImageMatrixPropertyDescription)i_SkinPropertyDescription),
                        i_CurrentSkinDirectoryPath);
                }
                else
                {
                    imageSkinProperty = extractSkinPropertyByDescription(
                        ((ImageSkinPropertyDescription)i_SkinPropertyDescription),
                        i_CurrentSkinDirectoryPath);
                }
            }
            else if (i_SkinPropertyDescription is StringSkinPropertyDescription)
            {
                if (i_SkinPropertyDescription is ColorSkinPropertyDescription)
                {
                    imageSkinProperty = extractSkinPropertyByDescription(
                        ((ColorSkinPropertyDescription)i_SkinPropertyDescription),
                        i_Definitions);
                }
                else
                {
                    imageSkinProperty = extractSkinPropertyByDescription(
                        ((StringSkinPropertyDescription)i_SkinPropertyDescription),
                        i_Definitions);
                }
            }
            else if (i_SkinPropertyDescription is ImageSequencePropertyDescription)
            {
                imageSkinProperty = extractSkinPropertyByDescription(
                    ((ImageSequencePropertyDescription)i_SkinPropertyDescription),
                    i_CurrentSkinDirectoryPath);
            }
            else if (i_SkinPropertyDescription is Mp3ByteArraySkinPropertyDescription)
            {
                imageSkinProperty = extractSkinPropertyByDescription(
                    ((Mp3ByteArraySkinPropertyDescription)i_SkinPropertyDescription),
                    i_CurrentSkinDirectoryPath);
            }
            else
            {
                throw new Exception("Unexpected SkinPropertyDescription Type");
            }

            return imageSkinProperty;
        }

        /// <summary>
        /// Collects numbered frames: a missing folder gives an empty sequence. Otherwise files
        /// whose names start with the pattern's stem are tried, each valid one is loaded under its
        /// number, and the frames are returned sorted by number through a LINQ query that sorts
        /// when it is enumerated.
        /// </summary>
        private static ImageSequenceProperty extractSkinPropertyByDescription(ImageSequencePropertyDescription
            i_ImageSequenceDescription, string i_CurrentSkinDirectoryPath)
        {
            ImageSequenceProperty imageSequenceSkinProperty;
            IEnumerable<ImageSource> imageSequenceSources = new List<ImageSource>();

            string imageDirectoryPath = Path.Combine(i_CurrentSkinDirectoryPath,
                i_ImageSequenceDescription.SubdirectoryPath);

            if (Directory.Exists(imageDirectoryPath))
            {
                Dictionary<int, ImageSource> imageSourceIndexPairs = new Dictionary<int, ImageSource>();

                string expectedFileNameWithoutExtension = Path.GetFileNameWithoutExtension(i_ImageSequenceDescription.FileName);
                string expectedFileNameExtension = Path.GetExtension(i_ImageSequenceDescription.FileName);

                // The wildcard is only a first filter; "CompactToRegular*" also matches names such
                // as CompactToRegularOld.png, which addImageToDictionaryIfValidFormat then
                // rejects.
                string[] portentialPngImageSequencePaths = Directory.GetFiles(imageDirectoryPath,
                    expectedFileNameWithoutExtension + "*");

                foreach (string portentialPngImagePath in portentialPngImageSequencePaths)
                {
                    addImageToDictionaryIfValidFormat(imageSourceIndexPairs, portentialPngImagePath,
                        expectedFileNameWithoutExtension, expectedFileNameExtension, i_ImageSequenceDescription.ShouldFixDPI);
                }

                imageSequenceSources = imageSourceIndexPairs.OrderBy(entry => entry.Key).
                    Select(entry => entry.Value);
            }

            imageSequenceSkinProperty = new ImageSequenceProperty(i_ImageSequenceDescription.Name,
                imageSequenceSources);

            return imageSequenceSkinProperty;
        }

        /// <summary>
        /// Accepts a file only if its name is the stem, an optional underscore and an integer, with
        /// the exact extension (case-sensitive). Example: stem "CompactToRegular" (16 characters)
        /// and CompactToRegular_07.png: character 16 is '_', so 17 are skipped and "07" parses to
        /// 7.
        /// </summary>
        private static void addImageToDictionaryIfValidFormat(Dictionary<int, ImageSource> i_ImageSources,
            string i_FilePath, string i_ExpectedFileNameWithoutExtension, string i_ExpectedFileNameExtension, bool i_ShouldFixDPI)
        {
            string fileName = Path.GetFileName(i_FilePath);
            string fileNameWithoutExtesnion = GetFileNameWithoutExtensionFaster(fileName);
            // Names no longer than the stem, such as CompactToRegular.png itself, have no number
            // and are skipped; this check also keeps the index read below inside the string.
            if (fileNameWithoutExtesnion.Length <= i_ExpectedFileNameWithoutExtension.Length ||
                Path.GetExtension(fileName) != i_ExpectedFileNameExtension)
            {
                return;
            }

            int charactersToSkip = i_ExpectedFileNameWithoutExtension.Length;
            if (fileNameWithoutExtesnion[i_ExpectedFileNameWithoutExtension.Length] == '_')
            {
                charactersToSkip++;
            }

            int indexOfImageInSequence;
            string NaNPartToCheck = fileNameWithoutExtesnion.Substring(charactersToSkip);
            if (!int.TryParse(NaNPartToCheck, out indexOfImageInSequence))
            {
                return;
            }

            // When two files parse to the same number, such as Frame7.png and Frame_7.png, the one
            // Directory.GetFiles listed first is kept.
            if (i_ImageSources.ContainsKey(indexOfImageInSequence))
            {
                return;
            }

            // An image that cannot be read is stored as null and still takes its place in the
            // sequence.
            i_ImageSources[indexOfImageInSequence] = loadImageSourceFromPathOrDefault((i_FilePath), i_ShouldFixDPI);
        }

        /// <summary>
        /// Cuts at the last '.', so "a.b.png" gives "a.b", a name with no dot is returned whole and
        /// null gives null; it expects a bare file name, since a dot in a folder name would be cut
        /// at as well.
        /// </summary>
        public static string GetFileNameWithoutExtensionFaster(string i_FileName)
        {
            if (i_FileName == null)
            {
                return null;
            }
            else
            {
                int index = i_FileName.LastIndexOf('.');
                if (index == -1)
                {
                    return i_FileName;
                }
                else
                {
                    return i_FileName.Substring(0, index);
                }
            }
        }

        /// <summary>
        /// Cuts one image into a grid: tile [i, j] starts at x = j * ColumnWidth, y = i *
        /// RowHeight. For a 2 by 3 grid of 32 by 16 tiles, tile [1, 2] starts at (64, 16). A
        /// missing image gives a matrix of the right size filled with nulls.
        /// </summary>
        private static ImageMatrixProperty extractSkinPropertyByDescription(ImageMatrixPropertyDescription
            i_ImageMatrixPropertyDescription, string i_CurrentSkinDirectoryPath)
        {
            ImageMatrixProperty imageMatrixSkinProperty;

            string imagePath = Path.Combine(i_CurrentSkinDirectoryPath, i_ImageMatrixPropertyDescription.FileName);
            BitmapImage bigImage = loadImageSourceFromPathOrDefault(imagePath, i_ImageMatrixPropertyDescription.ShouldFixDPI);
            ImageSource[,] imageMatrix = new ImageSource[i_ImageMatrixPropertyDescription.Rows, i_ImageMatrixPropertyDescription.Columns];

            if (bigImage != null)
            {
                bigImage.Freeze();
                for (int i = 0; i < i_ImageMatrixPropertyDescription.Rows; i++)
                {
                    for (int j = 0; j < i_ImageMatrixPropertyDescription.Columns; j++)
                    {
                        CroppedBitmap croppedImage = new CroppedBitmap(bigImage, new Int32Rect(
                            j * i_ImageMatrixPropertyDescription.ColumnWidth, i * i_ImageMatrixPropertyDescription.RowHeight,
                            i_ImageMatrixPropertyDescription.ColumnWidth, i_ImageMatrixPropertyDescription.RowHeight));
                        // Each crop is frozen so it can be shared across threads.
                        croppedImage.Freeze();

                        imageMatrix[i, j] = croppedImage;
                    }
                }
            }

            imageMatrixSkinProperty = new ImageMatrixProperty(
                i_ImageMatrixPropertyDescription.Name, imageMatrix);

            return imageMatrixSkinProperty;
        }

        /// <summary>
        /// Gives a null value when there is no definitions file or the path matches nothing; a
        /// found string token yields its text, while an object or array yields its JSON text.
        /// </summary>
        private static StringSkinProperty extractSkinPropertyByDescription(StringSkinPropertyDescription
            i_StringSkinPropertyDescription, JToken i_Definitions)
        {
            StringSkinProperty stringSkinProperty;

            String stringValue = null;
            if (i_Definitions != null)
            {
                var parameterValue = i_Definitions.SelectToken(i_StringSkinPropertyDescription.ParamPathInDefinitionsFile);
                if (parameterValue != null)
                {
                    stringValue = parameterValue.ToString();
                }
            }

            stringSkinProperty = new StringSkinProperty(i_StringSkinPropertyDescription.Name, stringValue);
            return stringSkinProperty;
        }

        /// <summary>
        /// Reuses the string extractor and converts the text with ColorConverter, which accepts
        /// names such as "Red" and hex forms such as "#80FF0000"; text that does not convert is
        /// caught and leaves the color null.
        /// </summary>
        private static ColorSkinProperty extractSkinPropertyByDescription(ColorSkinPropertyDescription
            i_ColorSkinPropertyDescription, JToken i_Definitions)
        {
            ColorSkinProperty colorSkinProperty;

            Color? colorFromString = null;
            StringSkinProperty stringSkinProperty = extractSkinPropertyByDescription(
                (StringSkinPropertyDescription)i_ColorSkinPropertyDescription, i_Definitions);

            if (stringSkinProperty.StringValue != null)
            {
                try
                {
                    colorFromString = ColorConverter.ConvertFromString(stringSkinProperty.StringValue) as Color?;
                }
                catch { }
            }

            colorSkinProperty = new ColorSkinProperty(i_ColorSkinPropertyDescription.Name,
                colorFromString);

            return colorSkinProperty;
        }

        /// <summary>
        /// Reads skin folder\\subdirectory\\file name; a missing or unreadable file gives a
        /// property with a null image.
        /// </summary>
        private static ImageSkinProperty extractSkinPropertyByDescription(ImageSkinPropertyDescription
            i_ImageSkinPropertyDescription, string i_CurrentSkinDirectoryPath)
        {
            string imagePath = Path.Combine(
                Path.Combine(i_CurrentSkinDirectoryPath, i_ImageSkinPropertyDescription.SubdirectoryPath),
                i_ImageSkinPropertyDescription.FileName);

            ImageSource imageSource = loadImageSourceFromPathOrDefault(imagePath,
                i_ImageSkinPropertyDescription.ShouldFixDPI);

            return new ImageSkinProperty(i_ImageSkinPropertyDescription.Name, imageSource);
        }

        /// <summary>
        /// A missing or unreadable MP3 file gives a property with a null byte list; otherwise the
        /// bytes are copied into a new List&lt;byte&gt;.
        /// </summary>
        private static Mp3BytesSkinProperty extractSkinPropertyByDescription(Mp3ByteArraySkinPropertyDescription
           i_Mp3ByteArraySkinPropertyDescription, string i_CurrentSkinDirectoryPath)
        {
            Mp3BytesSkinProperty Mp3BytesSkinProperty = null;

            string MP3Path =
                Path.Combine(Path.Combine(i_CurrentSkinDirectoryPath, i_Mp3ByteArraySkinPropertyDescription.SubdirectoryPath), i_Mp3ByteArraySkinPropertyDescription.FileName);
            byte[] bytes = loadByteArrayFromPathOrDefault(MP3Path);

            List<byte> byteList = null;
            if (bytes != null)
            {
                byteList = bytes.ToList();
            }

            Mp3BytesSkinProperty = new Mp3BytesSkinProperty(i_Mp3ByteArraySkinPropertyDescription.Name,
                byteList);

            return Mp3BytesSkinProperty;
        }

        /// <summary>
        /// Opens with FileShare.ReadWrite so a file that another program still holds open for
        /// writing, as it may be while the watcher is firing, can still be read; any failure is
        /// logged as a warning and null is returned.
        /// </summary>
        private static BitmapImage loadImageSourceFromPathOrDefault(string i_Path, bool i_ShouldFixDPI = false)
        {
            if (!File.Exists(i_Path))
            {
                return null;
            }

            BitmapImage bitmapImage = null;

            try
            {
                using (Stream stream = File.Open(i_Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (i_ShouldFixDPI)
                    {
                        bitmapImage = loadImageSourceFromStreamFixDPI(stream);
                    }
                    else
                    {
                        bitmapImage = loadImageSourceFromStream(stream);
                    }
                }
            }
            catch (Exception exception)
            {
                s_Logger.LogWarning("Bad image file", new object[] { i_Path, exception.ToString() });
            }

            return bitmapImage;
        }

        /// <summary>
        /// Decodes with System.Drawing, copies into a new Bitmap, saves that as PNG into memory and
        /// loads the PNG with WPF; the memory stream is disposed only after the WPF image has read
        /// it.
        /// </summary>
        private static BitmapImage loadImageSourceFromStreamFixDPI(Stream stream)
        {
            BitmapImage bitmapImage;

            using (System.Drawing.Image img = System.Drawing.Image.FromStream(stream))
            {
                //fix resolution to be 96 dpi
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(img))
                {
                    using (MemoryStream memory = new MemoryStream())
                    {
                        // The stream is rewound after Save so WPF reads the image from its start.
                        bmp.Save(memory, s_PngEncoder, null);
                        memory.Position = 0;

                        bitmapImage = loadImageSourceFromStream(memory);
                    }
                }
            }

            return bitmapImage;
        }

        /// <summary>
        /// CacheOption.OnLoad makes EndInit read the whole image at once, which is why callers can
        /// dispose the stream right after this returns; Freeze lets an image made on the loading
        /// thread be used on the UI thread.
        /// </summary>
        private static BitmapImage loadImageSourceFromStream(Stream i_Stream)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = i_Stream;
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            bitmapImage.Freeze();

            return bitmapImage;
        }

        /// <summary>
        /// Returns null for a missing file, and also after logging any read error, so sound
        /// properties end up with no bytes instead of failing the load.
        /// </summary>
        private static byte[] loadByteArrayFromPathOrDefault(string i_Path)
        {
            byte[] bytes = null;

            if (File.Exists(i_Path))
            {
                try
                {
                    bytes = File.ReadAllBytes(i_Path);
                }
                catch (Exception exception)
                {
                    s_Logger.LogWarning("Bad file", new object[] { i_Path, exception.ToString() });
                }
            }

            return bytes;
        }


        /// <summary>
        /// Set by the static constructor from FindEncoder(ImageFormat.Png) and used by
        /// loadImageSourceFromStreamFixDPI to save PNG data.
        /// </summary>
        private static ImageCodecInfo s_PngEncoder = null;
        /// <summary>
        /// Returns the first GDI+ encoder whose FormatID equals the format's Guid, or null when
        /// none matches.
        /// </summary>
        private static ImageCodecInfo FindEncoder(ImageFormat aFormat)
        {

            ImageCodecInfo[] codecInfos = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo codecInfo  in codecInfos)
            {
                if (codecInfo.FormatID.Equals(aFormat.Guid))
                {
                    return codecInfo;
                }
            }

            return null;
        }
        #endregion SkinProperties Structure
        #endregion Static – Skin Loading

        #endregion Private methods
    }
}
