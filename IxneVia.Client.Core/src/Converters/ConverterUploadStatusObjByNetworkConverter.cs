using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Looks up the web request for one social network in a bound dictionary keyed by network, with
    /// the parameter naming the network as enum text. A parse failure, a missing key or a value
    /// that is not such a dictionary throws inside the try. The exception is caught and logged at
    /// info level, and the result is null. Conversion back is not supported.
    /// </summary>
    public class ConverterUploadStatusObjByNetworkConverter : IValueConverter
    {
        #region private fields
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        #endregion private fields

        #region public members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IOWWebRequest returnValue = null;
            if (value != null && parameter != null)
            {
                try
                {
                   // Enum.Parse accepts a member name or numeric text, and this overload is
                   // case-sensitive.
                   var websiteType = (eSocialNetwork) Enum.Parse(typeof (eSocialNetwork), parameter.ToString());
                   var wallRequests = value as Dictionary<eSocialNetwork, IOWWebRequest>;
                   returnValue = wallRequests[websiteType];
                }
                catch
                {
                    s_Logger.LogInfo("Unable to parse eSocialNetwork enum: " + (parameter != null ? parameter.ToString() : null));
                }
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion public members
    }
}
