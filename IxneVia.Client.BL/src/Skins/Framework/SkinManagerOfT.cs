/*
 * Loads a skin for a typed parameter set and keeps it current. The constructor reads the skin
 * description from the subclass's XAML path, sets up a file watcher and a 100 ms dispatcher timer,
 * and loads the placeholder skin. SetCurrentSkinParameters runs on the action queue's sync side,
 * points the watcher at the skin folder and starts a refresh. The refresh loads the skin as an
 * async action, then returns to the sync side to raise OnCurrentSkinChanged. IsRefreshing and
 * m_HasRefreshPending are shared between these steps so that overlapping requests collapse into
 * one follow-up refresh.
 */
using IxneVia.BL.Interfaces;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.Windows.Threading;
using System.IO;

namespace IxneVia.Client.BL.Skins.Framework
{
    public abstract class SkinManager<TSkinParameters> : SkinManager where TSkinParameters : SkinParameters
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private ActionQueue m_Actions;
        private const int k_SkinLoadRetries = 5;
        private SkinDescription m_SkinDescription;
        private FileSystemWatcher m_FileSystemWatcher;
        private DispatcherTimer m_FileSystemWatcherTimer;
        private bool m_HasFileSystemWatcherDetectedChange;
        private int m_SkinLoadRetryCounter = 0;
        protected TSkinParameters m_CurrentSkinParameters;
        private bool m_WasSkinDirectlySetByUser;
        private bool m_IsRefreshing;
        protected bool IsRefreshing
        {
            get { return m_IsRefreshing; }
            private set
            {
                m_IsRefreshing = value;
                OnIsRefreshingChanged(m_IsRefreshing);
            }
        }
        
        private bool m_HasRefreshPending;

        protected abstract string SkinDescriptionXAMLPath { get; }

        public SkinManager(ISynchronizationContext i_SyncContext)
        {
            // Every instance gets the same queue name whatever TSkinParameters is, because the
            // name comes from the closed type SkinManager<SkinParameters>.
            m_Actions = new ActionQueue(i_SyncContext, typeof(SkinManager<SkinParameters>).Name);
            // Exceptions the queue reports through this event are only logged.
            m_Actions.ThreadDispatcherUnhandledException += delegate (object s, ActionQueueUnhandledExceptionEventArgs e)
            {
                s_Logger.LogInfo("Error occured: " + e.Exception.ToLongString());
            };

            // SkinDescriptionXAMLPath is read here from the base constructor, so an override must
            // not depend on fields set in the subclass constructor.
            initSkinDescriptionFromXAML();
            initFileSystemWatcher();
            initPlaceholderSkin();
        }

        /// <summary>
        /// If loading the placeholder throws, an empty Skin is used instead, so PlaceholderSkin is
        /// still set after construction.
        /// </summary>
        private void initPlaceholderSkin()
        {
            try
            {
                PlaceholderSkin = loadSkin(null);
            }
            catch (Exception e)
            {
                PlaceholderSkin = new Skin();
                s_Logger.LogErrorEx("fail to load skin placeholder", e);
            }
        }

        /// <summary>
        /// Null parameters stop file watching, and the following refresh falls back to
        /// PlaceholderSkin. FileSystemWatcher throws if PathOnDisk names a folder that does not
        /// exist.
        /// </summary>
        public virtual void SetCurrentSkinParameters(TSkinParameters i_SkinParameters, bool i_WasDirectlySetByUser = false)
        {
            m_Actions.RegisterSyncAction(delegate
            {
                m_WasSkinDirectlySetByUser = i_WasDirectlySetByUser;
                if (i_SkinParameters != null)
                {
                    m_CurrentSkinParameters = i_SkinParameters;
                    m_FileSystemWatcher.Path = m_CurrentSkinParameters.PathOnDisk;
                    m_FileSystemWatcher.EnableRaisingEvents = true;
                }
                else
                {
                    m_CurrentSkinParameters = null;
                    m_FileSystemWatcher.EnableRaisingEvents = false;
                }

                refreshSkinAsync();
            });
        }

        /// <summary>
        /// While a load is running, calls only set m_HasRefreshPending. For example, three calls
        /// during one load lead to exactly one extra load once it finishes.
        /// </summary>
        public void refreshSkinAsync()
        {
            if (IsRefreshing)
            {
                m_HasRefreshPending = true;
                return;
            }

            IsRefreshing = true;

            m_Actions.RegisterAsyncAction(delegate
            {
                try
                {
                    if (m_CurrentSkinParameters != null)
                    {
                        // If loading throws, the error is logged and CurrentSkin keeps its
                        // previous value.
                        CurrentSkin = loadSkin(m_CurrentSkinParameters);
                    }
                    else
                    {
                        CurrentSkin = PlaceholderSkin;
                    }
                }
                catch (Exception e)
                {
                    s_Logger.LogErrorEx("fail to load skin", e);
                }

                try
                {
                    // Forces a collection after the skin reference has been replaced.
                    GC.Collect();
                }
                catch (Exception e)
                {
                    s_Logger.LogErrorEx("GC.Collect error", e);
                }
                // Reached even when loading failed, so IsRefreshing is always cleared afterwards.
                onSkinRefreshFinished();
            }, true);
        }

