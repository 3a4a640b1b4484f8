using System;
using System.Windows;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.Core.Windows.Dock;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The dock part of the application center: the dock is the client's first window.
    /// </summary>
    public partial class AppCenter
    {
        partial void showFirstWindow()
        {
            fillDock();
            StartShowDock();
        }

        /// <summary>
        /// Puts a button for each installed app in the dock (AppCenter.DockApps.cs).
        /// </summary>
        partial void fillDock();

        /// <summary>
        /// Creates the dock when it does not exist and shows it; with i_Activate it is also
        /// brought to the front.
        /// </summary>
        public WindowDock StartShowDock(bool i_Activate = false)
        {
            WindowDock dock = WindowsManager.Instance.GetWindowInstance<WindowDock>();
            if (Application.Current.MainWindow == null || !Application.Current.MainWindow.IsLoaded)
            {
                Application.Current.MainWindow = dock;
            }

            dock.ShowDock();
            if (i_Activate)
            {
                WindowsManager.ShowAndActivateWindow(dock);
            }

            if (SimulateCrashOnStartup)
            {
                SimulateCrashOnStartup = false;
                throw new InvalidOperationException("Simulated crash on startup");
            }

            return dock;
        }

        /// <summary>
        /// Shows the dock with the intro played from the given point (the store's button); the
        /// callback runs when the intro ends.
        /// </summary>
        public void StartShowDockWithStoreIntro(Point i_Location, Action i_Callback)
        {
            IIntroducibleDock dock = StartShowDock();
            dock.ShowUndockedIntro(i_Location, i_Callback);
        }

        /// <summary>
        /// Opens the TeamSpeak launcher window, which installs TeamSpeak when it is missing.
        /// </summary>
        public void InstallAndOrShowTeamSpeak()
        {
            WindowsManager.Instance.ShowTeamSpeakWindow();
        }
    }
}
