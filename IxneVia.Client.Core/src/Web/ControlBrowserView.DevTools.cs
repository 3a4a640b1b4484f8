using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Controls
{
    public partial class ControlBrowserView
    {
        /// <summary>
        /// The developer tools window opened from a browser control, while it is open.
        /// </summary>
        public static WindowODKGeneric DevToolsWindow { get; set; }
    }
}
