/*
 * Turns a download percentage into a gradient point. x stays at 0.5 and y runs from 1 at 0% to 0
 * at 100%. For example, 25 gives (0.5, 0.75). Values outside 0–100 are not clamped.
 */
using System;
using System.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    public class ConverterDownloadPercentageToDockButtonGradientPoint : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double x = 0.5;
            double y = 1 - (System.Convert.ToDouble(value) / 100);

            return new Point(x, y);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: binding back from a point throws.
            throw new System.NotSupportedException();
        }

        #endregion
    }
}
