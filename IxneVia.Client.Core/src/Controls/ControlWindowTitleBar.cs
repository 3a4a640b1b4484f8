/*
 * A title bar control that keeps its window-controls element and drag Thumb from its template. It
 * describes a drag hotzone from them: the thumb's height and a right margin that covers the window
 * controls when they are visible. Each value is rounded up, and both side margins get one extra
 * unit. GetDragThumb applies the template first if the control has not loaded, so the thumb can be
 * handed out before the control is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Utils;

namespace IxneVia.Client.Core.Controls
{
    [TemplatePart(Name = "PART_WindowControls", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_WindowDragArea", Type = typeof(Thumb))]
    public class ControlWindowTitleBar : Control, IDraggableBar
    {
        public static readonly DependencyProperty IsTitleTextVisibleProperty = DependencyProperty.Register("IsTitleTextVisible", typeof(bool), typeof(ControlWindowTitleBar), new PropertyMetadata(true));
        public bool IsTitleTextVisible
        {
            get { return (bool)GetValue(IsTitleTextVisibleProperty); }
            set { SetValue(IsTitleTextVisibleProperty, value); }
        }

        public static readonly DependencyProperty TitleBarSubMenuWithoutPopupElementProperty = DependencyProperty.Register("TitleBarSubMenuWithoutPopupElement", typeof(ISemiPopup), typeof(ControlWindowTitleBar));
        public ISemiPopup TitleBarSubMenuWithoutPopupElement
        {
            get { return (ISemiPopup)GetValue(TitleBarSubMenuWithoutPopupElementProperty); }
            set { SetValue(TitleBarSubMenuWithoutPopupElementProperty, value); }
        }

        private FrameworkElement m_PART_WindowControls;
        private Thumb m_PART_WindowDragArea;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_PART_WindowControls = GetTemplateChild("PART_WindowControls") as FrameworkElement;
            m_PART_WindowDragArea = GetTemplateChild("PART_WindowDragArea") as Thumb;
        }

        public OverlayDragHotzoneData GetOverlayDragHotzone()
        {
            OverlayDragHotzoneData data = new OverlayDragHotzoneData();

            // Window controls
            if (m_PART_WindowControls.Visibility == Visibility.Visible)
            {
                // For example, controls 90.2 wide with a right margin of 4 give Ceiling(94.2) =
                // 95, and then 96 after the extra unit below. When the controls are hidden, the
                // right margin is only that extra unit.
                data.RightMargin = (int) Math.Ceiling(m_PART_WindowControls.ActualWidth + m_PART_WindowControls.Margin.Right);
            }

            // Height of drag area
            data.Height = (int) Math.Ceiling(m_PART_WindowDragArea.ActualHeight);

            // Because of overlay scaling, we need some extra margins
            data.LeftMargin += 1;
            data.RightMargin += 1;

            return data;
        }

        public Thumb GetDragThumb()
        {
            // Forces the template so the part fields are filled even before the control is in a
            // loaded visual tree.
            if (!IsLoaded)
                ApplyTemplate();

            return m_PART_WindowDragArea;
        }
    }
}
