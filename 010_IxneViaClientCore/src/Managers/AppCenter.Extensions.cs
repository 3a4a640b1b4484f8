using Ixnevia.Extensions;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Remote;
using IxneVia.Client.Core.Remote.Commands;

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

        /// <summary>
        /// The remote-control commands: the client's own, the video recorder's and those the apps
        /// declare.
        /// </summary>
        public Controller RemoteController { get; private set; }

        partial void createExtensionManager()
        {
            ExtensionManager = new ODKv2ExtensionManager();
            // The session's account services and the app-facing APIs reach the apps through it.
            LoginSession.Instance.SetCoreServices(ExtensionManager, null);

            RemoteController = new Controller();
            IxneviaCommands.Add(RemoteController);
            RemoteController.AddCommand(new VideoRecorderCommand());
            foreach (ExtensionData data in LoginSession.Instance.ExtensionDataManager.GetExtensions())
            {
                var commands = (data.Data as WebAppSettings)?.Remote?.Commands;
                if (commands == null)
                    continue;
                foreach (RemoteCommandData command in commands)
                    RemoteController.AddCommand(new ExtensionCommand(data.UID, command.Id, command.Description));
            }
        }
    }
}
