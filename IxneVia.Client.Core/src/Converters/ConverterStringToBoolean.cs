namespace IxneVia.Client.Core.Converters
{
  using System;
  using System.Windows.Data;

  /// <summary>
  /// Forward/Back conversion of string to boolean according to given parameter.
  /// The parameter is matched with string.Equals(value, parameter, StringComparison.InvariantCultureIgnoreCase).
  /// </summary>
  public sealed class ConverterStringToBoolean : IValueConverter
  {
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns>output</returns>
    object IValueConverter.Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      bool convResult = false;

      if (value != null && parameter != null)
      {
        string strValue = value.ToString();
        string strParameter = parameter.ToString();

        // Comparison ignores case under the invariant culture, so "HD" and "hd" both match.
        convResult = strValue.Equals(strParameter, System.StringComparison.InvariantCultureIgnoreCase);
      }

      return convResult;
    }

    /// <summary>
    /// Convert back.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns>output</returns>
    object IValueConverter.ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      object convResult = null;

      // Both value and parameter must be set before the bool cast.
      if (value != null && parameter != null)
      {
        Boolean sourceBoolean = (Boolean)value;
        string sourceString = parameter.ToString();

        // Return the sourceString if the sourceBoolean is True,
        // null will be returned if the sourceBoolean was false.
        if (sourceBoolean)
        {
          // False returns null, so unchecking a toggle writes null to the source.
          convResult = sourceString;
        }
      }

      return convResult;
    }
  }
}
