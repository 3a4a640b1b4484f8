/*
 * Defines a base contract that exposes a placement target. A popup-like contract extends it with
 * open state, a Closed event, a placement mode and offsets.
 */
using System.Windows;

namespace IxneVia.Client.Core.Controls
{
    public interface IPopupOrSemiPopup
    {
        UIElement PlacementTarget { get; }
    }

    public interface ISemiPopup : IPopupOrSemiPopup
    {
        /// <summary>
        /// This element form is settable, while the inherited PlacementTarget is read-only.
        /// </summary>
        FrameworkElement PlacementTargetAsFrameworkElement { get; set; }
        bool IsOpen { get; set; }
        event System.EventHandler Closed;
        SemiPopup.PlacementMode Placement { get; set; }
        double HorizontalOffset { get; set; }
        double VerticalOffset { get; set; }
        double SecondaryHorizontalOffset { get; set; }
    }
}