        private void onSkinRefreshFinished()
        {
            // back to sync thread
            m_Actions.RegisterSyncAction(delegate
            {
                IsRefreshing = false;
                // OnCurrentSkinChanged is raised only after the last refresh of a burst, and the
                // user flag is cleared so that a later watcher-driven refresh reports false.
                if (m_HasRefreshPending)
                {
                    m_HasRefreshPending = false;
                    refreshSkinAsync();
                }
                else
                {
                    OnCurrentSkinChanged(m_WasSkinDirectlySetByUser);
                    m_WasSkinDirectlySetByUser = false;
                }
            });
        }

        /// <summary>
        /// Null parameters select the placeholder loader. Subclasses can adjust or replace the
        /// loaded skin through onLoadSkin before it is returned.
        /// </summary>
        protected Skin loadSkin(TSkinParameters i_SkinParameters)
        {
            bool isPlaceholder = false;
            if (i_SkinParameters == null)
            {
                isPlaceholder = true;
            }

            Skin skin;
            if (isPlaceholder)
            {
                skin = SkinLoader.LoadSkinPlaceholder(m_SkinDescription);
            }
            else
            {
                skin = SkinLoader.LoadSkin(i_SkinParameters, m_SkinDescription);
            }

            onLoadSkin(i_SkinParameters, ref skin, isPlaceholder);

            return skin;
        }

        /// <summary>
        /// Hook for subclasses that does nothing by default. Because i_Skin is passed by ref, an
        /// override may swap in a different Skin.
        /// </summary>
        protected virtual void onLoadSkin(TSkinParameters i_SkinParameters, ref Skin i_Skin, bool i_IsPlaceholder)
        {
        }
    
        private void initFileSystemWatcher()
        {
            m_FileSystemWatcher = new FileSystemWatcher();
            // Reports content writes and file or folder renames, creations and deletions anywhere
            // under the skin folder.
            m_FileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName;
            m_FileSystemWatcher.IncludeSubdirectories = true;
            m_FileSystemWatcher.Changed += delegate (object sender, FileSystemEventArgs e) { fileSystemWatcherFoundChange(); };
            m_FileSystemWatcher.Created += delegate (object sender, FileSystemEventArgs e) { fileSystemWatcherFoundChange(); };
            m_FileSystemWatcher.Deleted += delegate (object sender, FileSystemEventArgs e) { fileSystemWatcherFoundChange(); };
            m_FileSystemWatcher.Renamed += delegate (object sender, RenamedEventArgs e) { fileSystemWatcherFoundChange(); };

            m_FileSystemWatcherTimer = new DispatcherTimer();
            m_FileSystemWatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
            m_FileSystemWatcherTimer.Tick += s_FileSystemWatcherTimer_Tick;
        }

        /// <summary>
        /// Runs on each 100 ms tick while the timer is enabled, and turns a flagged change into a
        /// refresh request.
        /// </summary>
        void s_FileSystemWatcherTimer_Tick(object sender, EventArgs e)
        {
            if (m_HasFileSystemWatcherDetectedChange)
            {
                bool hasExceededRetries = false;
                try
                {
                    refreshSkinAsync();
                }
                catch (IOException)
                {
                    m_SkinLoadRetryCounter++;
                    if (m_SkinLoadRetryCounter > k_SkinLoadRetries)
                    {
                        hasExceededRetries = true;
                    }
                }

                // Clearing the flag and stopping the timer allows one refresh per burst. A change
                // arriving later restarts the timer through fileSystemWatcherFoundChange.
                if (!hasExceededRetries)
                {
                    m_SkinLoadRetryCounter = 0;
                    m_HasFileSystemWatcherDetectedChange = false;
                    m_FileSystemWatcherTimer.Stop();
                }
            }
        }

        private void fileSystemWatcherFoundChange()
        {
            // Later events in a burst only set this flag again. For example, edits at 0, 30 and 60
            // ms all lead to a single refresh on the first tick.
            m_HasFileSystemWatcherDetectedChange = true;

            // handle frequent file changes by looking for stability using the timer
            if (!m_FileSystemWatcherTimer.IsEnabled)
            {
                m_FileSystemWatcherTimer.Start();
            }
        }

        private void initSkinDescriptionFromXAML()
        {
            // Loaded once at construction, so changes to the description file are not picked up
            // later.
            m_SkinDescription = SkinLoader.LoadSkinDescriptionFromXAML(SkinDescriptionXAMLPath);
        }
    }
}
