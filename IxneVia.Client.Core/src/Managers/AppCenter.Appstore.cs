using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Managers
{
    public partial class AppCenter
    {
        /// <summary>
        /// Shows the dock and opens the app store (the marketplace window); i_Origin says what
        /// asked for it.
        /// </summary>
        public void LaunchIxneviaDockAndAppstore(string i_Origin)
        {
            s_Logger.LogInfo("Launching dock and app store from " + i_Origin);
            StartShowDock(true);
            WindowsManager.Instance.OpenWindow<WindowMarketplace>();
        }
    }
}
