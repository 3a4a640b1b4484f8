using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Shrinks the volume slider linearly as the media player narrows below the threshold, and
    /// shifts its left margin by the same amount.
    /// </summary>
    class ConverterMediaPlayerWidthToVolumeWidth : IMultiValueConverter
    {
        public static double k_DefaultVolumeSliderWidth = 85;
        public static double k_DefaultVolumeSliderLeftMargin = 272;

        /// <summary>
        /// Below this player width the slider starts to shrink; at or above it the default width is
        /// kept.
        /// </summary>
        public static double k_WidthShrinkingThreshold = 390;
        public static double k_MediaPlayerMinWidth = 316;
        #region Methods

        /// <summary>
        /// Computes the volume slider width from the media player width and
        /// moves the slider's left margin accordingly.
        /// </summary>
        /// <param name="values">[0] - the media player width, [1] - the volume slider.</param>
        /// <returns>The volume slider width.</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Width initialization
            double volumeSliderWidth = k_DefaultVolumeSliderWidth;
            // This makes sure that bindings are available
            if ((values[0] != null) && (values[0] != DependencyProperty.UnsetValue) && (values[1] != null))
            {
                // values[0] must be a boxed double, or the cast throws.
                double containerWidth = (double)values[0];
                // A zero or negative width is treated as not yet measured and leaves the default.
                if (containerWidth < k_WidthShrinkingThreshold && containerWidth > 0)
                {
                    Slider sld = (Slider)values[1];
                    
                    // Calculate new width
                    double minWidth = sld.MinWidth;
                    // factor is 0 at the threshold and 1 at the minimum player width, e.g. width
                    // 353 gives 1 - 37/74 = 0.5.
                    double factor = 1 - ((containerWidth - k_MediaPlayerMinWidth) / (k_WidthShrinkingThreshold - k_MediaPlayerMinWidth));
                    // With factor 0.5 and slider MinWidth 45, the width becomes 85 - 0.5 * 40 =
                    // 65.
                    volumeSliderWidth = k_DefaultVolumeSliderWidth - factor * (k_DefaultVolumeSliderWidth - minWidth);
                    
                    // Set margins
                    double left = sld.Margin.Left;
                    // The margin moves right by the width lost, keeping the slider's right edge
                    // fixed: 272 - (85 - 65) = 252.
                    left = k_DefaultVolumeSliderLeftMargin - (k_DefaultVolumeSliderWidth - volumeSliderWidth);
                    // Side effect on the bound slider; the converter writes its Margin directly,
                    // not only the returned width.
                    sld.Margin = new Thickness(left, sld.Margin.Top, sld.Margin.Right, sld.Margin.Bottom);
                }
               
            }
            return volumeSliderWidth;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
