/*
 * A ToolTip that carries two alignment values as dependency properties, defaulting to Left and
 * Top. The class only stores them. Any visual effect depends on the style found through the
 * default style key that the static constructor overrides, so a style can bind to them.
 */
namespace IxneVia.Client.Core.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class ToolTipWithRelationIndicator : ToolTip
    {
        private static readonly Type s_ThisType;

        public static readonly DependencyProperty IndicatorHorizontalAlignmentProperty;
        public static readonly DependencyProperty IndicatorVerticalAlignmentProperty;

        public ToolTipWithRelationIndicator()
        {
        }

        static ToolTipWithRelationIndicator()
        {
            s_ThisType = typeof(ToolTipWithRelationIndicator);

            // The metadata sets only a default, with no callback or layout flags, so a change
            // reaches the control only through bindings on the property.
            IndicatorHorizontalAlignmentProperty = DependencyProperty.Register(
                "IndicatorHorizontalAlignment", typeof(HorizontalAlignment), s_ThisType,
                new PropertyMetadata(HorizontalAlignment.Left));
            // Defaults to Top. Like the horizontal value, it is never read inside this class.
            IndicatorVerticalAlignmentProperty = DependencyProperty.Register(
                "IndicatorVerticalAlignment", typeof(VerticalAlignment), s_ThisType,
                new PropertyMetadata(VerticalAlignment.Top));

            // Points lookup at a style keyed by this type; without one, the tooltip renders
            // without any template that uses the indicator values.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ToolTipWithRelationIndicator), new FrameworkPropertyMetadata(typeof(ToolTipWithRelationIndicator)));
        }

        public HorizontalAlignment IndicatorHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(IndicatorHorizontalAlignmentProperty); }
            set { SetValue(IndicatorHorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment IndicatorVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(IndicatorVerticalAlignmentProperty); }
            set { SetValue(IndicatorVerticalAlignmentProperty, value); }
        }
    }
}
