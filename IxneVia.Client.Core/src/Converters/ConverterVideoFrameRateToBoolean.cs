using System;
using System.Globalization;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Ties a checked state to one frame rate given by the parameter. Convert gives true when the
    /// bound rate and the parameter match as Int16 values. ConvertBack returns the parameter as an
    /// int for a true state and null for false.
    /// </summary>
    public class ConverterVideoFrameRateToBoolean : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var returnValue = false;
            if (value != null && parameter != null) 
            {
                // Convert.ToInt16 parses a string parameter such as "30", so text from markup
                // works; non-numeric text throws FormatException.
                var frameRate = Convert.ToInt16(value);
                var frameRateToCompare = Convert.ToInt16(parameter);
                returnValue = (frameRate == frameRateToCompare);
            }
            return returnValue;       
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = null;
            if (value != null && parameter != null)
            {
                var isChecked = (bool)value;
                int frameRateToSet = Convert.ToInt16(parameter);
                if (isChecked)
                {
                    returnValue = frameRateToSet;
                }
            }
            return returnValue;
        }
    }
}
