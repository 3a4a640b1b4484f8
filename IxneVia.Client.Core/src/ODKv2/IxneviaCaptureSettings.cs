/*
 * Exposes the settings manager's capture-folder-changed notification to a browser-side API
 * registered under the name "capture". The handler is attached to the settings manager only when a
 * page adds a listener for onCaptureFolderChanged, and each change is then forwarded to the page
 * through the base InvokeEvent. Dispose detaches the handler.
 */
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Windows;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using Ixnevia.ODK.Common.ODKv2API;
using Newtonsoft.Json;
using System;
using System.Windows;
using Ixnevia.Cef;

namespace IxneVia.Client.Core.ODKv2
{
    public class IxneviaCaptureSettings : ODKv2APILocalHelper, IIxneviaCaptureSettings
    {
        static ILogger _logger = LogHelper.GetLogger();

        protected override string Name
        {
            get
            {
                return "capture";
            }
        }

        /// <inheritdoc />
        public event System.Action<CaptureFolderChangedArgs> onCaptureFolderChanged;

        public IxneviaCaptureSettings(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent) : base(browserView, extension, parent)
        {
        }

        #region IDisposable and EventListenerAddedEvents implementation
        public override void Dispose()
        {
            // Detaching keeps the settings manager from holding on to this object after disposal;
            // it has no effect if no listener was ever added.
            LoginSession.Instance.SettingsManager.CaptureFolderChanged -= this.OnCaptureFolderChanged;

            base.Dispose();
        }

        protected override void OnEventListenerAdded(string eventName)
        {
            if (eventName == nameof(onCaptureFolderChanged)) {
                // Removing before adding means repeated listener registrations leave exactly one
                // handler attached, so each change is forwarded once.
                LoginSession.Instance.SettingsManager.CaptureFolderChanged -= this.OnCaptureFolderChanged;
                LoginSession.Instance.SettingsManager.CaptureFolderChanged += this.OnCaptureFolderChanged;
            }

            base.OnEventListenerAdded(eventName);
        }
        #endregion

        private void OnCaptureFolderChanged(CaptureFolderChangedArgs args)
        {
            // This string must match the name checked in OnEventListenerAdded, which is
            // nameof(onCaptureFolderChanged).
            base.InvokeEvent("onCaptureFolderChanged", args); ;
        }
    }
}
