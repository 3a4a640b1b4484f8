/*
 * Handles a renderer's InitializeNewWindow message by recording which renderer process serves an
 * extension window. HandleMessage checks that the client, the view's IxneviaAPI and the WPF
 * dispatcher are available, then reads the message arguments. It finds the ExtensionWebApp whose
 * UID matches the API and calls UIAction. UIAction looks up the process on the calling thread,
 * then on the GUI thread finds the window's control and stamps its renderer pid. It adds an
 * IxneviaTaskInfo only when the extension reports that window's renderer info as missing. Every
 * path returns true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ODKv2.Extensions;
using Ixnevia.Cef.Browser.MessgeHandlers;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Common.Protocol;
using Xilium.CefGlue;
using IxneVia.Client.BL.Framework;
using System.Diagnostics;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Windows;
using System.IO;

namespace IxneVia.Client.Core.Web.CEF.MessgeHandlers
{
    class InitializeNewWindowMessageHandler : IMessageHandler
    {
        protected static readonly ILogger _logger = LogHelper.GetLogger();

        public bool HandleMessage(Ixnevia.Cef.Browser.IxneviaBasicCefClient client, CefBrowser browser, CefFrame frame, IWebBrowser browserView, RendererMessage type, CefProcessMessage message)
        {
            IxneviaCefClient owCefClient = (IxneviaCefClient)client;

            var view = browserView.Control as IIxneviaApiContainer;

            // These early exits also return true, so the message counts as handled even when
            // nothing is recorded.
            if ((owCefClient.Disposed) || (view == null) || (view.IxneviaApi == null))
            {
                return true;
            }

            // UIAction posts work to the GUI thread, so without a WPF application and dispatcher
            // nothing is done.
            if (Application.Current == null || Application.Current.Dispatcher == null)
            {
                return true;
            }

            var owAPI = view.IxneviaApi as IxneviaAPI;
            if (owAPI == null)
            {
                return true;
            }

            using (CefListValue args = message.Arguments)
            {
                // Argument layout: index 0 is the renderer pid, 1 the window name, 2 a context id,
                // and 3 an optional window id. A message with three arguments gives an empty
                // window id.
                var processId = args.GetInt(0);
                var windowName = args.GetString(1);
                var contextId = args.GetString(2);
                var windowId = args.Count >= 4 ? args.GetString(3) : "";

                try
                {
                    // The first web app whose UID equals the API's UID is used. A null list or no
                    // match ends handling here.
                    var ext = AppCenter.Instance.ExtensionManager.GetExtensionWebApps()?.FirstOrDefault(x => x.ExtensionData.UID == owAPI.UID);
                    if (ext == null)
                        return true;

                    UIAction(owCefClient, ext, windowName, windowId, processId);
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx($"Failed to add renderer info for window {windowName} (2)", ex);
                }
            }

            return true;
        }

        private static string GetIconPath(ExtensionData extData)
        {
            try
            {
                // A null IconPath gives an empty path. A null A or B makes Path.Combine throw, and
                // the catch also returns empty.
                if (extData.Metadata.IconPath == null)
                    return string.Empty;

                return Path.Combine(extData.Metadata.IconPath?.A, extData.Metadata.IconPath?.B);
            }
            catch
            {
                return string.Empty;
            }
        }

        private void UIAction(IxneviaCefClient owCefclient, ExtensionWebApp ext, string windowName, string windowId, int processId)
        {
            Process process = null;
            try
            {
                // GetProcessById throws when no process has that id. The process then stays null
                // and is still passed to SetProcess.
                process = Process.GetProcessById(processId);
            }
            catch { }

            // The lookup and update run asynchronously through RunOnGUI. Exceptions inside are
            // logged with the app name when ExtensionData is present.
            RunOnGUI.RunGUIAsyncWithError(() =>
            {
                try
                {
                    var controlInfo = ext.GetControlBrowserInfoByWindowName(windowName, windowId);
                    if (controlInfo == null)
                        return;

                    // The pid is stamped before the remaining checks, so the control records it
                    // even when no renderer info is added.
                    controlInfo.RendererProcessId = processId;

                    if (!(controlInfo as IIxneviaApiContainer is IIxneviaApiContainer))//this should never happen
                        return;

                    var ouwApi = (controlInfo as IIxneviaApiContainer).IxneviaApi as IxneviaAPI;
                    if (ouwApi == null) return;

                    if (controlInfo.WebBrowser.Client == null)
                        return;//webbrowser was disposed

                    var wnd = ouwApi?.windows.GetApiImpl<IxneviaWindows>()?.GetCurrentWindow();
                    if (wnd == null)
                        return;

                    // This guard keeps the info to one record per window: the task info is added
                    // only while the extension reports it missing.
                    if (!ext.IsRendererInfoMissing(wnd))
                        return;

                    var extData = ext.ExtensionData;

                    // WindowId joins the window id and pid, so window "w1" in pid 4120 gives
                    // "w1_4120". DateCreated uses local time.
                    var rendererInfo = new IxneviaTaskInfo(wnd)
                    {
                        Type = IxneviaTaskInfo.RendererType.AppWindow,
                        AppName = ext.ExtensionData.Name,
                        ProcessId = processId,
                        StartUrl = controlInfo.StartUrl,
                        AppId = ouwApi.UID,
                        WindowName = windowName,
                        WindowId = $"{wnd.WindowID}_{processId}",
                        IconPath = GetIconPath(extData),
                        LogPath = ext.GetLogPath(controlInfo.WebBrowser),
                        DateCreated = DateTime.Now,
                    };
                    rendererInfo.SetProcess(process);

                    ext.AddRendererInfo(rendererInfo);
                }
                catch (Exception ex)
                {
                    if (ext.ExtensionData != null)
                        _logger.LogErrorEx($"Failed to add renderer info for window {windowName} of app {ext.ExtensionData.Name}.", ex);
                    else
                        _logger.LogErrorEx($"Failed to add renderer info for window {windowName}.", ex);
                }
            }, DispatcherPriority.Normal, false);
        }
    }
}
