using System.Runtime.CompilerServices;
using IxneVia.Client.BL;
using IxneVia.Client.Core.HardwareMonitor;
using IxneVia.Client.Core.Managers.Hotkeys;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The built-in apps join the business layer once it has created its managers. The parts
    /// that start with the business layer wait for its DoneBLInitialize (or
    /// FailedBLInitialize), so the start registers them before it initialises the business layer:
    /// the application center first, whose services the others take, then the performance monitor
    /// and the overlay's hotkeys (HotkeysOverlayService registers itself when its class is set up).
    /// </summary>
    public partial class AppCenter
    {
        public static void FollowBusinessLayerStart()
        {
            LoginSession.Instance.LoginSessionInitialized += (sender, e) => addBuiltInApps();
            LoginSession.Instance.DoneBLInitialize += (sender, e) => Create();
            HardwareMonitorManager.Instance.Initialize();
            RuntimeHelpers.RunClassConstructor(typeof(HotkeysOverlayService).TypeHandle);
        }
    }
}
