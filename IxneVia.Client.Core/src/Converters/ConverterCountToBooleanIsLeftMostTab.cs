
/*
 * Multi-binding converter that returns a boxed bool telling whether a TabItem is the first
 * container of the ItemsControl that generated it, so tab styling can treat the leftmost tab
 * differently.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Converters
{
    class ConverterCountToBooleanIsLeftMostTab : IMultiValueConverter
    {
        #region Methods

        /// <summary>
        /// Evaluates whether the TabItem at 1st (0-based) position is left most.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isLeftMostTab = false;

            // This makes sure that bindings are available
            if ((values[0] != null) && (values[0] != DependencyProperty.UnsetValue) && (values[1] != null) && (values[1] != DependencyProperty.UnsetValue))
            {
                // values[0] must be a boxed int and values[1] a TabItem, or these casts throw.
                int tabCount = (int)values[0];

                TabItem tabItem = (TabItem)values[1];

                // Finds the owning ItemsControl and asks its generator for the tab's position;
                // IndexFromContainer gives -1 for an element it did not generate, so only index 0
                // counts as leftmost.
                ItemContainerGenerator containerGenerator = ItemsControl.ItemsControlFromItemContainer(tabItem).ItemContainerGenerator;
                int tabItemIndex = containerGenerator.IndexFromContainer(tabItem);

                if (tabItemIndex == 0)
                {
                    isLeftMostTab = true;
                }
            }

            return isLeftMostTab;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
