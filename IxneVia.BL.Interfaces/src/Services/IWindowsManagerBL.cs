/*
 * Opens an authentication window from event arguments and closes one by window ID.
 */
using IxneVia.BL.Interfaces.EventArgs;

namespace IxneVia.BL.Interfaces.Services
{
    public interface IWindowsManagerBL
    {
        void OpenAuthWindow(OpenBrowserWindowEventArgs args);
        void CloseAuthWindow(string windowId);
    }
}
