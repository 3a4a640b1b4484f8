using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>The session's relay of the processes the overlay engine reports.</summary>
    public partial class LoginSession
    {
        public ProcessWatcher ProcessManager { get; private set; }

        partial void CreateProcessManager()
        {
            ProcessManager = new ProcessWatcher(OverlayService);
            ProcessManager.ProcessStateChanged += GamesManager.OnProcessStateChanged;
        }
    }
}
