using System;
using System.Linq;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.BrowserPlaces;
using Xunit;

namespace IxneVia.Tests.BL.Framework
{
    public class BrowserPlacesManagerTests
    {
        [Fact]
        public void AVisitedPageIsOfferedAsHistoryThenAsBookmarkUntilItIsUnbookmarked()
        {
            string path = "/" + Guid.NewGuid().ToString("N");
            var uri = new Uri("https://bookmarks.test" + path);
            var manager = new BrowserPlacesManager();
            manager.EnsureInitialized();

            manager.AddHistoryRecord(uri, eVisitUrlType.TYPED_BY_USER);
            Assert.Equal(AutoCompleteResult.AutoCompleteResultTypes.History, manager.GetAutoCompletePlaces(path.Substring(1, 8)).Single(r => r.FullUrl == uri.ToString()).AutoCompleteResultType);

            BrowserBookmark bookmark = manager.Bookmark(uri, manager.GetDefaultFolderForNewBookmarks().Id, "Saved page");
            Assert.True(manager.GetIsUrlBookmarked(uri.ToString()));
            Assert.Equal(AutoCompleteResult.AutoCompleteResultTypes.Bookmark, manager.GetAutoCompletePlaces(path.Substring(1, 8)).Single(r => r.FullUrl == uri.ToString()).AutoCompleteResultType);

            manager.Unbookmark(bookmark.Id);
            Assert.False(manager.GetIsUrlBookmarked(uri.ToString()));
            Assert.Null(manager.GetBookmarkById(bookmark.Id));
        }
    }
}
