using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Remote;
using IxneVia.Client.Core.Remote.Commands;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The remote-control part of the application center.
    /// </summary>
    public partial class AppCenter
    {
        /// <summary>
        /// The remote-control commands: the client's own, the video recorder's and those the apps
        /// declare.
        /// </summary>
        public Controller RemoteController { get; private set; }

        partial void createRemoteController()
        {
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
