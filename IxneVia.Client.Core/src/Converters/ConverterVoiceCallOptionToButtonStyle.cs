using System;
using IxneVia.Client.BL.Managers;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// The following converter is used by the voice-call control UI to assign styles to buttons according to the current shown layout style.
    /// </summary>
    public class ConverterVoiceCallOptionToButtonStyle : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //Check that the frameworkelement is not null
            FrameworkElement aContainer;

            Style aStyle = null;

            // Values[1] is unset for the last item, which has no options. In that case a null
            // style is returned and the button keeps its default style.
            if (( aContainer = values[0] as FrameworkElement) != null && values[1] != System.Windows.DependencyProperty.UnsetValue)//In the case of last item which has a null value for the options, we should not try to parse anything
            {
                // The cast throws if values[1] is set but is not the action enum.
                VoiceCallManager.eCurrentApplicableActions curAction = (VoiceCallManager.eCurrentApplicableActions)values[1];

                string aParameter = null;

                // This is the default for any action value not listed below.
                string strStyleName = "ButtonStyleStartCall_Disabled";

                if (parameter != null)
                {
                    aParameter = parameter.ToString();
                }
                switch (curAction)
                {
                    case VoiceCallManager.eCurrentApplicableActions.Empty://Empty - Disabled button (used for voice activity handeling)
                        strStyleName = "ButtonStyleStartCall_Disabled";
                        break;
                    case VoiceCallManager.eCurrentApplicableActions.Start:
                        strStyleName = "ButtonStyleStartCall";
                        break;
                    case VoiceCallManager.eCurrentApplicableActions.Accept:
                        strStyleName = "ButtonStyleStartMultiCall";
                        break;
                    case VoiceCallManager.eCurrentApplicableActions.Reject:
                        strStyleName = "ButtonStyleStartMultiCall";
                        break;
                    case VoiceCallManager.eCurrentApplicableActions.InProgress:
                        strStyleName = "ButtonStyleStartMultiCall";
                        break;
                    case VoiceCallManager.eCurrentApplicableActions.JoinExisting:
                        strStyleName = "ButtonStyleStartCall";
                        break;
                }

                if (!string.IsNullOrEmpty(aParameter))
                {
                    // The parameter is appended as a suffix. For example, Start with parameter
                    // "Small" looks up "ButtonStyleStartCallSmall".
                    strStyleName = string.Format("{0}{1}", strStyleName, aParameter);
                }
                // TryFindResource returns null when no such style exists, so a wrong name silently
                // leaves the button unstyled.
                aStyle = (Style)aContainer.TryFindResource(strStyleName);
            }
            return aStyle;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
