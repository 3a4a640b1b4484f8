using System.Windows.Interop;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Controls
{
  partial class DevToolsHelper
  {
    /// <summary>
    /// The old-style developer tools: the browser's own devtools shown from a window of their own
    /// (k_DevToolsWindowWidth x k_DevToolsWindowHeight), tagged with this helper; closing that
    /// window closes the devtools (m_DevToolsWindow_Closed).
    /// </summary>
    private void OpenOldStyleDevToolsWindow()
    {
      if (DevToolsWindow == null)
      {
        DevToolsWindow = new WindowODKGeneric(k_OwDevToolsSuffix)
        {
          Title = k_OwDevToolsSuffix,
          Width = k_DevToolsWindowWidth,
          Height = k_DevToolsWindowHeight,
          Tag = this
        };
        DevToolsWindow.Closed += m_DevToolsWindow_Closed;
        DevToolsWindow.Show();
      }

      DevToolsWindow.Activate();
      _browser.ShowDevtools(_browser.WebBrowser.Host, new WindowInteropHelper(DevToolsWindow).Handle);
    }
  }
}
