using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Computes a top margin for a dock button from its slot among five dock positions and a dock
    /// position state, with the parameter text giving the size of the offset. Only BottomLeft and
    /// BottomRight in the Top or CasualLeftVertical states get a shifted margin. Every other case
    /// keeps a zero Thickness, and conversion back is not supported.
    /// </summary>
    public class ConverterDockButtonPositionStatesToMargin : IMultiValueConverter
    {
        #region public members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Thickness returnValue = new Thickness(0);
            if (values[0] != null && values[0] != DependencyProperty.UnsetValue
                && values[1] != null && values[1] != DependencyProperty.UnsetValue
                && parameter != null)
            {
                var dockButtonPossitionInDockFiveState = (eDockButtonPositionInDockFiveState) values[0];
                var possitionState = (eDockButtonPositionState) values[1];
                int defaultButton;
                // A parameter that is not integer text leaves the margin at zero; it must be a
                // string, since it is cast directly.
                if (int.TryParse((string)parameter, out defaultButton))
                {
                    if (dockButtonPossitionInDockFiveState == eDockButtonPositionInDockFiveState.BottomLeft)
                    {
                        if (possitionState == eDockButtonPositionState.Top || possitionState == eDockButtonPositionState.CasualLeftVertical)
                        {
                            // Example: parameter "40" gives a top margin of -40, pulling the
                            // button up by 40.
                            returnValue = new Thickness(0, -defaultButton, 0, 0);
                        }
                        
                    }
                    if (dockButtonPossitionInDockFiveState == eDockButtonPositionInDockFiveState.BottomRight)
                    {
                        if (possitionState == eDockButtonPositionState.Top || possitionState == eDockButtonPositionState.CasualLeftVertical)
                        {
                            // The right-hand slot moves the opposite way; with "40" the top margin
                            // is +40.
                            returnValue = new Thickness(0, defaultButton, 0, 0);
                        }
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
