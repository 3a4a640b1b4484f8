/*
 * Answers the store page's requests for installed apps by reading the extensions held by the login
 * session's extension data manager. The list path filters each extension through
 * ShouldHideExtensionFromStore and converts the rest to LocalAppData. It then hands the array to
 * AppsManager and replies with AppsManager's data, so the manager's stored set is replaced on
 * every successful list request. The single-app path looks one extension up by uid without that
 * filter. Replies go through the JS callback in CallData as anonymous objects whose message is
 * "success" or "error"; the public Async wrappers only add an outer catch that logs.
 */
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Utils.Privacy;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Linq;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers;
using LocalAppData = IxneVia.BL.Interfaces.Service.LocalAppData;

namespace IxneVia.Client.Core.ODKv2.Store.Handlers
{
    public class StoreApiLocalAppsHandler
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// appType decides the reply shape of the list call; uid is read only by the single-app
        /// lookup.
        /// </summary>
        public class CallData
        {
            public AppType appType;
            public string uid;
            public ODKv2API.JSFunctionDescriptor callback;
        }

        /// <summary>
        /// An extension is shown only when its type is Application, Software or WindowsStorePackage
        /// and it is neither flagged HideFromStore nor in the Hidden install state. For example, a
        /// visible Software extension returns false.
        /// </summary>
        public static bool ShouldHideExtensionFromStore(ExtensionData exData)
        {
            if (exData.Type != Ixnevia.Extensions.ExtensionType.Application && exData.Type != Ixnevia.Extensions.ExtensionType.Software && exData.Type != Ixnevia.Extensions.ExtensionType.WindowsStorePackage)
            {
                return true;
            }

            if (exData.HideFromStore || exData.InstallState == eInstallState.Hidden)
            {
                return true;
            }

            return false;
        }

        public static void getLocalAppsAsync(CallData callData)
        {
            try
            {
                getLocalAppsInternal(callData);
            }
            catch(Exception e)
            {
                s_Logger.LogErrorEx("getLocalAppsInternal error", e);
            }
        }

        private static void getLocalAppsInternal(CallData callData)
        {
            try
            {
                List<LocalAppData> localApps = new List<LocalAppData>();

                // Without a callback there is nowhere to send a result, so nothing is read or
                // stored.
                if (callData == null || callData.callback == null)
                {
                    return;
                }

                // If the session, the manager or its extension list is missing, the caller gets an
                // error reply and AppsManager is left unchanged.
                if (LoginSession.Instance == null || LoginSession.Instance.ExtensionDataManager == null || LoginSession.Instance.ExtensionDataManager.GetExtensions() == null)
                {
                    s_Logger.LogError("failed getting local apps - extension data manager not ready");
                    callData.callback?.Invoke(new { message = "error", reason = "failed getting local apps - extension data manager not ready" });
                    return;
                }

                foreach (ExtensionData exData in LoginSession.Instance.ExtensionDataManager.GetExtensions())
                {
                    if (ShouldHideExtensionFromStore(exData))
                    {
                        continue;
                    }

                    LocalAppData ixneviaData = ExtensionData.ToLocalAppData(exData);
                    localApps.Add(ixneviaData);
                }

                // The stored set is replaced before replying. The reply reads back from
                // AppsManager rather than using localApps directly.
                AppsManager.Instance.SetLocalApps(localApps.ToArray());

                // RS callers get the list under "apps" and ODK_V1 callers under "Apps". Any other
                // app type gets no reply, although AppsManager has already been updated.
                switch (callData.appType)
                {
                    case AppType.RS:
                        callData.callback?.Invoke(new { message = "success", apps = AppsManager.Instance.GetLocalAppsData() });
                        break;
                    case AppType.ODK_V1:
                        callData.callback?.Invoke(new { message = "success", Apps = AppsManager.Instance.GetLocalAppsData() });
                        break;
                }
            }
            catch (Exception exception)
            {
                // An exception on this path is only logged, and the caller receives no reply.
                s_Logger.LogError("Error on getLocalAppAsync: " + exception);
                return;
            }
        }

        public static void getLocalAppAsync(CallData callData)
        {
            try
            {
                getLocalAppInternal(callData);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("getLocalAppsInternal error", e);
            }
        }

        public static void getLocalAppInternal(CallData callData)
        {
            try
            {
                LocalAppData appData = null;

                if (callData == null || callData.callback == null)
                {
                    return;
                }

                // appData is still null at this point, so this reply always carries "error" with a
                // null app.
                if (LoginSession.Instance == null || LoginSession.Instance.ExtensionDataManager == null || LoginSession.Instance.ExtensionDataManager.GetExtensions() == null)
                {
                    s_Logger.LogError("failed getting local app |{0}|- extension data manager not ready", callData.uid);
                    callData.callback?.Invoke(new { message = appData != null ? "success" : "error", app = appData });
                    return;
                }

                // Unlike the list path, no visibility filter is applied, so an extension hidden
                // from the store can still be returned by uid.
                ExtensionData exData = LoginSession.Instance.ExtensionDataManager.GetExtension(callData.uid);
                if (exData != null)
                {
                    appData = ExtensionData.ToLocalAppData(exData);
                }

                // An unknown uid gives a null extension and so an "error" reply with app set to
                // null.
                callData.callback?.Invoke(new { message = appData != null ? "success" : "error", app = appData });
            }
            catch (Exception exception)
            {
                s_Logger.LogError("Error on getLocalAppAsync: " + exception);
                // Unlike the list path, the caller here still gets an error reply after a failure.
                callData?.callback?.Invoke(new { message = "error" });
                return;
            }
        }
    }
}
