/*
 * Multi-binding converter that combines its bound values with a logical AND, parsing each value's
 * text as a Boolean.
 */
using System;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// This converter is used as a work around to a limitation of binding in wpf.
    /// </summary>
    public class ConverterBooleanAndMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var ans = true;
            {
                for (var i = 0; i < values.Length; ++i)
                {
                    // When a value does not parse, TryParse writes false into ans and the loop
                    // keeps going, so inputs "True", "x", "True" give true. A value that parses as
                    // false stops the loop at once.
                    if (bool.TryParse(values[i].ToString(), out ans) == true)
                    {
                        if (ans == false)
                        {
                            break;
                        }
                    }
                }
            }
            return ans;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
