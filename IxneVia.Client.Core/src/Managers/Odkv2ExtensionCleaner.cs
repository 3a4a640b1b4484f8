using System.Threading.Tasks;
using Ixnevia.Extensions;
using IxneVia.Client.Core.ODKv2;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// Removes the user's apps when the client itself is uninstalled (-run-app-uninstalls).
    /// </summary>
    public static class Odkv2ExtensionCleaner
    {
        /// <summary>The launch parameter that tells a self-uninstalling app to show its uninstall.</summary>
        public const string kUninstallLaunchParameter = "uninstall";

        /// <summary>
        /// An app that may only remove itself is launched to show its own uninstall window, where
        /// the user approves its removal (the app then asks for it through approveUninstall); any
        /// other app is removed at once, its errors only logged when silent. Runs on the GUI thread.
        /// </summary>
        public static Task RunAppUninstallWindow(Extension i_Extension, bool i_Silent, bool i_SelfUninstall)
        {
            if (i_Extension == null)
            {
                return Task.CompletedTask;
            }

            if (i_SelfUninstall)
            {
                i_Extension.Launch(LaunchAppParameters.OriginCaller.CommandLine, kUninstallLaunchParameter, i_Silent);
            }
            else
            {
                AppCenter.Instance.ExtensionManager.UninstallExtensionByUid(i_Extension.UID, skipError: i_Silent);
            }
            return Task.CompletedTask;
        }
    }
}
