using System;
using System.Globalization;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Renders a TimeSpan as short text in the largest whole unit that fits: hours from one hour
    /// up, minutes from one minute, and seconds below that. The plural word is used from two units
    /// on. A value that is not a TimeSpan gives an empty string, and conversion back is not
    /// supported.
    /// </summary>
    public sealed class ConverterTimeSpanToFriendlyTimeDisplay : IValueConverter 
    {
        #region public members

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var returnValue = string.Empty;

            if (value != null && value is TimeSpan)
            {
                var timeSpan = (TimeSpan)value;
                if (timeSpan.TotalHours >= 2)
                {
                    // Whole units are truncated by the int cast; for example, 2.9 hours gives "2
                    // hours" and 90 minutes gives "1 hour".
                    returnValue = ((int)timeSpan.TotalHours) + " hours";
                }
                else if (timeSpan.TotalHours >= 1)
                {
                    returnValue = ((int)timeSpan.TotalHours) + " hour";
                }
                else if (timeSpan.TotalMinutes >= 2)
                {
                    returnValue = ((int)timeSpan.TotalMinutes) + " mins";
                }
                else if (timeSpan.TotalMinutes >= 1)
                {
                    returnValue = ((int)timeSpan.TotalMinutes) + " min";
                }
                else if (timeSpan.TotalSeconds >= 2)
                {
                    returnValue = ((int)timeSpan.TotalSeconds) + " secs";
                }
                else
                {
                    // Spans under two seconds fall here, including zero and negative ones; 0.5
                    // seconds gives "0 sec".
                    returnValue = ((int)timeSpan.TotalSeconds) + " sec";
                }
            }

            return returnValue;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion public members
    }
}
