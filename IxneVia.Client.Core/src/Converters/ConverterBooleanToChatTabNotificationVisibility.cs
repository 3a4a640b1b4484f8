/*
 * Turns a Boolean into the visibility of a chat tab notification marker for a WPF binding.
 */
using System;
using System.Windows;
using System.Windows.Data;
using IxneVia.Client.Core.Locales;

namespace IxneVia.Client.Core.Converters
{
    public class ConverterBooleanToChatTabNotificationVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility vis = Visibility.Collapsed;

            // Null gives Collapsed, and any other value that is not a bool throws
            // InvalidCastException at the unboxing cast.
            if (value != null)
            {
                vis = (bool)value ? Visibility.Visible : Visibility.Collapsed;
            }
            return vis;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
