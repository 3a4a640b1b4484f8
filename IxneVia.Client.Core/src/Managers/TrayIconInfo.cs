/*
 * Struct that pairs a taskbar edge with a System.Drawing rectangle for the tray icon.
 */
using IxneVia.Client.Core.Utils.TrayIconHelpers.Taskbar;
using System.Drawing;

namespace IxneVia.Client.Core.Managers
{
    public struct TrayIconInfo
    {
        public TaskbarEdge TaskbarEdge;
        public Rectangle Rectangle;
    }
}
