/*
 * Overlay window contract built on IOSRWindow that adds window properties, a native handle, a
 * window id and a way to complete a drag.
 */
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.Core.ViewModels;
using System;

namespace IxneVia.Client.Core.Windows
{
    public interface IOverlayWindow : IOSRWindow
    {
        WindowProperties WindowProperties { get; }
        IntPtr Handle { get; }
        string WindowID { get; }
        void CompleteDrag();
    }
}
