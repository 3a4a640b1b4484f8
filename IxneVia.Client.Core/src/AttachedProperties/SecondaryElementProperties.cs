/*
 * Seven attached properties stored on any DependencyObject with no change callbacks, so nothing in
 * this class acts on them. They only hold values that styles, templates or other code read through
 * the getters.
 */
using System;
using System.Windows;

namespace IxneVia.Client.Core.AttachedProperties
{
    public class SecondaryElementProperties
    {
        private readonly static Type s_ThisType = typeof(SecondaryElementProperties);
        /// <summary>
        /// A Style value whose default is null.
        /// </summary>
        public static readonly DependencyProperty SecondaryStyleProperty =
            DependencyProperty.RegisterAttached("SecondaryStyle", typeof(Style), s_ThisType);

        /// <summary>
        /// Registered without metadata, so the default is 0.0.
        /// </summary>
        public static readonly DependencyProperty SecondaryWidthProperty =
            DependencyProperty.RegisterAttached("SecondaryWidth", typeof(Double), s_ThisType);

        /// <summary>
        /// A double with the default of 0.0.
        /// </summary>
        public static readonly DependencyProperty SecondaryHeightProperty =
            DependencyProperty.RegisterAttached("SecondaryHeight", typeof(Double), s_ThisType);

        /// <summary>
        /// A double with the default of 0.0; no range is checked.
        /// </summary>
        public static readonly DependencyProperty SecondaryOffsetProperty =
            DependencyProperty.RegisterAttached("SecondaryOffset", typeof(Double), s_ThisType);

        /// <summary>
        /// The default is the enum's zero value, VerticalAlignment.Top.
        /// </summary>
        public static readonly DependencyProperty SecondaryVerticalAlignmentProperty =
            DependencyProperty.RegisterAttached("SecondaryVerticalAlignment", typeof(VerticalAlignment), s_ThisType);

        /// <summary>
        /// The default is the enum's zero value, HorizontalAlignment.Left.
        /// </summary>
        public static readonly DependencyProperty SecondaryHorizontalAlignmentProperty =
            DependencyProperty.RegisterAttached("SecondaryHorizontalAlignment", typeof(HorizontalAlignment), s_ThisType);

        /// <summary>
        /// A flag with the default of false.
        /// </summary>
        public static readonly DependencyProperty IsFlippedProperty =
            DependencyProperty.RegisterAttached("IsFlipped", typeof(bool), s_ThisType);


        public static Style GetSecondaryStyle(DependencyObject obj)
        {
            return (Style)obj.GetValue(SecondaryStyleProperty);
        }

        public static void SetSecondaryStyle(DependencyObject obj, Style value)
        {
            obj.SetValue(SecondaryStyleProperty, value);
        }

        public static Double GetSecondaryWidth(DependencyObject obj)
        {
            return (Double)obj.GetValue(SecondaryWidthProperty);
        }

        public static void SetSecondaryWidth(DependencyObject obj, Double value)
        {
            obj.SetValue(SecondaryWidthProperty, value);
        }

        public static Double GetSecondaryHeight(DependencyObject obj)
        {
            return (Double)obj.GetValue(SecondaryHeightProperty);
        }

        public static void SetSecondaryHeight(DependencyObject obj, Double value)
        {
            obj.SetValue(SecondaryHeightProperty, value);
        }

        public static Double GetSecondaryOffset(DependencyObject obj)
        {
            return (Double)obj.GetValue(SecondaryOffsetProperty);
        }

        public static void SetSecondaryOffset(DependencyObject obj, Double value)
        {
            obj.SetValue(SecondaryOffsetProperty, value);
        }

        public static VerticalAlignment GetSecondaryVerticalAlignment(DependencyObject obj)
        {
            return (VerticalAlignment)obj.GetValue(SecondaryVerticalAlignmentProperty);
        }

        public static void SetSecondaryVerticalAlignment(DependencyObject obj, VerticalAlignment value)
        {
            obj.SetValue(SecondaryVerticalAlignmentProperty, value);
        }

        public static HorizontalAlignment GetSecondaryHorizontalAlignment(DependencyObject obj)
        {
            return (HorizontalAlignment)obj.GetValue(SecondaryHorizontalAlignmentProperty);
        }

        public static void SetSecondaryHorizontalAlignment(DependencyObject obj, HorizontalAlignment value)
        {
            obj.SetValue(SecondaryHorizontalAlignmentProperty, value);
        }

        public static bool GetIsFlipped(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFlippedProperty);
        }

        public static void SetIsFlipped(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFlippedProperty, value);
        }
    }
}
