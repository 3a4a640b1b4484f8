namespace IxneVia.Client.Core.Converters
{
  using System;
  using System.Windows;
  using System.Windows.Data;
  using System.Diagnostics.CodeAnalysis;

  /// <summary>
  /// Convert a <see cref="bool"/>to/from the corresponding ResizeMode
  /// </summary>
  public class ConverterIsResizableToResizeMode : IValueConverter
  {
    public ConverterIsResizableToResizeMode()
    {

    }

    /// <summary>
    /// Convert.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns>output</returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A non-bool value throws here; true allows resizing with a grip, false only allows
      // minimising.
      return (bool)value ? ResizeMode.CanResizeWithGrip : ResizeMode.CanMinimize;
    }

    /// <summary>
    /// Convert back.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns>output</returns>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Only the four ResizeMode members are mapped; the two resizable ones give true, the two
      // fixed ones give false.
      switch ((ResizeMode)value)
      {
        case ResizeMode.NoResize:
        case ResizeMode.CanMinimize:
          return false;

        case ResizeMode.CanResize:
        case ResizeMode.CanResizeWithGrip:
          return true;
      }

      // Reached only for a value outside the known ResizeMode members.
      return false;
    }
  }
}
