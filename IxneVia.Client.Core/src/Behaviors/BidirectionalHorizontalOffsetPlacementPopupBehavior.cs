/*
 * Gives a Popup two horizontal placements, past the right edge of its target or mirrored against
 * the left edge, each pushed out by BidirectionalHorizontalOffset. Attaching records the popup's
 * own placement mode and callback, then installs Custom mode with this behavior's callback.
 * Detaching writes the recorded values back. ShouldOpenLeftByDefault is read inside the callback,
 * so changing it affects the next positioning without reattaching.
 */
using System.Windows.Interactivity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxneVia.Client.Core.Behaviors
{
    public class BidirectionalHorizontalOffsetPlacementPopupBehavior : Behavior<Popup>
    {
        public bool ShouldOpenLeftByDefault
        {
            get => (bool)GetValue(ShouldOpenLeftByDefaultProperty);
            set => SetValue(ShouldOpenLeftByDefaultProperty, value);
        }
        /// <summary>
        /// Registered without metadata, so its default is false and the popup prefers the right
        /// side.
        /// </summary>
        public static readonly DependencyProperty ShouldOpenLeftByDefaultProperty =
            DependencyProperty.Register(nameof(ShouldOpenLeftByDefault), typeof(bool), typeof(BidirectionalHorizontalOffsetPlacementPopupBehavior));

        public double BidirectionalHorizontalOffset { get; set; }

        CustomPopupPlacementCallback m_OriginalCustomPopupPlacementCallback = null;
        PlacementMode m_OriginalPlacement = default;

        protected override void OnAttached()
        {
            base.OnAttached();

            m_OriginalCustomPopupPlacementCallback = AssociatedObject.CustomPopupPlacementCallback;
            m_OriginalPlacement = AssociatedObject.Placement;
            AssociatedObject.CustomPopupPlacementCallback = customPopupPlacementCallback;
            AssociatedObject.Placement = PlacementMode.Custom;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.CustomPopupPlacementCallback = m_OriginalCustomPopupPlacementCallback;
            AssociatedObject.Placement = m_OriginalPlacement;
            m_OriginalCustomPopupPlacementCallback = null;
            m_OriginalPlacement = default;
        }

        /// <summary>
        /// Both candidates keep the popup's top level with the target's top. Example: target width
        /// 120, offset 4 and popup width 300 give right (124, 0) and left (-304, 0). WPF uses index
        /// 0 first and falls back to index 1 when the first would not fit on screen.
        /// </summary>
        CustomPopupPlacement[] customPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement[] placements = new CustomPopupPlacement[2];
            CustomPopupPlacement openToTheRightPlacement = new CustomPopupPlacement(
                new Point(
                    targetSize.Width + BidirectionalHorizontalOffset,
                    0
                ),
                PopupPrimaryAxis.Horizontal
            );
            CustomPopupPlacement openToTheLeftPlacement = new CustomPopupPlacement(
                new Point(
                    0 - BidirectionalHorizontalOffset - popupSize.Width,
                    0
                ),
                PopupPrimaryAxis.Horizontal
            );

            // The flag only reorders the two entries; the offsets are the same either way.
            if (!ShouldOpenLeftByDefault)
            {
                placements[0] = openToTheRightPlacement;
                placements[1] = openToTheLeftPlacement;
            }
            else
            {
                placements[1] = openToTheRightPlacement;
                placements[0] = openToTheLeftPlacement;
            }

            return placements;
        }
    }
}
