using IxneVia.Client.BL.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.BL.BrowserPlaces
{
    public static class BrowserAddressAutoComplete
    {
        public const int MAX_AUTOCOMPLETE_SUGGESTIONS = 6;

        public static List<AutoCompleteResult> GetAutoCompleteResults(string i_Query, IEnumerable<BrowserPlace> i_Places, Dictionary<string, BrowserBookmark> i_BookmarksByPlaceSignatures)
        {
            List<AutoCompleteResult> i_AutoCompleteResults = new List<AutoCompleteResult>();
            // Lowercased because matchKeywordsToPlace compares against lowercased URLs, hosts and
            // titles.
            string query = i_Query.ToLower();

            GeneralUtils.RemoveSubstringsFromStartIfExist(ref query, true, new string[] { "http://", "https://", "www." });

            // A one-character query skips place matching, so the typed-text row is the only
            // result.
            if (query.Length > 1)
            {
                List<AutoCompleteMatch> autoCompleteMatches = getMatchesByQuery(i_Places, query);
                if (autoCompleteMatches.Count > 0)
                {
                    i_AutoCompleteResults = getAutoCompleteResultsByMatches(autoCompleteMatches, i_BookmarksByPlaceSignatures);
                }
            }

            // Compares the untouched query, case included, with the cleaned URLs. A hit is moved
            // to the front instead of appearing twice.
            AutoCompleteResult searchAutoCompleteResult = i_AutoCompleteResults.FirstOrDefault(result => result.FullUrl == i_Query);
            if (searchAutoCompleteResult != null)
            {
                i_AutoCompleteResults.Remove(searchAutoCompleteResult);
            }
            else
            {
                bool isUriQuery = BrowserHelper.CheckIsTextUri(i_Query);
                // Text recognised as a URI becomes a History row with an empty title, and anything
                // else becomes a Search row.
                AutoCompleteResult.AutoCompleteResultTypes searchResultType = isUriQuery ? AutoCompleteResult.AutoCompleteResultTypes.History : AutoCompleteResult.AutoCompleteResultTypes.Search;
                string resultTitle = isUriQuery ? string.Empty : "Google search";
                searchAutoCompleteResult = new AutoCompleteResult
                {
                    FullUrl = i_Query,
                    AutoCompleteResultType = searchResultType,
                    Title = resultTitle
                };
            }

            i_AutoCompleteResults.Insert(0, searchAutoCompleteResult);

            // Matches were already capped at six before the query row went in, so seven rows can
            // exist here. For example, six matches plus a new query row make seven, and the last
            // match is dropped.
            if (i_AutoCompleteResults.Count > MAX_AUTOCOMPLETE_SUGGESTIONS)
            {
                i_AutoCompleteResults.RemoveRange(MAX_AUTOCOMPLETE_SUGGESTIONS, i_AutoCompleteResults.Count - MAX_AUTOCOMPLETE_SUGGESTIONS);
            }

            return i_AutoCompleteResults;
        }

        private static List<AutoCompleteResult> getAutoCompleteResultsByMatches(List<AutoCompleteMatch> autoCompleteMatches, Dictionary<string, BrowserBookmark> i_BookmarksByPlaceSignatures)
        {
            // The second sort is the main key. LINQ ordering is stable, so matches of equal
            // priority keep the order by aged score plus bonus. For example, a tier-3 match
            // scoring 50 comes before a tier-2 match scoring 500.
            return autoCompleteMatches.
                OrderByDescending(match => match.Place.AutoCompleteScore + match.ScoreBonus).
                OrderByDescending(match => match.AutoCompleteMatchPriority).
                Take(MAX_AUTOCOMPLETE_SUGGESTIONS).
                Select(autoCompleteMatch =>
                {
                    AutoCompleteResult.AutoCompleteResultTypes resultType;
                    // A place counts as a bookmark when its signature is a key in the dictionary.
                    if (i_BookmarksByPlaceSignatures.ContainsKey(autoCompleteMatch.Place.Signature))
                    {
                        resultType = AutoCompleteResult.AutoCompleteResultTypes.Bookmark;
                    }
                    else
                    {
                        resultType = AutoCompleteResult.AutoCompleteResultTypes.History;
                    }

                    return new AutoCompleteResult
                    {
                        FullUrl = BrowserHelper.GetCleanUrl(autoCompleteMatch.Place.FullUrl),
                        Title = autoCompleteMatch.Place.Title,
                        AutoCompleteResultType = resultType
                    };
                }).
                ToList();
        }

        private static List<AutoCompleteMatch> getMatchesByQuery(IEnumerable<BrowserPlace> i_Places, string i_Query)
        {
            List<AutoCompleteMatch> matches = new List<AutoCompleteMatch>();
            string query = i_Query.Trim();
            if (string.IsNullOrEmpty(query))
            {
                return matches;
            }

            // Splits on spaces only and drops empty entries, so "news  site" gives two keywords.
            string[] keywords = query.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (BrowserPlace place in i_Places)
            {
                int placeMatchScoreBonus;
                int keywordsMatched;
                bool wasMatchedToHostBeginning;
                matchKeywordsToPlace(keywords, place, out placeMatchScoreBonus, out keywordsMatched, out wasMatchedToHostBeginning);

                if (keywordsMatched > 0)
                {
                    AutoCompleteMatch.AutoCompleteMatchPriorities priority;
                    // Tier 3 needs a single keyword that hits the start of the host. With several
                    // keywords, matching all of them gives tier 2 even when one hits the host
                    // start. For example, "goo" on host "google.com/" is tier 3, and "goo mail"
                    // with both found is tier 2.
                    if (wasMatchedToHostBeginning && (keywords.Length == 1))
                    {
                        priority = AutoCompleteMatch.AutoCompleteMatchPriorities.ExactMatchToBeginning;
                    }
                    else if (keywordsMatched == keywords.Length)
                    {
                        priority = AutoCompleteMatch.AutoCompleteMatchPriorities.MatchAllKeywords;
                    }
                    else
                    {
                        priority = AutoCompleteMatch.AutoCompleteMatchPriorities.MatchSomeKeywords;
                    }

                    matches.Add(new AutoCompleteMatch
                    {
                        Place = place,
                        AutoCompleteMatchPriority = priority,
                        ScoreBonus = placeMatchScoreBonus
                    });
                }
            }

            return matches;
        }

        /// <summary>
        /// Scores each keyword on its own and sums the scores. A keyword in the URL earns 200 at
        /// the host start, 100 elsewhere in the host and 40 elsewhere in the URL. A title hit adds
        /// 140 at the start or 80 elsewhere. For example, "news" on host "news.site.com/" titled
        /// "News today" scores 200 + 140 = 340.
        /// </summary>
        private static void matchKeywordsToPlace(string[] keywords, BrowserPlace place, out int matchScoreBonus, out int keywordsMatched, out bool wasMatchedToHostBeginning)
        {
            matchScoreBonus = 0;
            keywordsMatched = 0;
            wasMatchedToHostBeginning = false;

            foreach (string keyword in keywords)
            {
                int keywordScore = 0;
                if (place.FullUrl.ToLower().Contains(keyword))
                {
                    string host = string.Empty;
                    if (place.DetailedUri != null)
                    {
                        // The appended slash lets a keyword such as "site.com/" still count as a
                        // host match.
                        host = place.DetailedUri.Host.ToLower() + '/';
                    }

                    if (host.Contains(keyword))
                    {
                        if (host.StartsWith(keyword))
                        {
                            keywordScore += 200;
                            wasMatchedToHostBeginning = true;
                        }
                        else
                        {
                            keywordScore += 100;
                        }
                    }
                    else
                    {
                        keywordScore += 40;
                    }
                }
                // Keywords of three characters or fewer are never checked against the title.
                if (keyword.Length > 3 && place.Title != null && place.Title.ToLower().Contains(keyword))
                {
                    if (place.Title.ToLower().StartsWith(keyword))
                    {
                        keywordScore += 140;
                    }
                    else
                    {
                        keywordScore += 80;
                    }
                }

                matchScoreBonus += keywordScore;

                if (keywordScore > 0)
                {
                    keywordsMatched += 1;
                }
            }
        }
    }
}
