using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.BL.BrowserPlaces;
using Xunit;

namespace IxneVia.Tests.BL.Framework
{
    public class BrowserAddressAutoCompleteTests
    {
        private static BrowserPlace place(string i_Url, string i_Title)
        {
            var result = new BrowserPlace(new BrowserPlace.UriDetails(new Uri(i_Url)));
            result.SetTitle(i_Title);
            return result;
        }

        private readonly BrowserPlace m_News = place("https://news.site.org/example", "News");
        private readonly BrowserPlace m_Example = place("https://www.example.com/page", "Example Page");

        [Fact]
        public void TheTypedSearchComesFirstThenHostMatchesBeforeOtherMatchesAndBookmarksAreMarked()
        {
            var bookmarks = new Dictionary<string, BrowserBookmark> { { m_Example.Signature, null } };

            List<AutoCompleteResult> results = BrowserAddressAutoComplete.GetAutoCompleteResults("example", new[] { m_News, m_Example }, bookmarks);

            Assert.Equal(new[] { "example", "https://www.example.com/page", "https://news.site.org/example" }, results.Select(r => r.FullUrl).ToArray());
            Assert.Equal(new[] { AutoCompleteResult.AutoCompleteResultTypes.Search, AutoCompleteResult.AutoCompleteResultTypes.Bookmark, AutoCompleteResult.AutoCompleteResultTypes.History },
                results.Select(r => r.AutoCompleteResultType).ToArray());
        }

        [Fact]
        public void AOneCharacterQueryOffersOnlyTheTypedText()
        {
            List<AutoCompleteResult> results = BrowserAddressAutoComplete.GetAutoCompleteResults("e", new[] { m_News, m_Example }, new Dictionary<string, BrowserBookmark>());

            Assert.Equal("e", results.Single().FullUrl);
        }

        [Fact]
        public void TypedTextEqualToAMatchMovesThatMatchToTheFrontOnce()
        {
            List<AutoCompleteResult> results = BrowserAddressAutoComplete.GetAutoCompleteResults("https://news.site.org/example", new[] { m_News, m_Example }, new Dictionary<string, BrowserBookmark>());

            Assert.Equal(1, results.Count(r => r.FullUrl == "https://news.site.org/example"));
            Assert.Equal("https://news.site.org/example", results[0].FullUrl);
            Assert.Equal(AutoCompleteResult.AutoCompleteResultTypes.History, results[0].AutoCompleteResultType);
        }

        [Fact]
        public void CleanUrlsDropPlainHttpAndTheSlashOfABareHost()
        {
            Assert.Equal("example.com", BrowserHelper.GetCleanUrl("http://example.com/"));
            Assert.Equal("example.com/a/", BrowserHelper.GetCleanUrl("http://example.com/a/"));
            Assert.Equal("https://example.com", BrowserHelper.GetCleanUrl("https://example.com/"));
        }
    }
}
