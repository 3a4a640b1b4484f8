using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using ODKv2API;

namespace IxneVia.Client.Core.ODKv2.Games
{
    public class RunningGameInfoChangedEventArgs : EventArgs
    {
        public RunningGameInfoChangedEventArgs(GameInfoChangeReason i_Reason, IxneviaGameInfoChangeData i_Data)
        {
            Reason = i_Reason;
            Data = i_Data;
        }

        public GameInfoChangeReason Reason { get; }
        public IxneviaGameInfoChangeData Data { get; }
    }

    /// <summary>
    /// The running games as the apps see them: the game being played (one the overlay supports),
    /// the last one that runs without overlay support, and all of them. Follows the games manager.
    /// </summary>
    public class RunningGameInfoTracker
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private static readonly Lazy<RunningGameInfoTracker> s_Instance = new Lazy<RunningGameInfoTracker>(() => new RunningGameInfoTracker(LoginSession.Instance.GamesManager));

        private readonly object m_Sync = new object();
        private readonly Dictionary<int, IxneviaGameInfo> m_Running = new Dictionary<int, IxneviaGameInfo>();

        public static RunningGameInfoTracker Instance => s_Instance.Value;

        internal RunningGameInfoTracker(IGamesManagerService i_GamesManager)
        {
            if (i_GamesManager == null)
                return;
            i_GamesManager.GameExecuted += OnGameExecuted;
            i_GamesManager.AnyGameTerminated += OnGameTerminated;
        }

        /// <summary>
        /// Raised when the game being played starts or ends.
        /// </summary>
        public event EventHandler<RunningGameInfoChangedEventArgs> RunningGameInfoChanged;

        /// <summary>
        /// Raised when any game starts or ends, supported by the overlay or not.
        /// </summary>
        public event EventHandler<RunningGameInfoChangedEventArgs> AnyGameRunningInfoChanged;

        public IxneviaGameInfo RunningGameInfo { get; private set; }

        public IxneviaGameInfo UnsupportedrunnigGameInfo { get; private set; }

        public IEnumerable<IGameInfo> AllRunningGameInfos
        {
            get
            {
                lock (m_Sync)
                    return m_Running.Values.Cast<IGameInfo>().ToList();
            }
        }

        private void OnGameExecuted(GameInfo i_Game)
        {
            if (i_Game == null)
                return;

            IxneviaGameInfo info = IxneviaGameInfo.Create(i_Game);
            info.isRunning = true;
            lock (m_Sync)
            {
                m_Running[i_Game.ID] = info;
                if (i_Game.OverlaySupported)
                    RunningGameInfo = info;
                else
                    UnsupportedrunnigGameInfo = info;
            }

            Raise(i_Game.OverlaySupported, GameInfoChangeReason.ValidExecute, new IxneviaGameInfoChangeData
            {
                gameInfo = info,
                runningChanged = true,
                gameChanged = true,
                reason = new[] { GameInfoChangeReason.ValidExecute },
            });
        }

        private void OnGameTerminated(GameInfo i_Game)
        {
            if (i_Game == null)
                return;

            IxneviaGameInfo info;
            bool wasPlayed;
            lock (m_Sync)
            {
                if (!m_Running.TryGetValue(i_Game.ID, out info))
                    return;
                m_Running.Remove(i_Game.ID);
                wasPlayed = RunningGameInfo == info;
                if (wasPlayed)
                    RunningGameInfo = null;
                if (UnsupportedrunnigGameInfo == info)
                    UnsupportedrunnigGameInfo = null;
            }

            info.isRunning = false;
            info.terminationUnixEpochTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Raise(wasPlayed, GameInfoChangeReason.Terminated, new IxneviaGameInfoChangeData
            {
                gameInfo = info,
                runningChanged = true,
                reason = new[] { GameInfoChangeReason.Terminated, GameInfoChangeReason.exited },
            });
        }

        private void Raise(bool i_IsPlayedGame, GameInfoChangeReason i_Reason, IxneviaGameInfoChangeData i_Data)
        {
            var args = new RunningGameInfoChangedEventArgs(i_Reason, i_Data);
            try
            {
                if (i_IsPlayedGame)
                    RunningGameInfoChanged?.Invoke(this, args);
                AnyGameRunningInfoChanged?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("running game info listener failed", ex);
            }
        }
    }
}
