namespace IxneVia.Client.Core.Converters
{
  using System;
  using System.Globalization;
  using System.Windows.Data;

  /// <summary>
  /// Divides a number by the parameter (a number, e.g. "100" turns a percentage into a fraction).
  /// </summary>
  public sealed class ConverterDoubleToDivideByParameterDouble : IValueConverter
  {
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      double divisor = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
      return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) / divisor;
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      double divisor = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
      return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * divisor;
    }
  }
}
