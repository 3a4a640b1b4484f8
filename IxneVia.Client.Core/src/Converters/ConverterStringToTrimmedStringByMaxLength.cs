namespace IxneVia.Client.Core.Converters
{
  using System;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Data;
  using System.Diagnostics.CodeAnalysis;

  /// <summary>
  /// Forward conversion of string to trimmed string by max length given by the 2nd value (a double value).
  /// </summary>
  public sealed class ConverterStringToTrimmedStringByMaxLength : IMultiValueConverter
  {
    /// <summary>
    /// Multi values converter. Converts string and a length to the same string with max given length.
    /// </summary>
    /// <param name="values">
    /// The values: 
    /// [0] - the string to conditionally trim, 
    /// [1] - the max length to trim accordingly,
    /// [2] - (optional) keep the last X chars of the string,
    /// </param>
    /// <param name="targetType">Not used.</param>
    /// <param name="parameter">Not used.</param>
    /// <param name="culture">Not used</param>
    /// <returns>The combined string and length to return a trimmed string if required.</returns>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      string trimmedString = string.Empty;

      if ((values[0] != null) && 
          (values[0] != DependencyProperty.UnsetValue) &&  
          (values[1] != null) &&
          (values[1] != DependencyProperty.UnsetValue))
      {
        string sourceString = values[0].ToString();
        trimmedString = sourceString;

        // values[1] must be a boxed double; it is truncated toward zero to an int length.
        int maxLen = (int)((double)values[1]);

        if (sourceString.Length > maxLen)
        {
          // Three characters are reserved for the ellipsis, so the kept prefix is maxLen - postfix
          // - 3, but never less than zero.
          int keepLastPostfix = 0;
          // Check if optional value exists.
          if (values.Length > 2 && values[2] != DependencyProperty.UnsetValue)
          {
            // Keep Last Postfix
            keepLastPostfix = (int)(double)values[2];
          }

          // Trim string.
          string sourcePrefix = sourceString.Substring(0, Math.Max(0, maxLen - keepLastPostfix - 3));

          // Trailing chars
          string trailPrefix = "...";

          // restore user given postfix string
          string sourcePostfix =
            (keepLastPostfix == 0) ?
            string.Empty :
            sourceString.Substring(
              (sourceString.Length - keepLastPostfix),
              keepLastPostfix);
          // e.g. "recording_final.mp4" with maxLen 12 and postfix 4 gives "recor" + "..." +
          // ".mp4", exactly 12 chars.
          trimmedString = sourcePrefix + trailPrefix + sourcePostfix;
        }

      }

      return trimmedString;
    }

    /// <summary>
    /// Not implemented
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
