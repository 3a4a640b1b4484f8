using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Utils;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Supplies client name text for a bound integer, chosen by the parameter. "ThePrefixBegining"
    /// and "ThePrefixMiddle" read sentence-position forms of the client name from the settings
    /// manager of the current login session. Every other case returns the fixed name "Ixnevia", and
    /// a null value or design time skips the parameter checks entirely.
    /// </summary>
    public class ConverterPartnerIDToClientDescriptionText : IValueConverter 
    {
        #region public members
       
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var returnValue = "Ixnevia";
            // In design time the login session is not read, and the fixed name is returned.
            if (value != null && !UIHelper.IsInDesignTime)
            {
                // The value is unboxed as int, so a non-null input must be a boxed int.
                var paertnerID = ((int)value);
                
                returnValue = "Ixnevia";
                if (parameter != null)
                {
                    if (((string)parameter).Equals("ClientOnly"))
                    {
                        returnValue = (paertnerID == 0 ? "Ixnevia" : "Ixnevia");
                        return returnValue;
                    }

                    // Each named parameter returns at once; the parameter must be a string, since
                    // it is cast directly.
                    if (((string)parameter).Equals("ThePrefixBegining"))
                    {
                        returnValue = Client.BL.LoginSession.Instance.SettingsManager.ClientNameDefinitizedInBeginingOfSentence;
                        return returnValue;
                    }

                    if (((string)parameter).Equals("ThePrefixMiddle"))
                    {
                        returnValue = Client.BL.LoginSession.Instance.SettingsManager.ClientNameDefinitizedInMiddleOfSentence;
                        return returnValue;
                    }
                }
                // consider it like PartnerShortName
                returnValue = "Ixnevia";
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
