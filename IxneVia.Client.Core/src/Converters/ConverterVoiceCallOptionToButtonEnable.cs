using System;
using IxneVia.Client.BL.Managers;
using System.Windows.Data;
using System.Windows;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// The following converter is used by the voice-call control UI to enable and disable buttons according to the current shown layout style.
    /// </summary>
    public class ConverterVoiceCallOptionToButtonEnable : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool boolReturn = false;
            //Check that the objects are not null and that the second one is indeed of the proper type
            if (values.Length == 2 && values[1].GetType() == typeof(VoiceCallManager.eCurrentApplicableActions))
            {
                VoiceCallManager.eCurrentApplicableActions curAction = (VoiceCallManager.eCurrentApplicableActions)values[1];

                //The functional button will be enabled only if the action is not Empty
                boolReturn = !(curAction == VoiceCallManager.eCurrentApplicableActions.Empty);
            }
            return boolReturn;
        }

        /// <summary>
        /// The conversion is one-way only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
