using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Decides visibility from an object in values[0] and a count in values[1]. With the parameter
    /// "VisbileWhenNull" the element is Visible when the object is null and the count is zero.
    /// Otherwise it is Visible when the object is non-null and the count is zero.
    /// </summary>
    public class ConverterNotNullAndCountToVisibility : IMultiValueConverter
    {
        #region public members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var returnVal = Visibility.Collapsed;

            // Only the count is checked for null or unset; values[0] is only compared with null,
            // so an unset values[0] counts as present.
            if (values[1] != null && values[1] != DependencyProperty.UnsetValue)   
            {
                var isCollectionEmpty = (values[0] == null);
                var isCountEqualToZero = ((int) values[1]) == 0;
                var isVisibileWhenNull = false;
                if (parameter != null && ((string) parameter).ToString() == "VisbileWhenNull")
                {
                    isVisibileWhenNull = true;
                }
                if (isVisibileWhenNull)
                {
                    returnVal = ((isCollectionEmpty && isCountEqualToZero) ? Visibility.Visible : Visibility.Collapsed);
                }
                else
                {
                    // Example: a non-null object with count 0 gives Visible; any non-zero count
                    // gives Collapsed in both modes.
                    returnVal = (((!isCollectionEmpty) && isCountEqualToZero) ? Visibility.Visible : Visibility.Collapsed);
                }
            }
            return returnVal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion public members
    }
}
