using IxneVia.Client.BL;
using IxneVia.Client.Core.Managers.Startup;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The remote configurations part of the application center, and the games radar that
    /// reads them.
    /// </summary>
    public partial class AppCenter
    {
        partial void startRemoteConfigurations()
        {
            OWRemoteConfigurationsStartup.Run();
            LoginSession.Instance.ProcessManager.ProcessRadar = new GamesRadar.GamesRadar();
        }
    }
}
