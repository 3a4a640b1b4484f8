/*
 * Contract for a store browser window. It offers a dispatcher and native handle, geometry, opacity
 * and visibility, show, hide and close, drag and resize, browser focus, window state and access to
 * its store API.
 */
using Ixnevia.Cef.Browser.Views;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Kernel32;
using System;
using System.Windows.Threading;

namespace IxneVia.Client.Core.ODKv2.Store
{
    public interface IStoreWindow :
        IWebBrowserControlContainer,
        IBrowserViewContainer
    {
        Dispatcher Dispatcher { get; }
        IntPtr Handle { get; }
        double Opacity { get; set; }
        bool IsVisible { get; }
        bool OpenedFromDock { get; set; }
        bool ShowActivated { get; set; }
        /// <summary>
        /// Width, Height, Top and Left are integers, while Opacity and DPIScale are doubles.
        /// </summary>
        int Width { get; set; }
        int Height { get; set; }
        int Top { get; set; }
        int Left { get; set; }
        System.Windows.Visibility Visibility { get; set; }
        bool Closed { get; }
        void Show();
        void Hide();
        void Close();
        void DragWindow();
        void ResizeWindow(Ixnevia.Cef.Browser.Views.Controls.Win32API.WindowNCHandles handle);
        void FocusBrowser();
        void BringBack(string origin, string section, string category);
        double DPIScale { get; }
        IxneviaStoreApi StoreAPI { get; }
        event EventHandler StateChanged;
        System.Windows.WindowState WindowState { get; set; }
        /// <summary>
        /// WindowRestoreState is read-only, unlike the settable WindowState.
        /// </summary>
        System.Windows.WindowState WindowRestoreState { get; }
    }
}
