using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// A tab control whose tabs hold browsers. UIHelper's teardown leaves its template in place.
    /// </summary>
    public class TabbedBrowser : TabControl
    {
    }
}
