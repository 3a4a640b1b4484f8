/*
 * Maps between a bound value and a checked state by comparing it with the converter parameter.
 * Convert gives true only when both are non-null and the value equals the parameter. ConvertBack
 * turns a true state back into the parameter's text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    public class ConverterAudioCaptureToBoolean : IValueConverter
    {
        #region public members

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var returnValue = false;
            if (value != null && parameter != null)
            {
                returnValue = (value.Equals(parameter));
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = null;
            if (value != null && parameter != null)
            {
                var boolValue = (bool)value;
                var audioCaptureValue = parameter.ToString();
                // A false state, or a null value or parameter, leaves the result null and yields
                // no value.
                if (boolValue)
                {
                    returnValue = audioCaptureValue;
                }
            }
            return returnValue;
        }

        #endregion public members
    }
}
