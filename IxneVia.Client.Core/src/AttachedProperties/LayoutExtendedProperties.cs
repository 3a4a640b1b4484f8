/*
 * Four attached doubles, each writing one side of FrameworkElement.Margin while copying the other
 * three sides from the current Margin. They let a single side be set from a style or a binding
 * without replacing the whole Thickness.
 */
using System;
using System.Windows;

namespace IxneVia.Client.Core.AttachedProperties
{
    public class LayoutExtendedProperties
    {
        private readonly static Type s_ThisType = typeof(LayoutExtendedProperties);

        /// <summary>
        /// Default is 0.0 and the callback fires only on a change, so setting 0 on a fresh element
        /// leaves its Margin untouched. A later direct assignment to Margin overwrites this side,
        /// and this value is not applied again until it changes.
        /// </summary>
        public static readonly DependencyProperty MarginLeftProperty =
            DependencyProperty.RegisterAttached("MarginLeft", typeof(Double), s_ThisType,
            new PropertyMetadata(0.0, MarginLeftChangedCallback));

        public static readonly DependencyProperty MarginTopProperty =
            DependencyProperty.RegisterAttached("MarginTop", typeof(Double), s_ThisType,
            new PropertyMetadata(0.0, MarginTopChangedCallback));

        public static readonly DependencyProperty MarginRightProperty =
            DependencyProperty.RegisterAttached("MarginRight", typeof(Double), s_ThisType,
            new PropertyMetadata(0.0, MarginRightChangedCallback));

        public static readonly DependencyProperty MarginBottomProperty =
            DependencyProperty.RegisterAttached("MarginBottom", typeof(Double), s_ThisType,
            new PropertyMetadata(0.0, MarginBottomChangedCallback));



        public static Double GetMarginLeft(DependencyObject obj)
        {
            return (Double)obj.GetValue(MarginLeftProperty);
        }

        public static void SetMarginLeft(DependencyObject obj, Double value)
        {
            obj.SetValue(MarginLeftProperty, value);
        }

        private static void MarginLeftChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Hard cast: a target that is not a FrameworkElement throws. Example: Margin (5,5,5,5)
            // with MarginLeft set to 10 becomes (10,5,5,5).
            FrameworkElement element = (FrameworkElement)d;
            // Thickness is a struct returned by the Margin property, so one side cannot be changed
            // in place; a whole new Thickness is assigned instead.
            element.Margin = new Thickness((Double)e.NewValue, element.Margin.Top, element.Margin.Right, element.Margin.Bottom);
        }

        public static Double GetMarginTop(DependencyObject obj)
        {
            return (Double)obj.GetValue(MarginTopProperty);
        }

        public static void SetMarginTop(DependencyObject obj, Double value)
        {
            obj.SetValue(MarginTopProperty, value);
        }

        private static void MarginTopChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)d;
            // The top side comes from the new value; left, right and bottom are copied from the
            // current Margin.
            element.Margin = new Thickness(element.Margin.Left, (Double)e.NewValue, element.Margin.Right, element.Margin.Bottom);
        }

        public static Double GetMarginRight(DependencyObject obj)
        {
            return (Double)obj.GetValue(MarginRightProperty);
        }

        public static void SetMarginRight(DependencyObject obj, Double value)
        {
            obj.SetValue(MarginRightProperty, value);
        }

        private static void MarginRightChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)d;
            // The right side comes from the new value; the other sides are kept.
            element.Margin = new Thickness(element.Margin.Left, element.Margin.Top, (Double)e.NewValue, element.Margin.Bottom);
        }

        public static Double GetMarginBottom(DependencyObject obj)
        {
            return (Double)obj.GetValue(MarginBottomProperty);
        }

        public static void SetMarginBottom(DependencyObject obj, Double value)
        {
            obj.SetValue(MarginBottomProperty, value);
        }

        private static void MarginBottomChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)d;
            // The bottom side comes from the new value; the other sides are kept.
            element.Margin = new Thickness(element.Margin.Left, element.Margin.Top, element.Margin.Right, (Double)e.NewValue);
        }
    }
}
