using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using IxneVia.BL.Interfaces.Enums;


namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Chooses between two bound strings by media mode: values[1] for Video and values[2] for
    /// Screenshot. Any other mode, or a null or unset mode, gives null, and conversion back is not
    /// supported.
    /// </summary>
    public class ConverterChooseFromGivenTooltipsByVideoWidgetMediaMode : IMultiValueConverter
    {
        #region public members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string returnValue = null;
            
            // Only values[0] is checked against UnsetValue; the two strings are only checked for
            // null and then cast directly, so each must hold a string.
            if (values[0] != null && values[0] != DependencyProperty.UnsetValue
                && values[1] != null && values[2] != null)
            {
                var mediaMode = (eMediaPlayerMediaType)values[0];
                
                switch (mediaMode)
                {
                     case eMediaPlayerMediaType.Video:
                         returnValue = (string)values[1];
                        break;
                    case eMediaPlayerMediaType.Screenshot:
                        returnValue = (string)values[2];
                        break;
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
