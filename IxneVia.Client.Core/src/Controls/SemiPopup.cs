using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// Shows an element of the window's own visual tree the way a popup would (the overlay cannot
    /// host popup windows): fades it in and out, places it against its target, and closes it when
    /// the mouse is captured outside it.
    /// </summary>
    public static class SemiPopup
    {
        private static readonly Duration s_FadeDuration = new Duration(TimeSpan.FromMilliseconds(150));

        /// <summary>
        /// Where the semi-popup sits relative to its target.
        /// </summary>
        public enum PlacementMode
        {
            Bottom,
            Top,
            Left,
            Right,
        }

        public static void OpenWithAnimation(FrameworkElement i_Element)
        {
            i_Element.Visibility = Visibility.Visible;
            i_Element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, s_FadeDuration));
        }

        /// <summary>
        /// Fades the element out and collapses it, then raises i_Closed.
        /// </summary>
        public static void CloseWithAnimation(FrameworkElement i_Element, EventHandler i_Closed)
        {
            DoubleAnimation fade = new DoubleAnimation(0, s_FadeDuration);
            fade.Completed += (sender, e) =>
            {
                i_Element.Visibility = Visibility.Collapsed;
                i_Closed?.Invoke(i_Element, EventArgs.Empty);
            };
            i_Element.BeginAnimation(UIElement.OpacityProperty, fade);
        }

        /// <summary>
        /// The semi-popup closes when the mouse capture moves to an element outside it.
        /// </summary>
        public static void OnLostMouseCapture<T>(MouseEventArgs e, T i_SemiPopup) where T : FrameworkElement, ISemiPopup
        {
            DependencyObject captured = Mouse.Captured as DependencyObject;
            if (captured == null || !i_SemiPopup.IsAncestorOf(captured))
            {
                i_SemiPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Moves the semi-popup next to its target, by its placement and offsets.
        /// </summary>
        public static void UpdatePosition<T>(T i_SemiPopup, FrameworkElement i_Target) where T : FrameworkElement, ISemiPopup
        {
            if (i_Target == null || !i_SemiPopup.IsVisible || !i_Target.IsVisible)
            {
                return;
            }

            Point anchor;
            switch (i_SemiPopup.Placement)
            {
                case PlacementMode.Top:
                    anchor = new Point(0, -i_SemiPopup.ActualHeight);
                    break;
                case PlacementMode.Left:
                    anchor = new Point(-i_SemiPopup.ActualWidth, 0);
                    break;
                case PlacementMode.Right:
                    anchor = new Point(i_Target.ActualWidth, 0);
                    break;
                default:
                    anchor = new Point(0, i_Target.ActualHeight);
                    break;
            }

            anchor.Offset(i_SemiPopup.HorizontalOffset + i_SemiPopup.SecondaryHorizontalOffset, i_SemiPopup.VerticalOffset);

            // The target point in the semi-popup's own coordinates is how far it must move.
            Point delta = i_Target.TranslatePoint(anchor, i_SemiPopup);
            TranslateTransform current = i_SemiPopup.RenderTransform as TranslateTransform;
            double x = (current?.X ?? 0) + delta.X;
            double y = (current?.Y ?? 0) + delta.Y;
            i_SemiPopup.RenderTransform = new TranslateTransform(x, y);
        }
    }
}
