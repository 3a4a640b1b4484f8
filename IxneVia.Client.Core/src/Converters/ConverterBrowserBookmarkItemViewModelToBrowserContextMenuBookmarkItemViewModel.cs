/*
 * Maps a browser bookmark item view model to the matching context-menu view model, so a bookmark
 * tree can be shown as a menu. StaticConvert holds the mapping so code can call it without a
 * binding, and Convert only forwards to it.
 */
using System;
using System.Windows.Data;
using IxneVia.Client.Core.ViewModels.Browser;

namespace IxneVia.Client.Core.Converters
{
    class ConverterBrowserBookmarkItemViewModelToBrowserContextMenuBookmarkItemViewModel : IValueConverter
    {
        /// <summary>
        /// The bookmark type is tested first, then the folder type; a null input or any other item
        /// type yields null.
        /// </summary>
        public static BrowserContextMenuItemViewModel StaticConvert(BrowserBookmarkItemViewModel i_BrowserBookmarkItemViewModel)
        {
            BrowserBookmarkViewModel browserBookmarkViewModel = i_BrowserBookmarkItemViewModel as BrowserBookmarkViewModel;
            if (browserBookmarkViewModel != null)
            {
                return new BrowserContextMenuBookmarkViewModel(browserBookmarkViewModel);
            }

            BrowserBookmarkFolderViewModel browserBookmarkFolderViewModel = i_BrowserBookmarkItemViewModel as BrowserBookmarkFolderViewModel;
            if (browserBookmarkFolderViewModel != null)
            {
                return new BrowserContextMenuBookmarkFolderItemViewModel(browserBookmarkFolderViewModel);
            }

            return null;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as cast means a binding value that is not a bookmark item reaches StaticConvert
            // as null.
            return StaticConvert(value as BrowserBookmarkItemViewModel);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
