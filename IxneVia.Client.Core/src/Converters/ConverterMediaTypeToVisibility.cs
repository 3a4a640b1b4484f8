using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Shows one of two panels by media type. With the parameter "VisibleOnScreenshot" the element
    /// is Visible only for Screenshot; without it, only for Video. Any other media type, or a null
    /// or unset value, gives Collapsed, and conversion back is not supported.
    /// </summary>
    public sealed class ConverterMediaTypeToVisibility : IValueConverter
    {
        #region public members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var returnVal = Visibility.Collapsed;
            var forScreenShot = false;
            // Any other parameter text, or none, selects the Video case; a non-string parameter
            // fails the cast.
            if (parameter != null && ((string) parameter).ToString() == "VisibleOnScreenshot")
            {
                forScreenShot = true;
            }

            if (value != null && value != DependencyProperty.UnsetValue)
            {
                var mediaType = (eMediaPlayerMediaType) value;
                {
                    if (mediaType == eMediaPlayerMediaType.Screenshot)
                    {
                        returnVal = forScreenShot ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else if (mediaType == eMediaPlayerMediaType.Video)
                    {
                        // Video takes the reverse of the Screenshot rule, so exactly one of the
                        // two panels is Visible.
                        returnVal = !forScreenShot ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
            return returnVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion public members
    }
}
