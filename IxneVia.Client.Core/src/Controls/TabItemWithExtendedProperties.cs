using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// A TabItem that the browser window's tabs use and that the task manager looks up by type (see
    /// BrowserRenderers); its content is the tab's UserControlBrowserPage.
    /// </summary>
    public class TabItemWithExtendedProperties : TabItem
    {
    }
}
