/*
 * Checks for and launches updates of the app through a Windows service named "IxneviaUpdater", and
 * falls back to starting the updater executable directly when that service is missing, disabled,
 * fails to start or cannot be queried. Public check requests either run on the caller's thread or
 * go through an ActionQueue bound to the synchronization context captured when the singleton is
 * first built. Progress pushed by the updater arrives through an SMUpdatesInfoListener and is
 * re-raised as UpdateFromUpdater. The same event is also raised directly from this class for the
 * disabled, failed and waiting-for-restart states. Version strings kept in ClientIxneviaInfo and
 * the static general settings decide whether an update is available, installed, or just completed.
 */
namespace IxneVia.Client.BL.Managers
{
 using System;
using System.Threading;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Services;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.Managers.Settings.Client.InstallInfo;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using TelviZa;
using Timer = System.Threading.Timer;
using Process = System.Diagnostics.Process;

    /// <summary>
    /// handles Updates for App
    /// </summary>
    public class UpdatesServiceManager : IUpdatesServiceManager
    {
        /// <summary>
        /// Built on the first read of Instance; Lazy's default mode makes concurrent first reads
        /// share one instance, which keeps whatever context SyncContextWrapper.GetCurrent()
        /// returned on that first reading thread.
        /// </summary>
        protected static readonly Lazy<UpdatesServiceManager> _instance =
            new Lazy<UpdatesServiceManager>(() => new UpdatesServiceManager(SyncContextWrapper.GetCurrent()));

        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private ActionQueue m_Actions;
        private ISynchronizationContext m_SyncContext;
        /// <summary>
        /// One controller is reused for every service start, both from the check flow and from
        /// RunUpdaterCommand.
        /// </summary>
        private ServiceController IxneviaServiceController;
        private Timer m_UpdatesCheckingTimer;
        private SMUpdatesInfoListener m_InfoListener;

        #region singleton

        bool _isServiceValid = true;


        public static UpdatesServiceManager Instance
        {
            get { return _instance.Value; }
        }

        public bool IsServiceValid
        {
            get { return _isServiceValid; }
            // Only a real change is acted on, so the analytics counter is sent once per
            // true-to-false transition and not on each failed launch while already invalid.
            set
            {
                if (value == _isServiceValid)
                    return;

                _isServiceValid = value;
                if (!_isServiceValid)
                    LoginSession.Instance?.IxneviaService?.SendAnalyticsCounterAsync(eIxneviaAnalytics.IXNEVIA_SERVICE_CANNOT_START);
            }
        }
        #endregion

        public event EventHandler IxneviaUpdateCompleted;
        /// <summary>
        /// Raised directly on the calling thread for the UpdateCheckDisabled, Failed and
        /// WaitingForRestart states, but through the action queue for states coming from the
        /// listener.
        /// </summary>
        public event Action<dtoSMUpdatesInfo> UpdateFromUpdater;
        public event Action<string> UserInfoUpdated;

        protected UpdatesServiceManager(ISynchronizationContext i_SyncContext)
        {
            try
            {
                s_Logger.LogInfo("Initializing Updates Manager");

                m_SyncContext = i_SyncContext;
                
                // The field already starts true and the setter ignores an unchanged value, so no
                // analytics call happens here.
                IsServiceValid = true;

                m_Actions = new ActionQueue(i_SyncContext, typeof (UpdatesServiceManager).Name, false /* no self dispatch */ );
                m_Actions.ThreadDispatcherUnhandledException += (s, e) => s_Logger.LogError("Error occurred: " + e.Exception.ToLongString());

                IxneviaServiceController = new ServiceController("IxneviaUpdater");
                 // Instantiate listener for updates info coming from the updater
                
                try
                {
                    // A failure here is only logged, so construction continues without a listener
                    // and no updater progress is forwarded.
                    m_InfoListener = new SMUpdatesInfoListener();
                    m_InfoListener.Update += InfoListenerOnUpdate;
                }
                catch (Exception e)
                {
                    s_Logger.LogError("failed to initialize updatesInfo listener", e);
                }
                
                // Write which version the main app tried to start
                try
                {
                    // Records the version that tried to start, before any update check runs.
                    ClientIxneviaInfo.CurrentSession.LastRunVersion = LoginSession.CurrentVersion;
                }
                catch (Exception e)
                {
                    s_Logger.LogCritical("Couldn't write LastRunVersion to IxneviaSetup.ini: ", e);
                }
                
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Failed to start Ixnevia Updater: ", ex);
            }
        }

