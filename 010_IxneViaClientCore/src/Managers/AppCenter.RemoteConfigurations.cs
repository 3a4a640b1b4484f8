using IxneVia.Client.Core.Managers.Startup;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The remote configurations part of the application center.
    /// </summary>
    public partial class AppCenter
    {
        partial void startRemoteConfigurations()
        {
            OWRemoteConfigurationsStartup.Run();
        }
    }
}
