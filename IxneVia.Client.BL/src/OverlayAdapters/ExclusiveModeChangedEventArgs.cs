/*
 * Carries a change of exclusive mode together with an optional window handle and widget style; all
 * three values are set once in the constructor.
 */
using System;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class ExclusiveModeChangedEventArgs : EventArgs
    {
        public ExclusiveModeChangedEventArgs(bool exclusive, uint handle = 0, IxneVia.BL.Interfaces.Enums.eFocusGameTakeOverType widgetStyle = default(IxneVia.BL.Interfaces.Enums.eFocusGameTakeOverType))
        {
            Exclusive = exclusive;
            // The uint handle is widened into an IntPtr; the default 0 gives IntPtr.Zero.
            WindowHandle = new IntPtr(handle);
            WidgetStyle = widgetStyle;
        }

        public IntPtr WindowHandle { get; private set; }

        public IxneVia.BL.Interfaces.Enums.eFocusGameTakeOverType WidgetStyle { get; private set; }

        public bool Exclusive { get; private set; }
    }
}