        public void Init()
        {
            // A silent start never lets the updater ask for elevation and always passes
            // "/ForceUpdateSilent"; a normal start allows it and passes no extra arguments.
            if (!LoginSession.CommandLineArgumentStartSilent)
            {
                CheckForUpdates(true);    
            }
            else
            {
                CheckForUpdates(false, new []{ "/ForceUpdateSilent" });
            }
            
        }

        public void ListenToUpdates(bool i_ShouldListen)
        {
            m_InfoListener.ListenToUpdates(i_ShouldListen);
        }

        public void CheckForUpdates(bool i_AllowRequestUAC, string[] args= null)
        {
            // Queued on the action queue instead of being run here; the Sync variant below runs
            // the same check on the caller's thread and is the only path that can pass
            // overrideDisableUpdate.
            m_Actions.RegisterAsyncAction(() => PerformCheckForUpdates(i_AllowRequestUAC, args));
        }

        public void CheckForUpdatesSync(bool i_AllowRequestUAC, string[] args = null, bool overrideDisableUpdate = false)
        {
            PerformCheckForUpdates(i_AllowRequestUAC, args, overrideDisableUpdate);
        }

        // Updater service and "UAC" loading
        #region UpdaterLaunching

       

        private void PerformCheckForUpdates(bool i_AllowRequestUAC, string[] args = null, bool overrideDisableUpdate = false)
        {
            lock (this)
            {
                s_Logger.LogInfo("Starting check for updates");

                try
                {
                    ServiceState status = ServiceTools.GetServiceStatus("IxneviaUpdater");

                    // A service that is running or between states is left alone. This test comes
                    // before the disabled-updates test, so a busy service skips the check without
                    // raising UpdateCheckDisabled.
                    if (status == ServiceState.Running ||
                        status == ServiceState.StartPending ||
                        status == ServiceState.StopPending)
                    {
                        s_Logger.LogInfo("Skipping update check, service is already running.");
                        return;
                    }

                    if (ClientIxneviaInfo.CurrentSession.DisableUpdates && !overrideDisableUpdate)
                    {
                        s_Logger.LogInfo("Skipping update check, Updates disabled.");
                        UpdateFromUpdater?.Invoke(new dtoSMUpdatesInfo {State = eUpdatorState.UpdateCheckDisabled});
                        return;
                    }

                    // An installed, enabled service is started through the service controller; a
                    // NotFound or disabled service goes straight to the executable.
                    if (status != ServiceState.NotFound && !ServiceTools.IsServiceDisabled("IxneviaUpdater"))
                    {
                        s_Logger.LogInfo("Found a service, running it");

                        try
                        {
                            if (args != null)
                            {
                                IxneviaServiceController.Start(args);
                            }
                            else
                            {
                                // Without caller arguments the service gets "/OriginRunningFrom
                                // ManualCheckForUpdates"; the executable path uses "/RunningFrom"
                                // instead.
                                IxneviaServiceController.Start(new string[]
                                {
                                    "/OriginRunningFrom", eRunningSource.ManualCheckForUpdates.ToString()
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            s_Logger.HandleCatch(ex, "Failed to start updater from SCM");
                            // Marks the service invalid and then starts the executable with the
                            // same elevation flag and arguments.
                            OnLaunchServiceError(i_AllowRequestUAC, args);
                        }
                    }

                    // In case of no service or it is disabled
                    else
                    {
                        RunUpdaterUAC(i_AllowRequestUAC, args);
                    }
                }
                catch (Exception exc)
                {
                    s_Logger.LogErrorEx("checkForUpdates error", exc);
                    // Any failure earlier in the check, including the status query itself, also
                    // falls back to starting the executable.
                    RunUpdaterUAC(i_AllowRequestUAC, args);
                }
            }
        }

        private void InfoListenerOnUpdate(dtoSMUpdatesInfo i_DtoSmUpdatesInfo)
        {
            // Forwards listener updates through the action queue so subscribers get them by way of
            // that queue and not on the listener's own thread.
            m_Actions.RegisterSyncAction(() => { UpdateFromUpdater?.Invoke(i_DtoSmUpdatesInfo); });
        }

        #endregion

        // Checking updates related methods

        #region CheckUpdates



        public bool IsNewerVersionInstalled()
        {
            var clientIxneviaInfo = ClientIxneviaInfo.CurrentSession;
            // True whenever the running version string differs from the one recorded as current,
            // in either direction.
            return LoginSession.CurrentVersion != clientIxneviaInfo.CurrentVersion;
        }

        public string GetUpdateVersion()
        {
            var clientIxneviaInfo = ClientIxneviaInfo.CurrentSession;
            return clientIxneviaInfo.UpgradeVersion;
        }

        #endregion

        #region UpdateVersionHistory

        public bool IsUpdateAvailable()
        {
            var clientIxneviaInfo = ClientIxneviaInfo.CurrentSession;
            // Example: CurrentVersion "2.1" and UpgradeVersion "2.2" gives true; an empty
            // UpgradeVersion or one equal to CurrentVersion gives false.
            if (clientIxneviaInfo.CurrentVersion != clientIxneviaInfo.UpgradeVersion &&
                !string.IsNullOrEmpty(clientIxneviaInfo.UpgradeVersion))
            {
                return true;
            }
            return false;
        }

        public void CompleteUpdateProcessIfNeeded()
        {
            // No version recorded yet: the completed event is raised only when LastRunnableVersion
            // is not "0.0.0", and the running version is then stored.
            if (string.IsNullOrEmpty(Framework.Settings.SettingsBL.StaticGeneral.VersionBeforeUpdate))
            {
                if (Framework.Settings.SettingsBL.StaticGeneral.LastRunnableVersion.Value != "0.0.0")
                {
                    onIxneviaUpdateCompleted(EventArgs.Empty);
                }

                Framework.Settings.SettingsBL.StaticGeneral.VersionBeforeUpdate.Value = LoginSession.CurrentVersion;
                Framework.Settings.SettingsBL.StaticGeneral.SaveAsync();
            }
            else if (Framework.Settings.SettingsBL.StaticGeneral.VersionBeforeUpdate.Value != LoginSession.CurrentVersion)
            {
                onIxneviaUpdateCompleted(EventArgs.Empty);
                Framework.Settings.SettingsBL.StaticGeneral.VersionBeforeUpdate.Value = LoginSession.CurrentVersion;
                Framework.Settings.SettingsBL.StaticGeneral.SaveAsync();
            }
        }

        #endregion
        #region profile update

        public void UpdateUserInfo(string UID,string username)
        {
            try
            {
                var clientIxneviaInfo = ClientIxneviaInfo.CurrentSession;

                // Null or empty values leave the stored UID and username untouched, and
                // UserInfoUpdated is raised on the caller's thread only when a username was
                // stored.
                if (!string.IsNullOrEmpty(UID))
                {
                    clientIxneviaInfo.UID = UID;
                }

                if (!string.IsNullOrEmpty(username))
                {
                    clientIxneviaInfo.LastKnownUsername = username;
                    UserInfoUpdated?.Invoke(username);

                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers never see a failed save.
                s_Logger.LogCriticalEx("error saving UserInfo", e);
            }
        }

        #endregion

        #region manual_updates

        public bool TestUpdateVersion(out Version newVersion, bool force = false)
        {
            // The whole decision, including what force changes, lies in
            // ClientInstallInfo.CheckForUpdate; this method only logs a positive answer.
            if (ClientInstallInfo.CheckForUpdate(ClientIxneviaInfo.CurrentSession, force, out newVersion))
            {
                s_Logger.LogInfo($"New version is available {newVersion}!");
                return true;
            }

            return false;
        }

        public void checkForUpdatesSilently()
        {
            // If another version has already been installed since this process started,
            // subscribers are told to restart instead of starting another check.
            if (IsNewerVersionInstalled())
                UpdateFromUpdater?.Invoke(new dtoSMUpdatesInfo{State = eUpdatorState.WaitingForRestart});
            else
                CheckForUpdates(false);
        }

        #endregion

        #region Helper_functions

        private void onIxneviaUpdateCompleted(EventArgs i_Args)
        {
            m_Actions.RegisterSyncAction(() => IxneviaUpdateCompleted?.Invoke(this, i_Args));
        }

        private void OnLaunchServiceError(bool allowRequestUAC, string[] args = null)
        {
            // The order matters: the service is flagged invalid, which may send the analytics
            // counter, before the executable fallback is tried.
            IsServiceValid = false;
            RunUpdaterUAC(allowRequestUAC, args);
        }

        #endregion

        // Launches the updater manually from UAC
        #region manual_updater

        public void RunUpdaterCommand(string[] args, bool allowUAC)
        {
            var status = ServiceTools.GetServiceStatus("IxneviaUpdater");
            // Unlike the check flow, this neither skips a running service nor goes through the
            // action queue, and it always passes throwError, so fallback failures reach the
            // caller.
            if (status != ServiceState.NotFound && !ServiceTools.IsServiceDisabled("IxneviaUpdater"))
            {
                try
                {
                    IxneviaServiceController.Start(args);
                }
                catch (Exception e)
                {
                    if (allowUAC)
                        RunUpdaterUAC(true, args, true);
                    else
                        throw new Exception("Failed to start updater", e);
                }
            }
            else
            {
                if (allowUAC)
                    RunUpdaterUAC(true, args, true);
                else
                    throw new Exception("Service is available");
            }
        }

        // Launch using UAC
        private void RunUpdaterUAC(bool i_AllowRequestUAC, string[] args = null, bool throwError = false)
        {
            try
            {
                s_Logger.LogInfo("Service not found or disabled, running it manually");
                var processInfo = new ProcessStartInfo();
                FileInfo executingDirectory;
                using (var process = Process.GetCurrentProcess())
                {
                    // The process handle is disposed once the executable path has been read; only
                    // the directory is used, as the fallback updater location.
                    executingDirectory = new FileInfo(process.MainModule.FileName);
                }

                var location = CommonUpdaterMethods.GetUpdaterLocation();
                // Example: if the reported updater location has no file, the app looks for
                // "IxneviaUpdater.exe" in its own install directory.
                if (!File.Exists(location))
                    location =
                        Path.Combine(executingDirectory.DirectoryName,
                            "IxneviaUpdater.exe");

                s_Logger.LogInfo("Running path: {0}", location);

                processInfo.FileName = location;

                // The trailing space lets the flags below be appended directly: with UAC allowed
                // and args {"/ForceUpdateSilent"} the command line is "/RunningFrom
                // ManualCheckForUpdates /CanRequestUAC /ForceUpdateSilent".
                processInfo.Arguments = string.Format("{0} {1} ", "/RunningFrom",
                    eRunningSource.ManualCheckForUpdates.ToString());

                s_Logger.LogInfo("Running arguments: {0}", processInfo.Arguments);

                if (i_AllowRequestUAC)
                {
                    processInfo.Arguments += "/CanRequestUAC ";
                }

                if (args != null)
                {
                    try
                    {
                        // Elements are concatenated with an empty separator, so each element has
                        // to carry its own spacing.
                        processInfo.Arguments += string.Join("", args);
                    }
                    catch
                    {
                    }
                }
                Process.Start(processInfo);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx($"Run updater [uac: {i_AllowRequestUAC}] error", e);
                // Callers that asked for errors get the exception back; the others only see a
                // Failed state through UpdateFromUpdater.
                if (throwError)
                    throw e;
                else
                    UpdateFromUpdater?.Invoke(new dtoSMUpdatesInfo {State = eUpdatorState.Failed});
            }
        }
        #endregion
    }
}
