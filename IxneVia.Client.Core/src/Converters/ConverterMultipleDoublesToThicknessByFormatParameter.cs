using System;
using System.Windows;
using System.Windows.Data;
using System.Diagnostics.CodeAnalysis;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Builds a Thickness from a "left,top,right,bottom" parameter, where each entry is a number or
    /// "[n]" referring to values[n].
    /// </summary>
    public class ConverterMultipleDoublesToThicknessByFormatParameter : IMultiValueConverter
    {
        #region Constructors

        public ConverterMultipleDoublesToThicknessByFormatParameter()
        {
            // Intentionally left blank.
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts a format parameter and multiple values to one thickness.
        /// </summary>
        /// <param name="values">
        /// The values that entries of the format parameter may refer to.
        /// </param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">
        /// Four comma separated entries in the order left, top, right, bottom.
        /// Each entry is a number or "[n]", which takes values[n].
        /// </param>
        /// <param name="culture">Not used</param>
        /// <returns>The thickness </returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // First convert parameter
            string formatParameter = parameter as string;
            if (formatParameter == null)
            {
                // Without a string parameter the binding falls back to its default.
                return DependencyProperty.UnsetValue;
            }
            
            string[] inputAsStrings = formatParameter.Split(new char[] { ',' });
            // Exactly four entries are required; fewer or more give UnsetValue.
            if (inputAsStrings.Length != 4)
            {
                return DependencyProperty.UnsetValue;
            }

            double[] dInput = new double[4];
            for (int i = 0; i < 4; i++)
            {
                // Check if we take value from values[]
                if (inputAsStrings[i].StartsWith("["))
                {
                    int refIdx = -1;
                    // Only the single character after "[" is read, so indexes 0 to 9 are usable; a
                    // non-digit leaves refIdx at 0 after TryParse fails.
                    int.TryParse(inputAsStrings[i][1].ToString(), out refIdx);
                    // out-of-bounds check
                    if (refIdx < 0 || refIdx >= values.Length)
                        return DependencyProperty.UnsetValue;
                    // take referenced value
                    inputAsStrings[i] = values[refIdx].ToString();
                }

                // Parsing uses the current culture, e.g. "[1]" with values[1] = 4.5 becomes "4.5"
                // before being parsed back.
                if (!double.TryParse(inputAsStrings[i], out dInput[i]))
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            return new Thickness(dInput[0], dInput[1], dInput[2], dInput[3]);
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
