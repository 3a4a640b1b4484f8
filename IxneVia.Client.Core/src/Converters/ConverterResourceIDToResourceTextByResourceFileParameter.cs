/*
 * Turns a resource key into localized text by looking it up in one of several generated resource
 * classes, chosen by the converter parameter's text. With no parameter, the hot-key resources are
 * used. The hot-key case also accepts IxneviaHotKey objects and falls back to readable text when
 * no entry exists. A null value or an unrecognised parameter name yields an empty string.
 */
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.Core.Locales;
using System;
using System.Globalization;
using System.Windows.Data;

namespace IxneVia.Client.Core.Converters
{
    public class ConverterResourceIDToResourceTextByResourceFileParameter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string resourceText = string.Empty;

            if (value != null)
            {
                // With no parameter, the value's text is looked up directly in the hot-key
                // resources, and the entry is expected to exist.
                if (parameter == null)
                {
                    resourceText = ResourcesHotKeys.ResourceManager.GetObject(value.ToString()).ToString();
                }
                else
                {
                    // The parameter must be a string; names match the resource class names exactly
                    // and case-sensitively.
                    switch ((string)parameter)
                    {
                        case "ResourcesHotKeys":
                            // For hot-key objects, the Name is the resource key and
                            // HotKeyParsedTitle is the text shown when no entry exists.
                            var ixneviaHotKey = value as IxneviaHotKey;

                            if (ixneviaHotKey != null)
                            {
                                object objectText = Locales.ResourcesHotKeys.ResourceManager.GetObject(ixneviaHotKey.Name);

                                // Example: a hot key whose Name has no resource entry gets
                                // GetObject null and displays its HotKeyParsedTitle instead.
                                if (objectText != null)
                                    resourceText = objectText != null ? objectText.ToString() : ixneviaHotKey.HotKeyParsedTitle;

                                else
                                    resourceText = ixneviaHotKey.HotKeyParsedTitle;
                            }
                            else
                            {
                                // Plain values, such as a key string, fall back to their own text,
                                // so the raw key is shown when no entry exists.
                                object objText = ResourcesHotKeys.ResourceManager.GetObject(value.ToString());
                                resourceText = objText != null ? objText.ToString() : value.ToString();
                            }
                            break;
                        case "ResourcesCommon":
                            // This case and the four resource sets after it convert the looked-up
                            // object with ToString and expect the key to be present.
                            resourceText = ResourcesCommon.ResourceManager.GetObject(value.ToString()).ToString();
                            break;
                        case "ResourcesBrowserAndWebApps":
                            resourceText = ResourcesBrowserAndWebApps.ResourceManager.GetObject(value.ToString()).ToString();
                            break;
                        case "ResourcesIM":
                            resourceText = ResourcesIM.ResourceManager.GetObject(value.ToString()).ToString();
                            break;
                        case "ResourcesMedia":
                            resourceText = ResourcesMedia.ResourceManager.GetObject(value.ToString()).ToString();
                            break;
                        case "ResourcesSettings":
                            resourceText = ResourcesSettings.ResourceManager.GetObject(value.ToString()).ToString();
                            break;
                        // Any other parameter name leaves the text empty.
                        default:
                            break;
                    }
                }
            }

            return resourceText;
        }

        /// <summary>
        /// Resource text cannot be mapped back to its key, so writing back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
