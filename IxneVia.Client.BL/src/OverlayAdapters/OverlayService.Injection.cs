using System;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public partial class OverlayService
    {
        /// <summary>
        /// What the service learned about one injected game process, read when the game quits to
        /// tell a failed injection from a normal exit.
        /// </summary>
        internal sealed class GameInjectionTracker
        {
            public uint ProcessId { get; set; }
            public IntPtr InjectedProcessHandle { get; set; }
            public TimingToken InjectionTime { get; set; }
            public TimingToken? FirstFrameTimeForInjectionIssues { get; set; }
            public bool HadFirstFrame => FirstFrameTimeForInjectionIssues != null;
            public bool OverlayConnected { get; set; }
            public uint ExitCode { get; set; }
        }

        private GameInjectionTracker m_InjectionTracker;

        /// <summary>The engine's events about the injected game.</summary>
        partial void onInjectionEvent(string eventName, JObject args)
        {
            switch (eventName)
            {
                case "injected":
                    OnGameInjected(args["process"]?.ToObject<OWServerCLIWrapper.ProcessInfo>());
                    break;
                case "first_frame":
                    OnGameFirstFrame();
                    break;
                case "process_quit":
                    OnGameQuit(args["process"]?.ToObject<OWServerCLIWrapper.ProcessInfo>(),
                        args["state_info"]?.ToObject<OWServerCLIWrapper.eProcessStateChangeInfo>() ?? OWServerCLIWrapper.eProcessStateChangeInfo.e_None,
                        LoginSession.Instance.GamesManager?.GetCurrentlyPlayedGame(),
                        (int?)args["frame_count"] ?? 0);
                    break;
            }
        }

        /// <summary>Starts tracking a game the engine injected into.</summary>
        internal void OnGameInjected(OWServerCLIWrapper.ProcessInfo process)
        {
            if (process == null)
            {
                return;
            }
            m_InjectionTracker = new GameInjectionTracker
            {
                ProcessId = process.ProcessID,
                InjectedProcessHandle = new IntPtr(process.WindowHandle),
                InjectionTime = LoginSession.Instance.TimingManager.CurrentTime,
            };
            Model.SetOverlyProcessInfo(process.ProcessName, process.ProcessID);
        }

        /// <summary>Notes the first frame the injected game drew.</summary>
        internal void OnGameFirstFrame()
        {
            if (m_InjectionTracker != null && m_InjectionTracker.FirstFrameTimeForInjectionIssues == null)
            {
                m_InjectionTracker.FirstFrameTimeForInjectionIssues = LoginSession.Instance.TimingManager.CurrentTime;
                Model.HadFirstFrame = true;
            }
        }

        /// <summary>Reports a failed injection, if it was one, once the injected game quit.</summary>
        internal void OnGameQuit(OWServerCLIWrapper.ProcessInfo process, OWServerCLIWrapper.eProcessStateChangeInfo stateInfo, GameInfo gameInfo, int frameCount)
        {
            var tracker = m_InjectionTracker;
            if (tracker == null || process == null || tracker.ProcessId != process.ProcessID)
            {
                return;
            }
            m_InjectionTracker = null;
            GameNotInjectedReporter.HandleGameQuit(process, stateInfo, tracker, gameInfo, Model.RenderingEngine, frameCount, Model);
            Model.CurrentInjectedProcess = null;
        }
    }
}
