/*
 * Lets a browser window report its screen, toggle a DPI fix for monitor changes, and raise
 * monitor-property-changed events.
 */
using System.Windows.Forms;
using Ixnevia.Cef.Browser.Views.Controls;

namespace Ixnevia.Cef.Browser.Views
{
    public interface IWebBrowserWindow
    {
        Screen GetScreen();

        bool ApplyMonitorChangedDPIFix { get; set; }

        event System.EventHandler<MonitorPropertyChangedEventsArgs> MonitorPropertyChanged;
    }
}
