/*
 * Installs a store extension at the page's request and reports the outcome through the callback
 * given at construction. Run marks the install as coming from the store, with the optional origin.
 * It hands the extension manager a completion delegate and tells it to skip auto-start. On failure
 * the delegate forwards the message and error code. On success it looks up the installed
 * extension, may turn the ads setting back on, auto-launches the app and reports success. If no
 * extension is found for the returned UID, only a warning is logged and the page gets no answer.
 */
using System;
using ODKv2API;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ODKv2.Extensions;

namespace IxneVia.Client.Core.ODKv2.Store.Handlers
{
    public class StoreApiInstallAppHandler
    {
        #region Members
        
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        private readonly JSFunctionDescriptor _callback = null;

        #endregion

        public StoreApiInstallAppHandler(JSFunctionDescriptor callback)
        {
            _callback = callback;
        }

        #region Public methods

        public void Run(string uid, AppType i_AppType, InstallOriginData origin = null)
        {
            var installData = new InstallPackageData
            {
                Source = AppInstallationSource.Store,
                StoreOrigin = origin
            };
            // The delegate captures uid and installData, so the completion can auto-launch the
            // same extension with the same install data.
            SuccessAndDataCallback callback = HandleDownloadAndInstallCallback(uid, installData);

            AppCenter.Instance.ExtensionManager.DownloadAndInstallExtension
            (
                uid,
                i_AppType,
                callback,
                downloadAsProd: false,
                updateFromProdToRD: false,
                skipAutoStart: true,
                installData
            );
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns the local function as a SuccessAndDataCallback. The completion looks up the
        /// extension by the UID the manager passes in data, but auto-launches it by the id that was
        /// requested.
        /// </summary>
        private SuccessAndDataCallback HandleDownloadAndInstallCallback(string extensionId, InstallPackageData installData)
        {
            return HandleDownloadAndInstallCallback;
            
            void HandleDownloadAndInstallCallback(bool success, string data, int errorCode)
            {
                if (!success)
                {
                    string resultMsg = data;
                    _callback?.Invoke(new { status = "error", data = resultMsg, errorCode = errorCode.ToString()});
                    return;
                }
                
                string uid = data;
                var ext = LoginSession.Instance.ExtensionDataManager.GetExtension(uid);
                if (ext != null)
                {
                    try
                    {
                        // Applies only when ads are currently disabled and the installed extension
                        // is of Normal type; the save is started without being awaited.
                        if (SettingsBL.StaticGeneral.DisableAds.Value && ext.Type == Ixnevia.Extensions.ExtensionType.Normal)
                        {
                            s_Logger.LogInfo("[OEM] Install external extension");
                            SettingsBL.StaticGeneral.DisableAds.Value = false;
                            SettingsBL.StaticGeneral.SaveAsync();
                        }

                        // Auto-start was skipped in Run, so the launch happens here. Being inside
                        // the try block, a failure in the settings change or in the launch is
                        // logged, and success is still reported afterwards.
                        Odkv2ExtensionAutoLauncher.AutoLaunchInstalledApp(extensionId, installData);
                    }
                    catch (Exception ex)
                    {
                        s_Logger.LogErrorEx("[OEM] Install external extension error", ex);
                    }
                    
                    _callback?.Invoke(new { status = "success"});
                }
                else
                {
                    s_Logger.LogWarning("notified about an installed extension, but no extension with the given UID was found.");
                }
            }
        }

        #endregion
    }
}
