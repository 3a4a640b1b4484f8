/*
 * Contract that scores a process from its info, the radar config and a logger, and returns an
 * integer score.
 */
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.RemoteConfiguration;

namespace IxneVia.Client.Core.Managers.GamesRadar.Handlers
{
    internal interface IGamesRadarProcessHandler
    {
        int ScoreProcess(OWProcessInfo info, GamesRadarConfig config, ILogger logger);
    }
}
