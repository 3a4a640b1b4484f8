using System;
using System.Globalization;
using System.Windows.Data;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Maps a media type to a checked state and back. Screenshot is true and anything else is
    /// false; a true state converts back to Screenshot, and false or null converts back to Video.
    /// </summary>
    public class ConverterMediaTypeToBoolean : IValueConverter
    {
       #region public members
      
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var returnValue = false;
           
            if (value != null)
            {
                // The value is cast directly, so a non-null input must be the media type enum.
                var mediaType = (eMediaPlayerMediaType)value;
                returnValue = (mediaType == eMediaPlayerMediaType.Screenshot);
            }
            return returnValue;
        }
       
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Video is the default, so a null state still yields a media type.
            var mediaType = eMediaPlayerMediaType.Video;
            if (value != null)
            {
                var boolValue = (bool) value;
                mediaType = boolValue ? eMediaPlayerMediaType.Screenshot : eMediaPlayerMediaType.Video;
            }
            return mediaType;
        }

        #endregion public members

        
    }
}
