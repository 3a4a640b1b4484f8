using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Data;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Extensions;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// Holds one Extension object per installed app, created on first use from the data the
    /// extension data manager loaded, and launches, closes, installs and uninstalls apps through
    /// it. The objects follow the data manager: an updated app gets a new object, a removed one
    /// is closed and dropped.
    /// </summary>
    public class ODKv2ExtensionManager : IExtensionsService
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private readonly Dictionary<string, Extension> m_Extensions = new Dictionary<string, Extension>(StringComparer.OrdinalIgnoreCase);

        public ODKv2ExtensionManager()
        {
            DataManager.ExtensionUpdated += DataManager_ExtensionUpdated;
            DataManager.ExtensionRemoved += DataManager_ExtensionRemoved;
        }

        private static ODKv2ExtensionDataManager DataManager => LoginSession.Instance.ExtensionDataManager;

        public Dispatcher AppDispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        public event EventHandler<ExtensionWebAppClosedEventArgs> WebAppClosed;
        public event EventHandler<ExtensionEventArgs> WebAppLaunched;

        #region Lookup

        public Extension GetExtension(string i_UID)
        {
            if (string.IsNullOrEmpty(i_UID))
                return null;

            lock (m_Extensions)
            {
                if (m_Extensions.TryGetValue(i_UID, out Extension extension))
                    return extension;

                ExtensionData data = DataManager.GetExtension(i_UID);
                if (data == null)
                    return null;

                extension = CreateExtension(data);
                if (extension != null)
                    m_Extensions[i_UID] = extension;
                return extension;
            }
        }

        IExtension IExtensionsService.GetExtension(string uid) => GetExtension(uid);

        public IExtensionData GetExtensionData(string i_UID)
        {
            return GetExtension(i_UID)?.ExtensionData ?? DataManager.GetExtension(i_UID);
        }

        public IEnumerable<ExtensionWebApp> GetExtensionWebApps()
        {
            lock (m_Extensions)
            {
                return m_Extensions.Values.OfType<ExtensionWebApp>().ToList();
            }
        }

        public IEnumerable<ExtensionWebApp> GetRunningExtensions()
        {
            return GetExtensionWebApps().Where(x => x.IsRunning).ToList();
        }

        IEnumerable<IExtension> IExtensionsService.GetRunningExtensions() => GetRunningExtensions();

        public bool IsRunning(string uid) => GetExtension(uid)?.IsRunning == true;

        #endregion

        #region Launch and close

        /// <summary>
        /// Launches on the GUI thread; false when the app is unknown or its launch failed.
        /// Parameters are either LaunchAppParameters or the bare launch parameter.
        /// </summary>
        public bool LaunchApp(string uid, object parameters = null, bool silent = true)
        {
            Extension extension = GetExtension(uid);
            if (extension == null)
            {
                s_Logger.LogWarning("launch of unknown app " + uid);
                return false;
            }

            if (AppDispatcher.CheckAccess())
                return extension.LaunchUIThread(parameters, silent);

            return AppDispatcher.Invoke(new Func<bool>(() => extension.LaunchUIThread(parameters, silent)));
        }

        public void CloseExtension(string uid)
        {
            GetExtension(uid)?.Close();
        }

        /// <summary>
        /// Called by an app's extension object when its launch threw.
        /// </summary>
        public void LaunchErrorMessage(string i_UID, IExtensionData i_Data, Exception i_Exception)
        {
            s_Logger.LogErrorEx("launch of app failed: " + i_UID, i_Exception);
            MessageBox.Show(string.Format("{0} could not be launched: {1}", i_Data?.DisplayName ?? i_UID, i_Exception?.Message), i_Data?.DisplayName ?? i_UID);
        }

        /// <summary>
        /// Called by an app's extension object each time it launched.
        /// </summary>
        public void OnExtensionLaunched(IExtension i_Extension)
        {
            s_Logger.LogInfo("app launched: " + i_Extension?.UID);
            if (i_Extension != null)
                WebAppLaunched?.Invoke(this, new ExtensionEventArgs(i_Extension));
        }

        /// <summary>
        /// Raised by an app's extension object when its windows are all closed.
        /// </summary>
        internal void OnWebAppClosed(ExtensionWebApp i_WebApp, ExtensionTerminationReason i_Reason)
        {
            WebAppClosed?.Invoke(this, new ExtensionWebAppClosedEventArgs(i_WebApp, i_Reason));
        }

        #endregion

        #region Install and uninstall

        public void DownloadAndInstallExtension(string i_UID, AppType i_AppType, SuccessAndDataCallback i_Callback,
            bool downloadAsProd = false, bool updateFromProdToRD = false, bool skipAutoStart = false, InstallPackageData installData = null)
        {
            ExtensionData installed = DataManager.GetExtension(i_UID);
            if (installed != null && installed.IsInstalled)
            {
                i_Callback?.Invoke(true, i_UID, 0);
                if (!skipAutoStart)
                    LaunchApp(i_UID);
                return;
            }

            PackageInfo packageInfo = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(i_UID);
            if (packageInfo == null)
            {
                s_Logger.LogWarning("no package info for app " + i_UID);
                i_Callback?.Invoke(false, i_UID, 0);
                return;
            }

            DataManager.DownloadAndInstallPackageAsync(packageInfo, true, (success, data, errorCode) =>
            {
                i_Callback?.Invoke(success, data, errorCode);
                if (success && !skipAutoStart)
                    RunOnGUI.RunGUIAsyncWithError(() => LaunchApp(i_UID));
            });
        }

        public void UninstallExtensionByUid(string i_UID, bool skipAddInUninstaller = false, object packageType = null, bool skipError = false, bool skipELT = false)
        {
            ExtensionData data = DataManager.GetExtension(i_UID);
            if (data == null)
            {
                if (!skipError)
                    s_Logger.LogWarning("uninstall of unknown app " + i_UID);
                return;
            }

            Extension extension = GetExtension(i_UID);
            try
            {
                extension?.Close();
                (data.Data as BuiltInAppBase)?.OnBeforeUninstalled();
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("closing app before uninstall failed: " + i_UID, ex);
            }

            DataManager.UnregisterExtension(data);
        }

        /// <summary>
        /// Reports a download that could not start (no internet) to the installer's callback as a
        /// failed installation.
        /// </summary>
        public static void FailedDownloadExtension(string i_UID, SuccessAndDataCallback i_Callback)
        {
            s_Logger.LogWarning("download of app failed, no internet connection: " + i_UID);
            i_Callback?.Invoke(false, "Failed downloading app " + i_UID + ": no internet connection", (int)eInstallationDialogError.FAILED_CREATING_NEW_EXTENSION);
        }

        #endregion

        #region Dock

        /// <summary>
        /// Makes the dock button of an app put back in the dock, named as the dock names it
        /// (GeneralUtils.GetButtonNameByButtonType), and adds it at the dock's end. The caller
        /// attaches the launch.
        /// </summary>
        public ButtonDock CreateDockButtonForNewExtension(bool i_WithAnimation, Extension i_Extension)
        {
            ExtensionData data = (ExtensionData)i_Extension.ExtensionData;
            ButtonDock button = new ButtonDock { Name = GeneralUtils.GetButtonNameByButtonType(data), Content = data.DisplayName, ToolTip = data.DisplayName };
            ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.AddDockButton(button, i_WithAnimation, false);
            return button;
        }

        /// <summary>
        /// Brings a store package and its dock button in line with the installed app: the package
        /// takes the app's install state, the button the app's name.
        /// </summary>
        public static void updateDockButtonAndInstallState(ExtensionData i_ExtensionData, MarketplacePackage i_Package, ButtonDock i_Button)
        {
            if (i_ExtensionData == null)
                return;

            i_Package.InstallState = i_ExtensionData.InstallState;
            i_Button.Content = i_ExtensionData.DisplayName;
            i_Button.ToolTip = i_ExtensionData.DisplayName;
        }

        #endregion

        private Extension CreateExtension(ExtensionData i_Data)
        {
            switch (i_Data.Type)
            {
                case ExtensionType.BuiltIn:
                    return new ExtensionBuiltIn(this, i_Data);
                case ExtensionType.TCApp:
                    return new ExtensionTCApp(i_Data);
                case ExtensionType.Giveaway:
                    return new ExtensionGiveaway(i_Data);
                case ExtensionType.Skin:
                    return new ExtensionSkinApp(this, i_Data);
                case ExtensionType.TSSkin:
                    return new ExtensionTeamSpeakSkinApp(this, i_Data);
                case ExtensionType.GameEventsProvider:
                    return new ExtensionGameEventsProvider(this, i_Data, false);
                case ExtensionType.Component:
                    return new ComponentExtension(this, i_Data);
                case ExtensionType.Service:
                    return new ExtensionService(i_Data);
                case ExtensionType.WebRuntimeApp:
                    return new Extensions.ExtensionWebappRuntime(i_Data, this, LoginSession.Instance.GamesManager);
                default:
                    return new ExtensionWebApp(this, null, i_Data);
            }
        }

        private void DataManager_ExtensionUpdated(object sender, ExtensionUpdatedEventArgs e)
        {
            Extension oldExtension;
            lock (m_Extensions)
            {
                if (!m_Extensions.TryGetValue(e.UID, out oldExtension))
                    return;
                m_Extensions.Remove(e.UID);
            }

            Extension newExtension = GetExtension(e.UID);
            newExtension?.SetUpdatedExtension(oldExtension);
        }

        private void DataManager_ExtensionRemoved(object sender, ExtensionRemovedEventArgs e)
        {
            Extension extension;
            lock (m_Extensions)
            {
                if (e?.ExtensionData == null || !m_Extensions.TryGetValue(e.ExtensionData.UID, out extension))
                    return;
                m_Extensions.Remove(e.ExtensionData.UID);
            }

            try
            {
                extension.Close();
                extension.Dispose();
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("disposing removed app failed: " + e.ExtensionData.UID, ex);
            }
        }
    }
}
