namespace IxneVia.Client.Core.Converters
{
  using System;
  using System.Windows.Data;

  /// <summary>
  /// Forward/Back conversion of string to boolean according to given parameter.
  /// The parameter is matched with string.Equals(value, parameter, StringComparison.InvariantCultureIgnoreCase).
  /// </summary>
  public class ConverterVideoFrameSizeToBoolean : IValueConverter
  {
    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns>output</returns>
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Compares the value's text form, so an enum value matches the member name in the parameter.
      bool convResult = false;

      if (value != null && parameter != null)
      {
        string strValue = value.ToString();
        string strParameter = parameter.ToString();

        // Case-insensitive under the invariant culture.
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
    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      object convResult = null;

      // Both value and parameter must be set before the bool cast.
      if (value != null && parameter != null)
      {
        Boolean sourceBoolean = (Boolean)value;
        string sourceString = parameter.ToString();

        // Return the parameter parsed as the target enum if the sourceBoolean is True,
        // null will be returned if the sourceBoolean was false.
        if (sourceBoolean)
        {
          // Case-sensitive parse into the binding's target enum type, while Convert ignores case;
          // the parameter must match the member name exactly.
          convResult = Enum.Parse(targetType, sourceString);
        }
      }

      return convResult;
    }
  }
}
