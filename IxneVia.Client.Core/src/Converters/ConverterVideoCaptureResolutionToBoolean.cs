namespace IxneVia.Client.Core.Converters
{
  using System;
  using System.Windows.Data;
  using IxneVia.BL.Interfaces.Enums;

  /// <summary>
  /// Forward/Back conversion of a recording resolution to boolean according to given parameter.
  /// The parameter is parsed as a recording resolution and compared with the value.
  /// </summary>
  public class ConverterVideoCaptureResolutionToBoolean : IValueConverter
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
        // The value must be a boxed eRecordingResolution, or the cast throws.
        eRecordingResolution sourceResolution = (eRecordingResolution)value;
        // The parameter must name an eRecordingResolution member exactly; an unknown or non-string
        // parameter throws.
        eRecordingResolution compareResolution = (eRecordingResolution)Enum.Parse(typeof(eRecordingResolution), parameter as string);

        // Enables radio-button style binding: each toggle is true only for its own resolution.
        convResult = sourceResolution == compareResolution;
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

      if (value != null && parameter != null)
      {
        Boolean sourceBoolean = (Boolean)value;
        eRecordingResolution sourceResolution = (eRecordingResolution)Enum.Parse(typeof(eRecordingResolution), parameter as string);

        // Return the resolution if the sourceBoolean is True,
        // null will be returned if the sourceBoolean was false.
        if (sourceBoolean)
        {
          // False yields null, so only the checked toggle supplies a resolution to the source.
          convResult = sourceResolution;
        }
      }

      return convResult;
    }
  }
}
