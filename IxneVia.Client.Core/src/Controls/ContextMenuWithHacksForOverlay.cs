/*
 * Wraps a ContextMenu so that, once per opening, its native popup window gets a fixed window text.
 * The IsOpen setter and OnClosed both re-arm a flag, and OnPropertyChanged applies the text when
 * the first property change arrives while the menu has an HwndSource.
 */
namespace IxneVia.Client.Core.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using IxneVia.Kernel32;

    public class ContextMenuWithHacksForOverlay : ContextMenu, IPopupOrSemiPopup
    {
        private const string kPopupMenuWindowName = "owpoupmenu";
        private bool m_UpdateWindowText = true;

        public ContextMenuWithHacksForOverlay()
        {
            // Keeps the menu open until IsOpen is set to false.
            StaysOpen = true;
        }

        public new bool IsOpen
        {
            get { return base.IsOpen; }
            set
            {
                // Re-arms the flag only on a closed-to-open change; setting IsOpen to true while
                // already open leaves it as it is.
                if((value == base.IsOpen) == false && value)
                {
                    m_UpdateWindowText = true;
                }

                base.IsOpen = value;
            }
        }

        UIElement IPopupOrSemiPopup.PlacementTarget => PlacementTarget;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (m_UpdateWindowText)
            {
                // Before the popup window exists there is no HwndSource, so the flag stays set and
                // the next property change tries again.
                if (PresentationSource.FromVisual(this) is HwndSource hwnd)
                {
                    // Cleared before the call, so the text is applied at most once per opening.
                    m_UpdateWindowText = false;
                    Kernel32Wrapper.SetWindowText(hwnd.Handle, kPopupMenuWindowName);
                }
            }

            base.OnPropertyChanged(e);
        }

        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);
        }

        protected override void OnClosed(RoutedEventArgs e)
        {
            // Re-arms the flag so the next opening renames its new popup window too.
            m_UpdateWindowText = true;
            base.OnClosed(e);
            ReleaseMouseCapture();
        }
    }
}
