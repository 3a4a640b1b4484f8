/*
 * Swaps an element's context menu placement for a custom callback that offers two positions: one
 * to the right of the element, and one mirrored to its left. Both are pushed out by
 * BidirectionalHorizontalOffset. OnAttached saves the menu's own callback and the element's
 * ContextMenuService placement before replacing them, and OnDetaching writes those saved values
 * back.
 */
using System.Windows.Interactivity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxneVia.Client.Core.Behaviors
{
    public class BidirectionalHorizontalOffsetPlacementContextMenuBehavior : Behavior<FrameworkElement>
    {
        public double BidirectionalHorizontalOffset { get; set; }

        /// <summary>
        /// Saved in OnAttached and restored in OnDetaching; it stays default when the element had
        /// no context menu at attach time.
        /// </summary>
        PlacementMode m_OriginalPlacement = default;
        CustomPopupPlacementCallback m_OriginalCustomPopupPlacementCallback = null;

        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject.ContextMenu is null)
                return;

            m_OriginalCustomPopupPlacementCallback = AssociatedObject.ContextMenu.CustomPopupPlacementCallback;
            m_OriginalPlacement = ContextMenuService.GetPlacement(AssociatedObject);
            AssociatedObject.ContextMenu.CustomPopupPlacementCallback = customPopupPlacementCallback;
            ContextMenuService.SetPlacement(AssociatedObject, PlacementMode.Custom);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (AssociatedObject.ContextMenu is null)
                return;

            AssociatedObject.ContextMenu.CustomPopupPlacementCallback = m_OriginalCustomPopupPlacementCallback;
            ContextMenuService.SetPlacement(AssociatedObject, m_OriginalPlacement);
            m_OriginalCustomPopupPlacementCallback = null;
            m_OriginalPlacement = default;
        }

        /// <summary>
        /// WPF tries the returned placements in order, so the right-hand position is preferred and
        /// the left-hand one is the fallback when the menu would not fit. Points are relative to
        /// the target's top-left corner: with target width 200, offset 8 and menu width 150, the
        /// options are (208, 0) and (-158, 0).
        /// </summary>
        CustomPopupPlacement[] customPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            return new CustomPopupPlacement[]
            {
                new CustomPopupPlacement(
                    new Point(
                        targetSize.Width + BidirectionalHorizontalOffset,
                        0
                    ),
                    PopupPrimaryAxis.Horizontal
                ),
                new CustomPopupPlacement(
                    new Point(
                        0 - BidirectionalHorizontalOffset - popupSize.Width,
                        0
                    ),
                    PopupPrimaryAxis.Horizontal
                )
            };
        }
    }
}
