using System;

namespace IxneVia.Client.BL.BrowserPlaces
{
    /// <summary>
    /// A bookmark or folder moved from one folder to another.
    /// </summary>
    public class BookmarkItemMovedEventArgs : EventArgs
    {
        public BookmarkItemMovedEventArgs(BrowserBookmarkItem i_Item, BrowserBookmarkFolder i_OriginFolder, BrowserBookmarkFolder i_TargetFolder)
        {
            Item = i_Item;
            OriginFolder = i_OriginFolder;
            TargetFolder = i_TargetFolder;
        }

        public BrowserBookmarkItem Item { get; private set; }
        public BrowserBookmarkFolder OriginFolder { get; private set; }
        public BrowserBookmarkFolder TargetFolder { get; private set; }
    }
}
