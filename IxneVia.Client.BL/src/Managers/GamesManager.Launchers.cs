using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>The game launchers that run now (launcher entries of the game list).</summary>
    public partial class GamesManager
    {
        private readonly List<LauncherInfo> m_RunningLaunchers = new List<LauncherInfo>();

        public event Action<LauncherInfo> LauncherExecuted;

        public event Action<LauncherInfo> LauncherTerminated;

        public bool HasRunningLanchers
        {
            get
            {
                lock (m_Lock)
                {
                    return m_RunningLaunchers.Count > 0;
                }
            }
        }

        public List<LauncherInfo> GetRunningLaunchers()
        {
            lock (m_Lock)
            {
                return m_RunningLaunchers.ToList();
            }
        }

        /// <summary>The running launcher of that process id, or null.</summary>
        public LauncherInfo GetLauncher(uint processId)
        {
            lock (m_Lock)
            {
                return m_RunningLaunchers.FirstOrDefault(l => l.processId == processId);
            }
        }

        /// <summary>Called by the process watcher when a launcher's process starts.</summary>
        internal void OnLauncherStarted(uint processId, GameInfo launcher)
        {
            LauncherInfo info = new LauncherInfo(processId, launcher);
            lock (m_Lock)
            {
                m_RunningLaunchers.Add(info);
            }
            LauncherExecuted?.Invoke(info);
        }

        /// <summary>Called by the process watcher when a launcher's process ends.</summary>
        internal void OnLauncherTerminated(uint processId)
        {
            LauncherInfo info;
            lock (m_Lock)
            {
                info = m_RunningLaunchers.FirstOrDefault(l => l.processId == processId);
                m_RunningLaunchers.Remove(info);
            }
            if (info != null)
            {
                LauncherTerminated?.Invoke(info);
            }
        }
    }
}
