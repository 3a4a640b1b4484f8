/*
 * Turns a bool into Visible or Hidden, so a false result keeps its layout space instead of
 * collapsing, and the parameter text "IsFalse" inverts the test; each conversion is logged at
 * verbose level through a shared static logger.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Utils;

namespace IxneVia.Client.Core.Converters
{
    public sealed class ConverterBooleanToVisibilityHidden : IValueConverter
    {
        #region private fields
        
        /// <summary>
        /// Built once for the type and shared by all instances, from the design-time flag of
        /// UIHelper.
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger(UIHelper.IsInDesignTime);
        
        #endregion private fields

        #region public members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isInverted = false;
            // The parameter is cast to string, so a non-string parameter throws here.
            if (parameter != null && ((string)parameter).ToString() == "IsFalse")
            {
                isInverted = true;
            }

            // The value is unboxed directly and must be a non-null bool; with "IsFalse", true
            // gives Hidden and false gives Visible.
            var visibilityValue = isInverted ? (!((bool)value)) : ((bool)value);          
            s_Logger.LogVerbose("Value: " + ((bool)value) + " param: = " + ((string)parameter));
           
            return visibilityValue ? Visibility.Visible : Visibility.Hidden;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
          return ((System.Windows.Visibility) value != System.Windows.Visibility.Visible);
        }
        #endregion public members

  
        }
}
