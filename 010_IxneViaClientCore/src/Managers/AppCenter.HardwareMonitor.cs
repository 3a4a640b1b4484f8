using IxneVia.Client.Core.HardwareMonitor;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The performance monitor part of the application center.
    /// </summary>
    public partial class AppCenter
    {
        partial void startHardwareMonitor()
        {
            HardwareMonitorManager.Instance.Initialize();
        }
    }
}
