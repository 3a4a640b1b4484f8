/*
 * Embeds an iframe as a child browser view that borrows its host browser's CEF host, process
 * messaging and mute state. The constructor picks a uid, builds an ExtensionIFrameControl, starts
 * ODK on the URL, and ties this view's lifetime to the host: it disposes itself when the host is
 * disposed, or when a task-info event shows its renderer pid is gone. For URLs outside the
 * ixnevia-extension scheme it also forwards the extension window host's internal window events to
 * the iframe's windows API. Dispose removes these subscriptions before disposing the control and
 * the base view.
 */
#nullable enable
using Ixnevia.Cef.Browser.Views;
using Newtonsoft.Json;
using IxneVia.Client.Core.ODKv2.Extensions;
using Ixnevia.Cef.Browser;
using System;
using System.Diagnostics;
using System.Windows;
using Xilium.CefGlue;
using Ixnevia.Extensions;
using IxneVia.BL.Interfaces;
using IxneVia.Client.Core.ODKv2;

namespace IxneVia.Client.Core.Web.CEF
{
    class ExtensionIFrameWebView : WebBrowser
    {
        private readonly IWebBrowser _hostWebBrowser;
        private readonly string _url;
        private readonly string _host;
        private readonly string _hostedFrameId;
        private readonly int _pid;
        private Process _process = null;

        public ExtensionIFrameWebView(IWebBrowser hostWebview, string url, string host, string id, int pid):base()
        {
            _hostWebBrowser = hostWebview;
            _host = host;
            _url = url;
            _hostedFrameId = id;
            _pid = pid;

            string uid = "";
            // Iframes on the ixnevia-extension scheme take the host argument as their uid and do
            // not subscribe to the host app's window events.
            if (url.StartsWith("ixnevia-extension"))
            {
                uid = host;
            }
            else
            {
                // The uid falls back to host when the host's Extension is not an IExtension or its
                // UID is null.
                uid = (hostWebview.Extension as IExtension)?.UID ?? host;
                InitExtensionIframe(hostWebview.Extension as ExtensionWebApp);
            }

            ExtensionIFrameControl control = new ExtensionIFrameControl(uid, url, this, hostWebview.Control);
            SetControl(control);
            StartUrl = url;
            _created = true;

            control.InitODK(url);

            // Dispose removes this handler, so a disposed iframe is not disposed again through the
            // host.
            _hostWebBrowser.Disposed += OnHostWebBrowserDisposed;
            RegisterToOOIP(pid);
        }

        public override bool IsHostedFrame => true;

        public override void SendProcessMessage(CefProcessId processId, CefProcessMessage message, string frameId = "")
        {
            // The frameId argument is replaced by _hostedFrameId, so every message goes through
            // the host browser and targets this hosted frame.
            _hostWebBrowser?.SendProcessMessage(processId, message, _hostedFrameId);
        }

        public override CefBrowserHost Host => _hostWebBrowser?.Host;

        public override bool SetMute(bool mute, bool discard_excluded = false)
        {
            return _hostWebBrowser.SetMute(mute, discard_excluded);
        }

        private void RegisterToOOIP(int pid)
        {
            try
            {
                // A pid of 0 means there is no renderer process to watch, so no task-info
                // subscription is made.
                if (pid == 0) return;
                ExtensionWebApp.OnExtensionTaskInfo += ExtensionWebApp_OnExtensionTaskInfo;
            }
            catch { }
        }

        public string FrameId => _hostedFrameId;

        private void InitExtensionIframe(ExtensionWebApp? extensionWebApp)
        {
            if (extensionWebApp == null) return;

            extensionWebApp.WindowHost.onInternalWindowEvent += onInternalWindowEvent;
        }

        private void onInternalWindowEvent(object? sender, InternalWindowEventArgs e)
        {
            try
            {
                var ouwApi = (_control as Web.CEF.ExtensionIFrameControl)?.Api.IxneviaApi;
                if (ouwApi == null) return;

                var windows = ouwApi?.windows?.GetApiImpl<IxneviaWindows>();
                // Events reach the page only after its windows API has registered for them.
                if (windows?.IsRegisteredToEvent != true) return;

                windows.InvokeEvent(e.Name, e.Args);
            }
            catch { }  //ignore when scripting is destroyed
        }

        private void OnHostWebBrowserDisposed(object? sender, EventArgs e)
        {
            Dispose();
        }

        private void ExtensionWebApp_OnExtensionTaskInfo(object? sender, IxneviaTaskInfo e)
        {
            try
            {
                // Each task-info event is checked against this iframe's pid. It disposes when the
                // event names that pid or that process has exited. GetProcessById throws for a pid
                // with no running process, and the catch also disposes in that case.
                if (e.ProcessId == _pid || (Process.GetProcessById(_pid)?.HasExited ?? true))
                {
                    Dispose();
                }
            }
            catch
            {
                Dispose();
            }
        }

        public override void Dispose()
        {
            ExtensionWebApp.OnExtensionTaskInfo -= ExtensionWebApp_OnExtensionTaskInfo;
            _hostWebBrowser.Disposed -= OnHostWebBrowserDisposed;

            // The window host handler was only attached for a host whose Extension is an
            // ExtensionWebApp. Removing a handler that was never added has no effect.
            if (_hostWebBrowser.Extension is ExtensionWebApp ext && ext.WindowHost != null)
            {
                ext.WindowHost.onInternalWindowEvent -= onInternalWindowEvent;
            }

            ((IDisposable)Control)?.Dispose();
            base.Dispose();
        }
    }
}
