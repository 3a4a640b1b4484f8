/*
 * Looks up a value in a dictionary given as the first bound value, using the second bound value as
 * the key. The key is read as an eLegacyWindowID, and dictionary keys are matched by their string
 * form. The result is null when either input is null or unset, or when no key matches.
 */
using IxneVia.BL.Interfaces.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    public class ConverterDictionaryAndKeyToValue : IMultiValueConverter
    {
         public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object value = null;

            if (values[0] != null && values[0] != DependencyProperty.UnsetValue && values[1] != null && values[1] != DependencyProperty.UnsetValue)
            {
                var dic = values[0] as IDictionary;

                // Enum.Parse accepts either a member name or its number as text, so "3" and the
                // matching name yield the same name below; text that is neither throws.
                var key = (eLegacyWindowID)Enum.Parse(typeof(eLegacyWindowID), values[1].ToString());

                foreach (var dickey in dic.Keys)
                {
                    // Comparing string forms lets keys typed as the enum or as plain name strings
                    // match alike; the loop does not stop, so the last matching key wins.
                    if (dickey.ToString().Equals(key.ToString()))
                    {
                        value = dic[dickey];
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// One-way only: writing back through a two-way binding throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
