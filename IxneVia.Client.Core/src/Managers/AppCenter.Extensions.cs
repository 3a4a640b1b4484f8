using System;
using System.Linq;
using Ixnevia.Extensions;
using IxneVia.Client.BL;
using IxneVia.Client.Core.ODKv2;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The apps (extensions) part of the application center.
    /// </summary>
    public partial class AppCenter
    {
        /// <summary>
        /// Installs, launches and closes the apps (extensions).
        /// </summary>
        public ODKv2ExtensionManager ExtensionManager { get; private set; }

        /// <summary>
        /// The app service the app-facing APIs use: the extension manager.
        /// </summary>
        public IExtensionsService ExtensionsService => ExtensionManager;

        partial void createExtensionManager()
        {
            // The action the server, the store and the user's stored data ask for by its type name.
            LoginSession.Instance.ActionsManager.RegisterActionType(typeof(ServerActions.ActionLaunchExtension));
            ExtensionManager = new ODKv2ExtensionManager();
            // The session's account services and the app-facing APIs reach the apps through it.
            LoginSession.Instance.SetCoreServices(ExtensionManager, null);
            createRemoteController();
        }

        /// <summary>
        /// The apps built into the client are always on the machine: each one stands in the data
        /// manager, where the store finds it and the extension manager launches it. Added as the
        /// business layer creates its managers, before it loads and updates the apps
        /// (AddBuiltInExtension writes the app list without its lock, as the store app's entry is
        /// written in the data manager's Initialize).
        /// </summary>
        private static void addBuiltInApps()
        {
            foreach (Type type in typeof(BuiltInAppBase).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(BuiltInAppBase).IsAssignableFrom(t)))
            {
                LoginSession.Instance.ExtensionDataManager.AddBuiltInExtension((BuiltInAppBase)Activator.CreateInstance(type));
            }
        }

        /// <summary>
        /// The remote-control commands (AppCenter.Remote.cs).
        /// </summary>
        partial void createRemoteController();
    }
}
