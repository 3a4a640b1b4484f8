/*
 * Chooses a context menu item's style from the view model's runtime type, testing seven types in a
 * fixed order and returning the matching style property set from XAML. Because `is` also matches
 * derived types, the first test that succeeds wins, so a type that derives from another listed
 * type must be tested before it. The parent and clickable tests come last, so they only see items
 * that the five earlier tests did not match.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ViewModels.Browser;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Themes.Browser
{
    public class BrowserContextMenuStyleSelector : StyleSelector
    {
        #region Constants

		private static readonly ILogger s_Logger = LogHelper.GetLogger();
        #endregion

        #region PropertiesStyles

        public Style EmptyTextStyle { get; set; }
        public Style GeneralActionStyle { get; set; }
        public Style GeneralFolderStyle { get; set; }
        public Style BrowserBookmarkStyle { get; set; }
        public Style BrowserBookmarkFolderStyle { get; set; }
        public Style ToggleSettingStyle { get; set; }
        public Style SeparatorStyle { get; set; }

		#endregion
		#region Methods

		public override Style SelectStyle(object item, DependencyObject container)
		{
           if (item is BrowserContextMenuEmptyItemViewModel)
           {
               return EmptyTextStyle;
           }
           if (item is BrowserContextMenuSeparatorItemViewModel)
           {
               return SeparatorStyle;
           }
           if (item is BrowserContextToggleSettingMenuItemViewModel)
           {
               return ToggleSettingStyle;
           }
           if (item is BrowserContextMenuBookmarkViewModel)
           {
               return BrowserBookmarkStyle;
           }
           if (item is BrowserContextMenuBookmarkFolderItemViewModel)
           {
               return BrowserBookmarkFolderStyle;
           }
           if (item is BrowserContextMenuParentItemViewModel)
           {
               return GeneralFolderStyle;
           }
           if (item is BrowserContextMenuClickableItemViewModel)
           {
               return GeneralActionStyle;
           }
           // Unmatched items, null included, are logged as errors and get a null style.
           s_Logger.LogError("Unexpected ViewModel type");
           return null;
       }

		#endregion
	}
}
