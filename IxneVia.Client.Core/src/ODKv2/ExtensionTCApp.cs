/*
 * Runs a touch-control settings extension as one WPF window per game class. DoLaunch looks for the
 * window among Application.Current.Windows using an ID built from GameClassID, creates and
 * initializes one only if none is found, then opens it. IsRunning and IsVisible repeat that lookup
 * on each call instead of keeping a field.
 */
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Managers;
using System.Windows;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ODKv2
{
    internal class ExtensionTCApp : Extension
    {
        #region C'Tor

        public ExtensionTCApp(ExtensionData i_ExtensionData)
            : base(i_ExtensionData)
        {

        }

        #endregion C'Tor

        #region Private Methods

        protected override void DoLaunch(object i_Parameter, bool silent = true)
        {
            WindowTouchControlSettings window = getTCAppWindow();

            if (window == null)
            {
                window = new WindowTouchControlSettings(this);
                // Initialization happens only for a newly created window; an existing window is
                // reopened as it is.
                CommonWindowsManager.InitializeWindow(window);
            }

            WindowsManager.OpenWindow(window);
        }

        private WindowTouchControlSettings getTCAppWindow()
        {
            TouchControlSettings app = (TouchControlSettings)ExtensionData.Data;
            // For example, a GameClassID of 42 gives "TCSettingsApp_42", so extensions with the
            // same game class find and share one window.
            string windowID = "TCSettingsApp_" + app.GameClassID;
            WindowTouchControlSettings tcWindow = (WindowTouchControlSettings)CommonWindowsManager.GetExistingWindowInstance(typeof(WindowTouchControlSettings), Application.Current.Windows, windowID);

            return tcWindow;
        }

        #endregion Private Methods

        #region Overrides

        internal override bool IsVisible
        {
            get
            {
                WindowTouchControlSettings tcWindow = getTCAppWindow();

                return tcWindow != null && tcWindow.IsVisible;
            }
        }

        public override bool IsRunning
        {
            get
            {
                WindowTouchControlSettings tcWindow = getTCAppWindow();

                return tcWindow != null;
            }
        }

        /// <summary>
        /// Show, Hide and Close leave the window untouched; it is opened through DoLaunch.
        /// </summary>
        internal override void Show()
        {
            //NO OP
        }

        internal override void Hide()
        {
            //NO OP
        }

        public override void Close()
        {
            //NO OP
        }
        #endregion
    }
}
