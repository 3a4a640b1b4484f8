/*
 * Picks the bug-report description prompt for a WPF binding: the generic localized text when no
 * app name is bound, and the app-specific text otherwise.
 */
using System;
using System.Windows.Data;
using IxneVia.Client.Core.Locales;

namespace IxneVia.Client.Core.Converters
{
    public class ConverterAppNameToDefaultDescription : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value, an empty string or any value that is not a string all count as no app
            // name.
            if (string.IsNullOrEmpty(value as string))
            {
                return ResourcesCommon.WindowBugReport_InputDefaultDescription;
            }

            return ResourcesCommon.WindowBugReport_InputDefaultDescriptionApp;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
