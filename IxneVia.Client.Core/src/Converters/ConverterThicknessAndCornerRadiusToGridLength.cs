using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Builds a grid length from the top-left corner radius minus half the left border thickness.
    /// For example, radius 10 and thickness 4 give 8.
    /// </summary>
    public class ConverterThicknessAndCornerRadiusToGridLength : IMultiValueConverter
    {
        #region public members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            GridLength returnValue = new GridLength();
            if (values[0] != null && values[0] != DependencyProperty.UnsetValue
                && values[1] != null && values[1] !=DependencyProperty.UnsetValue)
            {
                var cornerRadius = (CornerRadius)values[0];
                var thickness = (System.Windows.Thickness)values[1];
                
                var outR = (cornerRadius.TopLeft);
                var inT = (thickness.Left);
                var minPos = Math.Max(0.0, outR - 0.5 * inT);


                // If the thickness is more than twice the radius, the difference is negative, and
                // GridLength throws on negative values, so the result is held at zero.
                returnValue = new GridLength(minPos);
            }
            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion public members

    }
}
