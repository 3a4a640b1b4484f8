
/*
 * Multi-binding converter that returns Visible when the count in values[0] is nonzero or when
 * either of up to two optional strings is non-empty, and Collapsed otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Converters
{
    public sealed class ConverterCountORBoolToVisibility : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool visile = false;
            // If either of the first two bindings is still unset, the result stays Collapsed;
            // values[0] is then cast straight to int, so it must be a boxed int.
            if ((values[0] != DependencyProperty.UnsetValue) &&
               (values[1] != DependencyProperty.UnsetValue))

            {
                // This is a count param
                int count = (int)values[0];
                string ORstr1 = string.Empty, ORstr2 = string.Empty;

                if (values.Length >= 1 && values[1] != null && values[1] is string)
                {
                    ORstr1 = (string)values[1];
                }
                // The third value is optional; if it is absent or not a string, ORstr2 stays
                // empty.
                if (values.Length > 2 && values[2] != null && values[2] is string)
                {
                    ORstr2 = (string)values[2];
                }
                // Example: count 0, ORstr1 empty, ORstr2 "a" gives true, so Visible.
                visile = (count != 0) || !string.IsNullOrEmpty(ORstr1) || !string.IsNullOrEmpty(ORstr2);
            }
            return visile ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
