/*
 * Watches a file system path named in a rule's parameters and launches the rule's extension once
 * changes settle. The constructor checks the parameters, stores the path and starts a
 * FileSystemWatcher over it and its subdirectories. Create, delete and rename events all go to
 * OnFolderUpdated, which, under a lock, replaces any pending timer with a fresh 5000 ms one. When
 * that timer fires without being replaced, the field is cleared and Extension.Launch is called
 * with the rule's UID and name. Stop tears down the watcher and any pending timer under the same
 * lock.
 */
using System;
using System.IO;
using System.Timers;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Extensions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.Core.ODKv2.Wakeup
{
    /// <summary>
    /// Provide a wake up rule based on FileSystemWatcher ,"Type"== WakeupOptions.eWakeupType.file_system
    /// will contain "path" key that indicate what to watch
    /// </summary>
    class FileSystemWakeupRule : IExtensionWakeupRule
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        /// <summary>
        /// Quiet period in milliseconds. Each event restarts the countdown, so events at 0 s, 2 s
        /// and 4 s lead to a single launch at about 9 s.
        /// </summary>
        private const int kWakeUpExtensionInterval = 5000;
        FileSystemWatcher _fileWatcher;
        /// <summary>
        /// Pending countdown, or null when no launch is scheduled. It is guarded by lock (this),
        /// together with _fileWatcher.
        /// </summary>
        Timer _wakeupTimer = null;
        

        public FileSystemWakeupRule(string uid, string name, ODKv2API.WakeupOptions options)
        {
            UID = uid;
            Name = name;
            Parameters = options.parameters;
            // Init runs last and starts watching, so the constructed rule is already active and
            // needs Stop to release its watcher.
            Init(options);
        }


        private void Init(ODKv2API.WakeupOptions options)
        {
            JObject jpars = null;
            if (options.parameters == null)
            {
                throw new Exception("missing |parameters| object");
            }
            try
            {
                // Converting to JObject lets the parameters be read by key whatever their runtime
                // type. A failed conversion is replaced by a generic message.
                jpars = JObject.FromObject(options.parameters);    
            }
            catch (Exception)
            {
                throw new Exception("invalid parameters");
            }
            JToken jpath = jpars["path"];
            if (jpars["path"] == null)
            {
                throw new Exception("invalid parameters: |path| is missing");
            }
            string path = (string)jpath;
          // Either an existing file or an existing directory passes. Anything else throws before a
          // watcher is created.
          if (!File.Exists(path) && !Directory.Exists(path))
          {
            throw new Exception("path doesn't exists: " + path);
          }
          Path = path;
          Start();

        }
        public string Type
        {
            get { return ODKv2API.eWakeupType.file_system.ToString(); }
        }
        public object Parameters
        {
            get;
            private set;
        }
        public string UID
        {
            get;
            private set;
        }
        public string Name
        {
            get;
            private set;
        }
        /// <summary>
        /// Left out of JSON output. The path is still present inside Parameters.
        /// </summary>
        [JsonIgnore]
        public string Path
        {
            get;
            private set;
        }
        /// <summary>
        /// Stop Listening 
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                // The early return makes repeated Stop calls harmless, and only the call that
                // actually stopped the rule writes the log line below.
                if (_fileWatcher == null)
                {
                    return;
                }
                    try
                    {
                        // Events are turned off and handlers detached before disposal, so no late
                        // callback schedules a timer. Failures are swallowed so that the timer
                        // cleanup still runs.
                        _fileWatcher.EnableRaisingEvents = false;
                        _fileWatcher.Deleted -= OnFolderUpdated;
                        _fileWatcher.Renamed -= OnFileRenamed;
                        _fileWatcher.Created -= OnFileCreated;
                        _fileWatcher.Dispose();
                        _fileWatcher = null;
                    }
                    catch { }
                    try
                    {
                        // Cancelling a pending timer means that a change seen just before Stop
                        // never launches the extension.
                        if (_wakeupTimer != null)
                        {
                            _wakeupTimer.Stop();
                            _wakeupTimer.Elapsed -= OnWakeupTimer;
                            _wakeupTimer.Dispose();
                            _wakeupTimer = null;
                        }
                    }
                    catch { }
            }
            _logger.LogInfo("Remove file system wakeup rule: {0} - {1}", UID, Name);
        }
        private void Start()
        {
            _fileWatcher = new FileSystemWatcher(Path);
            _fileWatcher.Deleted += OnFolderUpdated;
            _fileWatcher.Renamed += OnFileRenamed;
            _fileWatcher.Created += OnFileCreated;

            _fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
            _fileWatcher.IncludeSubdirectories = true;
            _fileWatcher.EnableRaisingEvents = true;

        }




        private void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            OnFolderUpdated();
        }



        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            OnFolderUpdated();
        }

        private void OnFolderUpdated(object sender, FileSystemEventArgs e)
        {
            OnFolderUpdated();
        }

        private void OnFolderUpdated()
        {
            // Watcher callbacks can arrive on thread-pool threads. The lock orders them against
            // Stop and the timer callback.
            lock (this)
            {
                StartTimer();
            }
        }
        private void StartTimer()
        {
            // Dropping the previous timer before creating a new one is what restarts the full
            // countdown on every event.
            if (_wakeupTimer != null)
            {
                _wakeupTimer.Stop();
                _wakeupTimer = null;
            }
            _wakeupTimer = new Timer();
            _wakeupTimer.Interval = kWakeUpExtensionInterval;
            if (_wakeupTimer.Interval < 0)
            {
                _wakeupTimer.Interval = 0;
            }
            _wakeupTimer.Elapsed += OnWakeupTimer;
            _wakeupTimer.Start();
        }
        private void OnWakeupTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Stopping first keeps the auto-resetting timer from firing again while the launch
                // runs.
                _wakeupTimer.Stop();
                lock (this)
                {
                    // Stop may have cleared the field after the timer fired, and a null field
                    // means the launch was cancelled.
                    if (_wakeupTimer == null)
                    {
                        return;
                    }
                    //clear the timer
                    if (_wakeupTimer != null)
                        _wakeupTimer = null;

                    // The launch runs inside the lock, so events that arrive meanwhile wait until
                    // it returns.
                    LaunchApp();
                }
            }
            catch (Exception err)
            {
                // Errors are logged here rather than rethrown, because this runs on a timer thread
                // with no caller to catch them.
                _logger.LogErrorEx("OnWakeup app |" + UID + "| error", err);
            }

        }


        private void LaunchApp()
        {
            // Wakeup as the origin, with the rule's Name as the parameter, identifies which rule
            // caused this launch.
            Extension.Launch(this.UID, new LaunchAppParameters
            {
                Origin = LaunchAppParameters.OriginCaller.Wakeup,
                Parameter = this.Name
            }, true);
        }
    }
}
