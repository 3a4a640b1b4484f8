using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using IxneVia.BL.Interfaces.Enums;


namespace IxneVia.Client.Core.Converters
{
	/// <summary>
	/// Picks one of two bound tooltips from a media type and a sharing status. values[0] is the
	/// media type and values[1] the sharing status. values[2] is the tooltip for screenshots and
	/// processed media, and values[3] the tooltip for videos in later stages. Screenshots always
	/// take values[2]; for other media the status decides, and failed or unlisted statuses give
	/// null.
	/// </summary>
	public class ConverterChooseFromGivenTooltipsBySharingStatus : IMultiValueConverter
	{
        #region public members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            ToolTip returnValue = null;
            // Only the first two inputs are checked against UnsetValue; the tooltips only need to
            // be non-null, since they are cast to ToolTip directly.
            if (values[0] != null && values[0] != DependencyProperty.UnsetValue
                && values[1] != null && values[1] != DependencyProperty.UnsetValue
                && values[2] != null && values[3] != null)
            {
                //Screen media
                var mediaMode = (eMediaPlayerMediaType)values[0];
                var returnValueScreenMedia = (ToolTip)values[2];
                //Video class
                var videoSharingStatus = (eSharingStatus)values[1];
                var returnValueSuccessVideo = (ToolTip)values[3];
                // Process
                if (mediaMode == eMediaPlayerMediaType.Screenshot)
                {
                    returnValue = returnValueScreenMedia;
                }
                else
                {
                    switch (videoSharingStatus)
                    {
                        // Failed downloads or processing leave the result null, as does any status
                        // not named in this switch.
                        case eSharingStatus.DownloadFailed:
                        case eSharingStatus.ProcessFailed:
                            break;
                        case eSharingStatus.ProcessSucceeded:
                            returnValue = returnValueScreenMedia;
                            break;
                        // Timed-out, uploading and finished videos all share the values[3]
                        // tooltip.
                        case eSharingStatus.CronsoleTimedout:
                        case eSharingStatus.Uploading:
                        case eSharingStatus.Finished:
                            returnValue = returnValueSuccessVideo;
                            break;
                    }
                }
            }
            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion public members
    }
}
