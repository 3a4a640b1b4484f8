/*
 * Launches the remote configurations extension in the background, ten seconds after Run is called.
 * Run returns at once, and the launch goes through the extension manager with a Startup origin. A
 * false result is logged as the app not being found, and any exception is logged instead of
 * escaping the continuation.
 */
using System.Threading.Tasks;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Extensions;

namespace IxneVia.Client.Core.Managers.Startup
{
    internal class OWRemoteConfigurationsStartup
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        private const int kDelayInMS = 10000;

        public static void Run()
        {
            Task.Delay(kDelayInMS).ContinueWith(_ =>
            {
                try
                {
                    LaunchExtension();
                }
                catch (System.Exception e)
                {
                    _logger.LogErrorEx("Failed to launch OW remote configurations app", e);
                }
            });
        }

        private static void LaunchExtension()
        {

            string appUID = RemoteConfiguration.RemoteConfiguration.kRemoteConfigurationAppId;
            LaunchAppParameters param = new LaunchAppParameters() { Origin = LaunchAppParameters.OriginCaller.Startup };
            if (!AppCenter.Instance.ExtensionManager.LaunchApp(appUID, param, true))
            {
                _logger.LogError("Couldn't find OW remote configurations app!");
                return;
            }
            _logger.LogInfo("Launching OW remote configurations app...");
        }
    }
}
