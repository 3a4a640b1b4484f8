using System.Windows.Threading;

namespace IxneVia.BL.Interfaces.Web
{
    /// <summary>
    /// A browser tab: the view it shows and the window that holds it.
    /// </summary>
    public interface IBrowserTab
    {
        IBrowserView Browser { get; }
        IBrowserWindow ParentWindow { get; }
        Dispatcher Dispatcher { get; }
        void Close();
    }

    /// <summary>
    /// A window holding browser tabs.
    /// </summary>
    public interface IBrowserWindow
    {
        Dispatcher Dispatcher { get; }
        double Top { get; set; }
        double Left { get; set; }
        void Close();
    }
}
