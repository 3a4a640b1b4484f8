/*
 * Scores newly detected processes to spot likely games and reports each hit as an analytics
 * counter. OnProcessDetected filters by usage and renderer, reads the radar config on the calling
 * thread and hands the rest to a thread-pool task. There, every handler in _handlers adds its
 * score to a total. A total of at least config.MinimumScore sends the file name and Name to the
 * analytics service. Errors are caught at each stage, so a failure drops only that process.
 */
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers.GamesRadar.Handlers;
using IxneVia.Client.Core.RemoteConfiguration;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using System.Threading.Tasks;
using System;

namespace IxneVia.Client.Core.Managers.GamesRadar
{
    /// <summary>
    /// Implements the game radar. 
    /// </summary>
    internal class GamesRadar : IProcessRadar
    {
        private static ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Only processes with usage None or InjectionWillNotWorkProcessFilterd go on; any other
        /// usage value returns here without scoring.
        /// </summary>
        public void OnProcessDetected(OWProcessInfo info, eProcessUsageValue usage)
        {
            if (usage != eProcessUsageValue.None &&
                usage != eProcessUsageValue.InjectionWillNotWorkProcessFilterd)
                return;

            // Processes with no known renderer are dropped before any config read or task is
            // started.
            if (info.Renderers == eProcessRenderer.Unknown)
            {
                if (LogHelper.LogVerboseEnabled)
                    _logger.LogVerboseFormat("Skip unknown process detection |{0}|, no renderer.", info.Name);
                return;
            }

            // A throw from reading the config or queuing the task is swallowed here, so that
            // process is simply not scored.
            try
            {
                // The config is read once here and passed down, so every handler for this process
                // scores against the same config object.
                var config = RemoteConfiguration.RemoteConfiguration.GamesRadarConfig();
                // Scoring runs on the thread pool so the detection callback returns at once;
                // several processes may be scored at the same time against the shared handler
                // list.
                Task.Run(() =>
                           {
                               DetectProcessSafe(info, config);
                           });
            }
            catch {}
        }

        /// <summary>
        /// Wraps DetectProcess so an exception inside the background task is logged as a warning
        /// with the process name and id instead of being lost.
        /// </summary>
        private void DetectProcessSafe(OWProcessInfo info, GamesRadarConfig config)
        {
            try
            {
                DetectProcess(info, config);
            }
            catch (Exception e)
            {
                _logger.LogWarningEx($"Process game |{info.Name} - {info.ID}| detection error", e);
            }
        }

        private void DetectProcess(OWProcessInfo info, GamesRadarConfig config)
        {
            if (config == null)
                return;
            
            // The blacklist is matched against the exact FileName, not against the path held in
            // Name.
            if (config.BlackList != null && config.BlackList.Contains(info.FileName))
                return;

            // Each handler in the list returns 0 or 1, so the total runs from 0 to 5. Example:
            // with MinimumScore 2, a process under a Steam library (1) whose file ends in
            // -Win64-Shipping.exe (1) scores 2 and is reported.
            var matchesCount = 0;
            _handlers.ForEach(x =>
                              {
                                  try
                                  {
                                      matchesCount += x.ScoreProcess(info, config, _logger);
                                  }
                                  catch (Exception e)
                                  {
                                      // A throwing handler adds nothing, and the remaining
                                      // handlers still run.
                                      if (_logger.LogVerboseEnabled)
                                          _logger.LogVerboseFormatEx(e, "Error scoring game radar process: ", info.Name);
                                  }
                              });

            // A MinimumScore of 0 or less reports every process that passes the earlier filters.
            if (matchesCount >= config.MinimumScore)
            {
                ReportPossibleGameProcess(info);
            }
        }

        private void ReportPossibleGameProcess(OWProcessInfo info)
        {
            if (_logger.LogVerboseEnabled) 
                _logger.LogVerboseFormat("Report game process detected: {0} (pid:{1})", info.FileName, info.ID);

            // The count value is 0; the file name goes under "file", and info.Name, the string the
            // Steam-folder handler searches for library paths, goes under "folder".
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.GamesRadar_ProcessDetected,
                0,
                new Dictionary<string, string>
                {
                    {
                        "file",
                        info.FileName
                    },
                    {
                        "folder",
                        info.Name
                    }
                });


        }

        /// <summary>
        /// Created once per radar and shared by all background detections, so handler state such as
        /// the Steam folder cache lives as long as the radar.
        /// </summary>
        private List<IGamesRadarProcessHandler> _handlers = new List<IGamesRadarProcessHandler>
                                                            {
                                                                new LauncherHandler(),
                                                                new KnownMoudlesHandler(),
                                                                new GameEngineHandler(),
                                                                new CheatenginsHandler(),
                                                                new SteamFolderHandler()
                                                            };
    }
}
