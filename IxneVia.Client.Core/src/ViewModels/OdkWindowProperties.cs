using IxneVia.Client.BL.OverlayAdapters;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The properties of an app's window: those of every window, and the overlay's widget
    /// properties of the window (its style says whether it is shown only on the desktop).
    /// </summary>
    public class OdkWindowProperties : WindowProperties
    {
        public WidgetProperties WidgetProperties { get; set; }

        /// <summary>
        /// Whether the window is now kept off the games: by the user's choice or by its widget style.
        /// </summary>
        public bool GetIsCurrentlyDesktopOnly()
        {
            return IsAlwaysDesktopOnly || (WidgetProperties != null && (WidgetProperties.style & eWidgetStyle.WS_DESKTOP_ONLY) != 0);
        }
    }
}
