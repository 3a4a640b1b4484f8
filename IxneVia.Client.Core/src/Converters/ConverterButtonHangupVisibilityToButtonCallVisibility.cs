using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace IxneVia.Client.Core.Converters
{
	/// <summary>
	/// Derives a call button's visibility from two hang-up button visibilities. When the first is
	/// not Visible it passes through unchanged; otherwise the call button shows only while the
	/// second is not Visible. Missing or unset inputs give Collapsed, and conversion back is not
	/// supported.
	/// </summary>
	public class ConverterButtonHangupVisibilityToButtonCallVisibility : IMultiValueConverter
	{	
        #region public members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var returnValue = Visibility.Collapsed;

            if (values[0] != null && values[0] != DependencyProperty.UnsetValue
                && values[1] != null && values[1] != DependencyProperty.UnsetValue)
            {
                var hangupVisibilityStateFirst = (Visibility) values[0];
                var hangupVisibilityStateData = (Visibility) values[1];
                if (hangupVisibilityStateFirst != Visibility.Visible)
                {
                    // Hidden or Collapsed on the first input is returned as is.
                    returnValue = hangupVisibilityStateFirst;
                }
                else
                {
                    // Example: first Visible and second Collapsed gives Visible; both Visible
                    // gives Collapsed.
                    returnValue = ((hangupVisibilityStateData == Visibility.Visible ) ? Visibility.Collapsed : Visibility.Visible);
                }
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
