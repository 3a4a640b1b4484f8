using IxneVia.Client.Core.UserControls;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Controls
{
  partial class DevToolsHelper
  {
    /// <summary>
    /// Shows the developer tools front end of the browser (FullDevToolsUrl) in a window of its own,
    /// one per helper: a later call brings the open one to the front. The window is tagged with
    /// this helper, which closes it on Dispose; closing it closes the browser's dev tools.
    /// </summary>
    private void OpenOldStyleDevToolsWindow()
    {
      if (DevToolsWindow != null)
      {
        DevToolsWindow.Activate();
        return;
      }

      if (string.IsNullOrEmpty(_devToolsUrl))
      {
        return;
      }

      var content = new UserControlBrowserWithPreloader();
      content.Browser.StartUrl = FullDevToolsUrl;

      DevToolsWindow = new WindowODKGeneric(k_OwDevToolsSuffix)
      {
        Title = k_OwDevToolsSuffix,
        Width = k_DevToolsWindowWidth,
        Height = k_DevToolsWindowHeight,
        Tag = this,
        RootContent = content
      };
      DevToolsWindow.Closed += m_DevToolsWindow_Closed;
      DevToolsWindow.Show();
    }
  }
}
