using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Shows an element when a count is non-zero or when any of three other bound visibilities is
    /// Visible, and collapses it otherwise. All four inputs must be set; a null or unset input
    /// gives Collapsed. Conversion back is not supported.
    /// </summary>
    public sealed class ConverterCountORVisibilityToVisibility : IMultiValueConverter
    {
        #region public members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var show = false;
            if (values[0] != null && values[0] != DependencyProperty.UnsetValue
                && values[1] != null && values[1] != DependencyProperty.UnsetValue
                && values[2] != null && values[2] != DependencyProperty.UnsetValue
                && values[3] != null && values[3] != DependencyProperty.UnsetValue)
            {
                // The count is unboxed as int, so the binding must supply an int; for example,
                // count 0 with one Visible input still gives Visible.
                var countData = (int) values[0];
                var visibilityData1 = (Visibility) values[1];
                var visibilityData2 = (Visibility) values[2];
                var visibilityData3 = (Visibility) values[3];

                show = ((countData != 0) || (visibilityData1 == Visibility.Visible) ||
                        (visibilityData2 == Visibility.Visible) || (visibilityData3 == Visibility.Visible));
            }
            return show ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion public members
    }
}
