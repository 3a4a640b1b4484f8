/*
 * One-shot trigger: setting ScrollToBottom to true on a ScrollViewer scrolls it to the end and
 * then resets the flag to false, so the next true is a change again and scrolls again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.AttachedProperties
{
    public class ScrollViewerProperties
    {
        private readonly static Type s_ThisType = typeof(ScrollViewerProperties);

        public static readonly DependencyProperty ScrollToBottomProperty =
            DependencyProperty.RegisterAttached("ScrollToBottom", typeof(bool), s_ThisType, new PropertyMetadata(false, ScrollToBottomPropertyChanged));

        public static bool GetScrollToBottom(DependencyObject obj)
        {
            return (bool)obj.GetValue(ScrollToBottomProperty);
        }

        public static void SetScrollToBottom(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollToBottomProperty, value);
        }

        private static void ScrollToBottomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer target = d as ScrollViewer;

            // Setting false, or setting the property on a non-ScrollViewer, does nothing.
            if (target != null && ((bool)e.NewValue))
            {
                target.ScrollToBottom();
                // Without this reset, a second true would not be a change and the callback would
                // not run.
                SetScrollToBottom(d, false);
            }
        }
    }
}
