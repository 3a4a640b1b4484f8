/*
 * Decides, from a remotely fetched JSON list, whether overlay injection is allowed for a game id
 * and client version, and whether a game is forced into oopo. A timer first fires after 10 ms, and
 * CheckForUpdate then makes it repeat every UpdateIntervalMS. Each tick parses fresh JSON into two
 * dictionaries keyed by game id and swaps them in whole. The query methods read these dictionaries
 * and treat a list that is not yet loaded, or a game that is not listed, as unrestricted. A
 * command-line switch instead disables overlay for every game, with an optional minimum client
 * version at which it is allowed again.
 */
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.BL.Interfaces.OWCommandLine;
using IxneVia.BL.Interfaces.Services.Games;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace IxneVia.Client.BL.Managers.Games.Overlay
{
    /// <summary>
    /// minVersion is the lowest client version at which injection is allowed again; an empty value
    /// blocks every version.
    /// </summary>
    internal class DisableOverlayGame
    {
        public int id { get; set; }
        public string minVersion { get; set; }
    }

    /// <summary>
    /// Forced oopo applies only inside the inclusive range minVersion to maxVersion, and either
    /// bound may be empty.
    /// </summary>
    internal class ForceOOPOGame : DisableOverlayGame
    {
        public string maxVersion { get; set; }
    }

    internal class DisableGamesJson
    {
        public List<DisableOverlayGame> games { get; set; }
        public List<ForceOOPOGame> oopo { get; set; }
    }

    public class RemoteInjectionDecisionService : IRemoteInjectionDecisionService
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        private readonly OverlayDisabledGamesDataFile _dataFile;
        private readonly Timer _updateTimer;
        /// <summary>
        /// 600000 ms is ten minutes.
        /// </summary>
        private int _interval = 600000;
        private readonly bool _disableOverlayForAllGames;
        private readonly string _disableOverlayForAllGamesMinVersion;

        /// <summary>
        /// Stays null until the first parse. Queries read null as "nothing disabled", and
        /// CheckForUpdate uses null to force the first load.
        /// </summary>
        private Dictionary<int, DisableOverlayGame> _disbaledOverlayGames = null;
        private Dictionary<int, ForceOOPOGame> _oopoGames = null;

        public RemoteInjectionDecisionService(ISettingsPageCache settingCache)
        {
            // The short 10 ms first delay makes the initial check run almost at once;
            // CheckForUpdate replaces this interval on its first tick.
            _updateTimer = new Timer(10);
            _dataFile = new OverlayDisabledGamesDataFile(settingCache);
            InitTimer();

            _disableOverlayForAllGames = IxneviaCommandLine.ForCurrentProcess?.DisableOverlayForAllGames ?? false;
            _disableOverlayForAllGamesMinVersion = IxneviaCommandLine.ForCurrentProcess?.DisableOverlayMinVersion;
            if (_disableOverlayForAllGames)
                _logger.LogWarning($"Disable overlay for all games is on! (min version {_disableOverlayForAllGamesMinVersion})");
        }

        public int UpdateIntervalMS
        {
            get
            {
                return _interval;
            }
            set
            {
                // Returning early on an equal value avoids touching the timer, because assigning
                // Interval restarts its countdown.
                if (_interval == value)
                    return;

                _interval = value;
                _updateTimer.Interval = value;
            }
        }

        public bool IsForceOOPO(int gameId, Version clientVersion = null)
        {
            try
            {
                if (_oopoGames == null)
                    return false;

                if (!_oopoGames.TryGetValue(gameId, out var game) || game == null)
                    return false;

                // With no client version the bounds are skipped, so any listed game is forced. For
                // example, with min 2.0 and max 3.0, client 2.5 gives true and client 3.1 gives
                // false.
                if (clientVersion != null)
                {
                    // A malformed version string makes the Version constructor throw; the catch
                    // below then returns false.
                    if (!string.IsNullOrEmpty(game.minVersion) && (clientVersion < new Version(game.minVersion)))
                            return false;
                    
                    if (!string.IsNullOrEmpty(game.maxVersion) && (clientVersion > new Version(game.maxVersion)))
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"Testing remote oopo enablement error", ex);
            }

            return false;
        }

        public bool AllowGameOverlayInjection(int gameId, Version clientVersion = null)
        {
            string enabledMinVersion = null;
            return AllowGameOverlayInjection(gameId, clientVersion, ref enabledMinVersion);
        }

        /// <summary>
        /// enabledMinVersion receives the entry's minVersion when it has one, and null otherwise.
        /// </summary>
        public bool AllowGameOverlayInjection(int gameId, Version clientVersion, ref string enabledMinVersion)
        {
            var result = true;
            enabledMinVersion = null;
            try
            {
                DisableOverlayGame game = null;
                if (!_disableOverlayForAllGames)
                {
                    if (_disbaledOverlayGames == null)
                        return true;

                    if (!_disbaledOverlayGames.TryGetValue(gameId, out game) || game == null)
                        return true;
                }
                else
                {
                    // In all-games mode the remote list is ignored, and a synthetic entry routes
                    // every game through the same version check.
                    game = new DisableOverlayGame()
                    {
                        id = gameId,
                        minVersion = _disableOverlayForAllGamesMinVersion,
                    };
                }

                return IsAllowByIxneviaVersion(game, clientVersion, ref enabledMinVersion);
                
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"Testing remote overlay enablement error", ex);
            }
            // Only reached after an exception, for example a malformed version, so errors allow
            // injection.
            return result;
        }

        private void InitTimer()
        {
            // AutoReset is false so the first 10 ms tick fires once. CheckForUpdate then switches
            // to repeating at the configured interval.
            _updateTimer.AutoReset = false;
            _updateTimer.Elapsed += CheckForUpdate;
            _updateTimer.Start();
        }
        
        private bool IsAllowByIxneviaVersion(DisableOverlayGame disabledGame, Version clientVersion, ref string enabledMinVersion)
        {
            var hasMinIxneviaVesion = !string.IsNullOrEmpty(disabledGame.minVersion);
            if (hasMinIxneviaVesion)
                enabledMinVersion = disabledGame.minVersion;
            
            // A missing minVersion blocks every version, and a null client version is also
            // blocked. For example, with min "5.1", client 5.0 is blocked and 5.1 is allowed.
            if (!hasMinIxneviaVesion || clientVersion == null)
                return false;

            var gameDisabledOwVersion = new Version(disabledGame.minVersion);
            return clientVersion >= gameDisabledOwVersion;
        }

        private void CheckForUpdate(object sender, ElapsedEventArgs e)
        {
            try
            {
                _updateTimer.Interval = UpdateIntervalMS;
                _updateTimer.AutoReset = true;
                // Skips only when nothing changed and data is already loaded, so the first tick
                // always fetches.
                if (!_dataFile.HasUpdate() && _disbaledOverlayGames != null)
                     return;

                var lasestJson = _dataFile.GetLatest();
                if (lasestJson == null)
                    return;

                ParseData(lasestJson);
                // Reached only after a non-null result has been passed to ParseData.
                _dataFile.ReleaseCache();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"check for remote disable games update error", ex);
            }
        }

        private void ParseData(string laststJson)
        {
            
            try
            {
                var jData = JsonUtils.Deserialize<DisableGamesJson>(laststJson);
                
                // The dictionaries are built separately and assigned whole, so readers never see
                // one half filled.
                var disableGames = new Dictionary<int, DisableOverlayGame>();
                jData?.games?.ForEach(g =>
                {
                    try
                    {
                        // The indexer makes a duplicate id keep its last entry instead of
                        // throwing.
                        disableGames[g.id] = g;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarningEx($"error adding disabled overlay game '{g.id}'", ex);
                    }
                });
                // Null JSON or a missing "games" array yields an empty dictionary, which means
                // nothing is disabled.
                _disbaledOverlayGames = disableGames;

                // The logged ids come from the raw list and may repeat, while the count is after
                // duplicates collapse.
                var ids = jData?.games?.Select(g => g.id).ToArray();
                var strIds = (ids != null && ids.Count() > 0) ? string.Join(",", ids) : "";
                _logger.LogInfo($"update disabled games ({disableGames.Count}) [{strIds}] ");

                var oopoGames = new Dictionary<int, ForceOOPOGame>();
                jData?.oopo?.ForEach(g =>
                {
                    try
                    {
                        oopoGames[g.id] = g;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarningEx($"error adding oopo game '{g.id}'", ex);
                    }
                });
                _oopoGames = oopoGames;
                ids = jData?.oopo?.Select(g => g.id).ToArray();
                strIds = (ids != null && ids.Count() > 0) ? string.Join(",", ids) : "";
                _logger.LogInfo($"update oopo games ({oopoGames.Count}) [{strIds}] ");
            }
            catch (Exception ex)
            {
                // If deserialization fails, both previous dictionaries stay in place.
                _logger.LogErrorEx($"fail to parse disable games json", ex);
            }
        }
    }
}
