/*
 * Keeps an update window in step with the updates service manager. The static CheckForUpdates gets
 * the window, runs a fresh check on its view model when the window is hidden, and opens it.
 * checkForUpdates settles the state locally when a newer version is already installed or an update
 * is known. Otherwise it asks the manager to check, and the manager reports progress through its
 * UpdateFromUpdater event. updatesManager_UpdateFromUpdater maps those reports onto the
 * UpdateViewState and download-progress dependency properties that the view binds to. The button
 * commands send the user's choice back to the manager, to an application restart, or to closing
 * the window.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Windows;
using System;
using System.Windows;
using System.Windows.Input;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Drives the update window through states reported by the updates service manager.
    /// </summary>
    public class WindowUpdateViewModel : BaseWindowViewModel
    {
        #region Variables definition
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        static Type s_ThisType = typeof(WindowUpdateViewModel);
        public static readonly DependencyProperty UpdateVersionProperty = DependencyProperty.Register("UpdateVersion", typeof(string), s_ThisType);
        public static readonly DependencyProperty UpdateViewStateProperty = DependencyProperty.Register("UpdateViewState", typeof(eUpdateViewState), s_ThisType);

        /// <summary>
        /// The commands are dependency properties so the view's buttons can bind to them. Retry,
        /// Cancel and DownloadOrInstall are assigned in the constructor.
        /// </summary>
        public static readonly DependencyProperty CommandButtonRetryClickedProperty = DependencyProperty.Register("CommandButtonRetryClicked", typeof(ICommand), s_ThisType);
        public static readonly DependencyProperty CommandButtonCancelClickedProperty = DependencyProperty.Register("CommandButtonCancelClicked", typeof(ICommand), s_ThisType);
        public static readonly DependencyProperty CommandButtonDownloadOrInstallClickedProperty = DependencyProperty.Register("CommandButtonDownloadOrInstallClicked", typeof(ICommand), s_ThisType);
        public static readonly DependencyProperty CommandButtonCloseWindowClickedProperty = DependencyProperty.Register("CommandButtonCloseWindowClicked", typeof(ICommand), s_ThisType);

        /// <summary>
        /// Holds display values. BytesReceived and TotalBytesToReceive are in megabytes,
        /// DownloadRate is in kilobytes per second, and ProgressPercentange runs from 0 to 100.
        /// </summary>
        public static readonly DependencyProperty DownloadProgressInfo_BytesReceivedProperty = DependencyProperty.Register("DownloadProgressInfo_BytesReceived", typeof(double), s_ThisType);
        public static readonly DependencyProperty DownloadProgressInfo_TotalBytesToReceiveProperty = DependencyProperty.Register("DownloadProgressInfo_TotalBytesToReceive", typeof(double), s_ThisType);
        public static readonly DependencyProperty DownloadProgressInfo_DownloadRateProperty = DependencyProperty.Register("DownloadProgressInfo_DownloadRate", typeof(double), s_ThisType);
        public static readonly DependencyProperty DownloadProgressInfo_ProgressPercentangeProperty = DependencyProperty.Register("DownloadProgressInfo_ProgressPercentange", typeof(double), s_ThisType);

        /// <summary>
        /// Holds the baseline for the download-rate calculation. Each progress event moves it
        /// forward, and checkForUpdates resets it just before asking the manager for a real check.
        /// </summary>
        private DateTime LastDownloadRateTime = DateTime.Now;
        private double LastDownloadSize = 0.0;

        /// <summary>
        /// Always true and never changed here, so CheckForUpdates asks for a window instance with
        /// the second argument false.
        /// </summary>
        private static bool v_CreatNewUpdateWindowInstance = true;

        public string UpdateVersion
        {
            get { return (string)GetValue(UpdateVersionProperty); }
            set { SetValue(UpdateVersionProperty, value); }
        }

        public eUpdateViewState UpdateViewState
        {
            get { return (eUpdateViewState)GetValue(UpdateViewStateProperty); }
            set { SetValue(UpdateViewStateProperty, value); }
        }

        public ICommand CommandButtonRetryClicked
        {
            get { return (ICommand)GetValue(CommandButtonRetryClickedProperty); }
            set { SetValue(CommandButtonRetryClickedProperty, value); }
        }

        public ICommand CommandButtonCancelClicked
        {
            get { return (ICommand)GetValue(CommandButtonCancelClickedProperty); }
            set { SetValue(CommandButtonCancelClickedProperty, value); }
        }

        public ICommand CommandButtonDownloadOrInstallClicked
        {
            get { return (ICommand)GetValue(CommandButtonDownloadOrInstallClickedProperty); }
            set { SetValue(CommandButtonDownloadOrInstallClickedProperty, value); }
        }

        public ICommand CommandButtonCloseWindowClicked
        {
            get { return (ICommand)GetValue(CommandButtonCloseWindowClickedProperty); }
            set { SetValue(CommandButtonCloseWindowClickedProperty, value); }
        }

        public double DownloadProgressInfo_BytesReceived
        {
            get { return (double)GetValue(DownloadProgressInfo_BytesReceivedProperty); }
            set{ SetValue(DownloadProgressInfo_BytesReceivedProperty, value); }
        }

        public double DownloadProgressInfo_TotalBytesToReceive
        {
            get { return (double)GetValue(DownloadProgressInfo_TotalBytesToReceiveProperty); }
            set { SetValue(DownloadProgressInfo_TotalBytesToReceiveProperty, value); }
        }

        public double DownloadProgressInfo_DownloadRate
        {
            get { return (double)GetValue(DownloadProgressInfo_DownloadRateProperty); }
            set { SetValue(DownloadProgressInfo_DownloadRateProperty, value); }
        }

        public double DownloadProgressInfo_ProgressPercentange
        {
            get { return (double)GetValue(DownloadProgressInfo_ProgressPercentangeProperty); }
            set { SetValue(DownloadProgressInfo_ProgressPercentangeProperty, value); }
        }

        #endregion

        #region Construction and initialization

        public WindowUpdateViewModel()
            : base("WindowUpdate", true)
        {
            // At design time there is no live session, so commands and the updater subscription
            // are skipped.
            if (!Utils.UIHelper.IsInDesignTime)
            {
                // Each command ignores its parameter and calls the matching private executer.
                CommandButtonRetryClicked = new RelayCommand((param) => commandButtonRetryClickedExecuted());
                CommandButtonCancelClicked = new RelayCommand((param) => commandButtonCancelClickedExecuted());
                CommandButtonDownloadOrInstallClicked = new RelayCommand((param) => commandButtonDownloadOrInstallExecuted());

                CloseWindowSequence = eCloseWindowSequence.Close;
                // The view model subscribes to the manager for its whole lifetime; the matching
                // unsubscribe is in unhookAndDisposeUpdateProcessElements.
                this.updatesManager.UpdateFromUpdater += new Action<dtoSMUpdatesInfo>(updatesManager_UpdateFromUpdater); 
            }
        }
        #endregion Construction and initialization

        #region Command Executers

        private void commandButtonRetryClickedExecuted()
        {
            // Retry goes straight to the manager and does not clear progress or the rate baseline
            // the way checkForUpdates does. Its results come back through
            // updatesManager_UpdateFromUpdater.
            updatesManager.CheckForUpdates(true);
        }

        /// <summary>
        /// Closing through the window's close command goes through the same cancel handling as the
        /// Cancel button.
        /// </summary>
        internal override void OnWindowClosingByCommand()
        {
            handleUpdateProcessCanceled();
            base.OnWindowClosingByCommand();
        }

        private void commandButtonCancelClickedExecuted()
        {
            handleUpdateProcessCanceled();

            // The window is closed only after the cancel handling has run, in the same order as
            // the close-command path.
            WindowsManager.Instance.CloseWindow<WindowUpdate>(false);
        }

        private void handleUpdateProcessCanceled()
        {
        }

        /// <summary>
        /// In the InstalledNewVersion state the button restarts the application to apply the
        /// update. In UpdateAvilable it asks the manager to check again with true.
        /// </summary>
        private void commandButtonDownloadOrInstallExecuted()
        {
            if (UpdateViewState == eUpdateViewState.InstalledNewVersion)
            {
                // The restarted process receives the "-wait_for_exit" argument. In any state other
                // than the two tested here, the button does nothing.
                AppCenter.ApplicationRestart(new string[] { "-wait_for_exit" });
            }
            else if (UpdateViewState == eUpdateViewState.UpdateAvilable)
            {
                // This call only starts the manager's work. The view state changes later, when
                // updater events arrive.
                updatesManager.CheckForUpdates(true);

            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// A fresh check runs only when the window is not yet visible, so reopening a visible
        /// window keeps its current state.
        /// </summary>
        public static void CheckForUpdates()
        {
            // Because the field is true, the second argument here is always false.
            Window UpdateWindow = WindowsManager.Instance.GetWindowInstance(typeof(WindowUpdate), !v_CreatNewUpdateWindowInstance);
            if (!UpdateWindow.IsVisible)
            {
                // Assumes the window's DataContext is this view model type; otherwise the next
                // line throws.
                WindowUpdateViewModel UpdateViewModel = UpdateWindow.DataContext as WindowUpdateViewModel;
                UpdateViewModel.checkForUpdates();
            }
            // OpenWindow is called whether or not a fresh check ran.
            WindowsManager.Instance.OpenWindow<WindowUpdate>();
        }

        /// <summary>
        /// The manager is read from the login session on every access rather than cached in the
        /// view model.
        /// </summary>
        private BL.Managers.UpdatesServiceManager updatesManager
        {
            get
            {
                return LoginSession.Instance.UpdatesServiceManager;
            }
        }

        private void resetCheckForUpdatesState()
        {
            resetDownloadProgressInfo();
            UpdateViewState = eUpdateViewState.None;
        }

        /// <summary>
        /// Clears progress first so stale numbers never show under a new state. An installed newer
        /// version takes priority over an available update.
        /// </summary>
        private void checkForUpdates()
        {
            resetCheckForUpdatesState();

            // The early return means the manager is asked for nothing further, so no updater
            // events follow from this check.
            if (updatesManager.IsNewerVersionInstalled())
            {
                UpdateViewState = eUpdateViewState.InstalledNewVersion;
                return;
            }

            if (updatesManager.IsUpdateAvailable())
            {
                UpdateViewState = eUpdateViewState.UpdateAvilable;
                // Here the version string comes from the manager directly. Updater events supply
                // it through UpdateVersionString or UpdateVersion instead.
                UpdateVersion = updatesManager.GetUpdateVersion();
            }
            else
            {
                // The rate baseline is reset before a real check, so the first progress event
                // measures from here.
                LastDownloadRateTime = DateTime.Now;
                LastDownloadSize = 0;
                // The view state stays None until the manager reports Waiting, which the event
                // handler turns into CheckingForUpdate.
                updatesManager.CheckForUpdates(true);
            }
        }


        /// <summary>
        /// Maps updater states to view states. DownloadUpdateFail leaves the current view state
        /// unchanged. UpToDate maps to the view state of the same name.
        /// </summary>
        void updatesManager_UpdateFromUpdater(dtoSMUpdatesInfo i_UpdatesInfo)
        {
            // The handler only sets properties, and all of its logic is in this switch. States not
            // listed fall to default and change nothing.
            switch (i_UpdatesInfo.State)
            {
                case eUpdatorState.DownloadUpdateFail:
                    break;
                case eUpdatorState.Waiting:
                    UpdateViewState = eUpdateViewState.CheckingForUpdate;
                    break;
                case eUpdatorState.UpdateAvilable:
                    UpdateViewState = eUpdateViewState.UpdateAvilable;
                    UpdateVersion = i_UpdatesInfo.UpdateVersionString;
                    break;
                case eUpdatorState.UpdateFinishDownload:
                    UpdateViewState = eUpdateViewState.ReadyForInstallation;
                    break;
                case eUpdatorState.UpdateDone:
                    UpdateViewState = eUpdateViewState.InstalledNewVersion;
                    break;
                case eUpdatorState.DownloadUpdateProgress:
                    UpdateViewState = eUpdateViewState.UpdateIsBeingDownloaded;
                    // Sizes are converted to megabytes for display. The rate and percentage below
                    // use the raw byte counts.
                    DownloadProgressInfo_BytesReceived = convertBytesToMegaBytes(i_UpdatesInfo.DownloadedCurrentSize);
                    DownloadProgressInfo_TotalBytesToReceive = convertBytesToMegaBytes(i_UpdatesInfo.DownloadTotalSize);
                    // On each progress event the displayed version is overwritten from the event's
                    // UpdateVersion, formatted with ToString(3).
                    UpdateVersion = i_UpdatesInfo.UpdateVersion.ToString(3);
                    // Rate is computed over the time since the previous progress event. For
                    // example, 512,000 bytes over 0.5 s gives 1000.00 KB/s.
                    TimeSpan passedTime = DateTime.Now - LastDownloadRateTime;
                    double receivedBytes = i_UpdatesInfo.DownloadedCurrentSize - LastDownloadSize;
                    // A zero-byte delta skips the update, so a repeated event cannot show a rate
                    // of zero.
                    if (receivedBytes != 0)
                    {
                        // Because of the division by 1024, the rate is in kilobytes per second and
                        // is rounded to two decimals.
                        DownloadProgressInfo_DownloadRate = Math.Round((receivedBytes / passedTime.TotalSeconds) / 1024, 2);
                        // Percentage uses raw byte counts: 5,242,880 of 10,485,760 gives 50.
                        DownloadProgressInfo_ProgressPercentange = (i_UpdatesInfo.DownloadedCurrentSize * 100 / i_UpdatesInfo.DownloadTotalSize);
                    }
                    // The baseline moves forward even when no bytes arrived. For example, events
                    // at 0 s (0 bytes), 1 s (0 bytes) and 2 s (2048 bytes) give 2 KB/s, measured
                    // from the 1 s event.
                    LastDownloadRateTime = DateTime.Now;
                    LastDownloadSize = i_UpdatesInfo.DownloadedCurrentSize;
                    break;
                case eUpdatorState.UpToDate:
                    // Progress values from any earlier download are left as they are. Only
                    // checkForUpdates clears them.
                    UpdateViewState = eUpdateViewState.UpToDate;
                    break;
                default:
                    break;
            }
        }

        private void downloadUpdateProcess_UpdatesStateChanged(object sender, EventArgs e)
        {
            handleUpdateStateChanged();
        }

        private void handleUpdateStateChanged()
        {
        }

        private void timedActionExecuted()
        {
        }

        private void setUpdateViewStateAccordingToBL()
        {
        }

        private void downloadUpdateProcess_UpdateDownloadProgressChanged(object sender, FileTransferProgressChangedEventArgs e)
        {
            // The sizes are converted to megabytes, but the rate and progress are copied from the
            // event arguments as they are. This path does not use LastDownloadRateTime or
            // LastDownloadSize.
            DownloadProgressInfo_BytesReceived = convertBytesToMegaBytes((double)e.BytesReceived);
            DownloadProgressInfo_TotalBytesToReceive = convertBytesToMegaBytes((double)e.TotalBytesToReceive);
            DownloadProgressInfo_DownloadRate = e.AverageDownloadRate;
            DownloadProgressInfo_ProgressPercentange = e.Progress;
        }
        /// <summary>
        /// Divides by 1024 twice, so 1,048,576 bytes becomes 1.0.
        /// </summary>
        private double convertBytesToMegaBytes(double i_ValueInBytes)
        {
            return (double)(i_ValueInBytes / 1024 / 1024);
        }

        private void resetDownloadProgressInfo()
        {
            // All four values are zeroed together, so bound progress displays start empty.
            DownloadProgressInfo_BytesReceived = 0;
            DownloadProgressInfo_TotalBytesToReceive = 0;
            DownloadProgressInfo_DownloadRate = 0;
            DownloadProgressInfo_ProgressPercentange = 0;
        }

        private void unhookAndDisposeUpdateProcessElements()
        {
            // A new delegate for the same target and method still removes the earlier
            // subscription, because delegate equality compares target and method.
            updatesManager.UpdateFromUpdater -= new Action<dtoSMUpdatesInfo>(updatesManager_UpdateFromUpdater);
        }

        #endregion Methods

        #region Temporary Logs
        /// <summary>
        /// Passes the message and format arguments to the class's logger.
        /// </summary>
        public static void LogInfo(string i_Message, params object[] i_Args)
        {
            s_Logger.LogInfo(i_Message, i_Args);
        }

        public void TestWindowViewState(eUpdateViewState i_ViewState)
        {
            // Sets the view state directly without involving the manager, so the window can be put
            // into any state.
            UpdateViewState = i_ViewState;
        }

        #endregion
    }
}
