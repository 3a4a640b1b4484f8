/*
 * Joins several bound values into one string, using the first value as a composite format string
 * and the rest as its arguments. Values that parse as numbers are passed as doubles. The result is
 * an empty string when the first or second value is null or unset.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    public class ConverterMultiStringsToOneStringByStringFormatAsFirstString : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string resourceText = string.Empty;

            // Only the format and the first argument are checked; values from the third on may be
            // null.
            if (values[0] != null && values[0] != DependencyProperty.UnsetValue && values[1] != null && values[1] != DependencyProperty.UnsetValue)
            {
                // The arguments array is one shorter than values, so value i lands at index i - 1
                // and fills placeholder {i - 1}.
                object[] objValues = new object[values.Length - 1];

                for (int i = 1; i < values.Length; i++)
                {
                    double dNumber;

                    // Numeric text becomes a double so numeric format specifiers apply; a null
                    // argument from the third value on is passed as null and formats as empty.
                    if (values[i] != null && double.TryParse(values[i].ToString(), out dNumber))
                        objValues[i - 1] = dNumber;
                    else
                        objValues[i - 1] = values[i];
                }

                // Example: {"{0:N1} of {1}", "3.14159", "total"} gives args {3.14159, "total"} and
                // "3.1 of total" where the current culture uses a point as decimal separator; a
                // placeholder index beyond the arguments throws FormatException.
                resourceText = string.Format(values[0].ToString(), objValues);
            }


            return resourceText;
        }

        /// <summary>
        /// Formatting cannot be reversed, so writing back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
