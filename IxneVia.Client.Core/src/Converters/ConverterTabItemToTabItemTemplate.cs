
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    /// <summary>
    /// Chooses the left-tab control template for the first tab and the normal template for every
    /// other tab.
    /// </summary>
    public sealed class ConverterTabItemToTabItemTemplate : IMultiValueConverter
    {
        #region Constants

        private static readonly CommonUtils.Logging.ILogger s_Logger = CommonUtils.Logging.LogHelper.GetLogger();

        #endregion
        #region Methods

        /// <summary>
        /// Selects the tab item template according to whether the tab is the left most one.
        /// </summary>
        /// <param name="values">[0] - the tab item, [1] - the element to look the template up from, [2] - the tab count.</param>
        /// <returns>The found control template, or null.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            ControlTemplate ctrlTemplate = null;
            // Verify all bindings are available
            if (values[0] != DependencyProperty.UnsetValue)
            {
                try
                {
                    TabItem elementItem = values[0] as TabItem;
                    FrameworkElement parentElement = values[1] as FrameworkElement;
                    // The tab count must be an int; it is read but does not affect the choice.
                    int tabCount = (int)values[2];

                    // Any failure here, such as a missing owner or a null element, is logged and
                    // yields a null template.
                    var containerGenerator = ItemsControl.ItemsControlFromItemContainer(elementItem).ItemContainerGenerator;

                    int itemIdx = containerGenerator.IndexFromContainer(elementItem);
                    // The key names must exist as resources reachable from values[1].
                    string templateKey = itemIdx == 0 ? "BrowserTabItemStyleTemplate_LeftTab" : "BrowserTabItemStyleTemplate_Normal";
                    // TryFindResource returns null when the key is absent; a resource of another
                    // type makes the cast throw and is logged.
                    ctrlTemplate = (ControlTemplate)parentElement.TryFindResource(templateKey) ;
                }
                catch (Exception ex)
                {
                    s_Logger.HandleCatch(ex);
                }
            }
            return ctrlTemplate;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
