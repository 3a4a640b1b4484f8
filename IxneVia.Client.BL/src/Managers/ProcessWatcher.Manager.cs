using System;
using IxneVia.Client.BL.OverlayAdapters;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>A process the client keeps the overlay out of, and what it shows for it.</summary>
    public class BlackListItem
    {
        public string ProcessName { get; set; }
        public eBlackListFlag Flags { get; set; }
    }

    /// <summary>
    /// Relays the processes the overlay engine reports: each process that starts is offered to
    /// the DecideUnknownProcess handlers, and the first that claims it (any usage but NoUsage)
    /// sets how the engine treats it; every start and quit is passed on as ProcessStateChanged.
    /// </summary>
    public class ProcessWatcher
    {
        private readonly IOverlayService m_OverlayService;

        public ProcessWatcher(IOverlayService i_OverlayService)
        {
            m_OverlayService = i_OverlayService;
            m_OverlayService.SetCallbacksForProcessManagement(OnUnknownProcess, OnProcessStateChanged);
            m_OverlayService.Model.CurrentInjectedProcessChanged += OnCurrentInjectedProcessChanged;
        }

        public event DecideUnknownProcess DecideUnknownProcess;

        public event ProcessStateChanged ProcessStateChanged;

        /// <summary>
        /// The games radar (IProcessRadar): told about each process that starts, with the usage a
        /// handler claimed for it, or None when no handler claimed it, so it can find games the
        /// client does not know.
        /// </summary>
        public IProcessRadar ProcessRadar { get; set; }

        /// <summary>Raised when the overlay engine has injected into a game.</summary>
        public event EventHandler<GameInjectEventArgs> GameInjected;

        /// <summary>Asks the engine to inject into a process that is no game, such as a voice client.</summary>
        public void InjectThirdParty(OWProcessInfo i_ProcessInfo)
        {
            m_OverlayService.SetProcessUsage(i_ProcessInfo.Name, eProcessUsageValue.Track);
        }

        private void OnCurrentInjectedProcessChanged(object sender, EventArgs e)
        {
            if (m_OverlayService.Model.CurrentInjectedProcess != null)
            {
                GameInjected?.Invoke(this, new GameInjectEventArgs());
            }
        }

        private void OnUnknownProcess(object sender, UnknwonProcessEventArgs e)
        {
            eProcessUsageValue usage = DecideUsage(e.Process);
            if (usage != eProcessUsageValue.NoUsage)
            {
                m_OverlayService.SetProcessUsage(e.Process.Name, usage);
            }
            ProcessRadar?.OnProcessDetected(e.Process, usage == eProcessUsageValue.NoUsage ? eProcessUsageValue.None : usage);
        }

        internal eProcessUsageValue DecideUsage(OWProcessInfo i_ProcessInfo)
        {
            DecideUnknownProcess deciders = DecideUnknownProcess;
            if (deciders == null)
            {
                return eProcessUsageValue.NoUsage;
            }

            foreach (DecideUnknownProcess decide in deciders.GetInvocationList())
            {
                eProcessUsageValue usage = decide(i_ProcessInfo);
                if (usage != eProcessUsageValue.NoUsage)
                {
                    return usage;
                }
            }
            return eProcessUsageValue.NoUsage;
        }

        private void OnProcessStateChanged(object sender, ProcessStateChangedEventArguments e)
        {
            ProcessStateChanged?.Invoke(e.Process, e.ProcessState);
        }
    }
}
