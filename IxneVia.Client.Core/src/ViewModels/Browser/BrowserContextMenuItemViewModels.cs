namespace IxneVia.Client.Core.ViewModels.Browser
{
    /// <summary>
    /// An item of the browser's context menu; BrowserContextMenuStyleSelector styles each kind.
    /// </summary>
    public abstract class BrowserContextMenuItemViewModel
    {
    }

    /// <summary>The text a menu without items shows.</summary>
    public class BrowserContextMenuEmptyItemViewModel : BrowserContextMenuItemViewModel
    {
    }

    public class BrowserContextMenuSeparatorItemViewModel : BrowserContextMenuItemViewModel
    {
    }

    /// <summary>An item that does something when clicked.</summary>
    public class BrowserContextMenuClickableItemViewModel : BrowserContextMenuItemViewModel
    {
    }

    /// <summary>An item that opens a submenu.</summary>
    public class BrowserContextMenuParentItemViewModel : BrowserContextMenuClickableItemViewModel
    {
    }

    /// <summary>An item that turns a setting on or off.</summary>
    public class BrowserContextToggleSettingMenuItemViewModel : BrowserContextMenuClickableItemViewModel
    {
    }

    /// <summary>A bookmark in the menu.</summary>
    public class BrowserContextMenuBookmarkViewModel : BrowserContextMenuClickableItemViewModel
    {
        public BrowserContextMenuBookmarkViewModel(BrowserBookmarkViewModel i_Bookmark)
        {
            Bookmark = i_Bookmark;
        }

        public BrowserBookmarkViewModel Bookmark { get; }
    }

    /// <summary>A bookmark folder in the menu, opening its bookmarks.</summary>
    public class BrowserContextMenuBookmarkFolderItemViewModel : BrowserContextMenuParentItemViewModel
    {
        public BrowserContextMenuBookmarkFolderItemViewModel(BrowserBookmarkFolderViewModel i_Folder)
        {
            Folder = i_Folder;
        }

        public BrowserBookmarkFolderViewModel Folder { get; }
    }
}
