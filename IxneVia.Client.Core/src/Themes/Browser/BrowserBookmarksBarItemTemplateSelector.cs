/*
 * Picks the bookmarks bar item template by the item's runtime type: bookmark view models get
 * BookmarkTemplate and folder view models get BookmarkFolderTemplate.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ViewModels.Browser;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Themes.Browser
{
    public class BrowserBookmarksBarItemTemplateSelector : DataTemplateSelector
    {
		#region Constants

		private static readonly ILogger s_Logger = LogHelper.GetLogger();
		#endregion

		#region PropertiesTemplates

		public DataTemplate BookmarkTemplate { get; set; }
        public DataTemplate BookmarkFolderTemplate { get; set; }

        #endregion

        #region Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is BrowserBookmarkViewModel)
            {
                return BookmarkTemplate;
            }

            if (item is BrowserBookmarkFolderViewModel)
            {
                return BookmarkFolderTemplate;
            }
            // Any other item, including null, is logged as an error and gets null, which leaves
            // WPF to use its default presentation for it.
            s_Logger.LogError("Unexpected ViewModel type");
			return null;
        }

		#endregion
	}
}
