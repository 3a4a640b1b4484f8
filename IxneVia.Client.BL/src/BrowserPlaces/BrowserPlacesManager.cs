/*
 * Keeps browser places (URLs keyed by a signature string), their visit history and a tree of
 * bookmark folders and bookmarks in memory, loads them from settings pages and saves them back,
 * and caches favicons as PNG files on disk. Bookmarks and history records point at a place through
 * the same signature, and a place is dropped once neither a bookmark nor a history record refers
 * to it. EnsureInitialized has to run before the other instance members, because it builds the
 * dictionaries they read. Initialization loads settings, migrates older data and adds default
 * bookmarks once. Bookmark edits update the id map, the signature map and the tree lists together,
 * then raise events ending with BookmarksChanged.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace IxneVia.Client.BL.BrowserPlaces
{
    public class BrowserPlacesManager
    {
        /// <summary>
        /// Floor applied to a bookmarked place's auto-complete score after every visit, so
        /// bookmarks rank at least this high however few bonus points they have gathered.
        /// </summary>
        private const double k_BookmarkMinimumScore = 1000;
        private static readonly IxneVia.Client.CommonUtils.Logging.ILogger s_Logger = IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger(false);
        private static Regex s_ProtocolPattern = new Regex(@"^\w*:\/\/");
        /// <summary>
        /// Owns every known place, keyed by the signature from UriDetails.GetUniqueSignature;
        /// history and bookmarks resolve their place through this key.
        /// </summary>
        private Dictionary<string, BrowserPlace> m_PlacesBySignatures;
        /// <summary>
        /// Holds at most one history record per place signature; a repeat visit updates that record
        /// instead of adding one.
        /// </summary>
        private Dictionary<string, BrowserHistory> m_HistoryByPlaceSignatures;
        /// <summary>
        /// Holds at most one bookmark per place, which is why Bookmark returns the existing
        /// bookmark instead of making a second one.
        /// </summary>
        private Dictionary<string, IxneVia.Client.BL.BrowserPlaces.BrowserBookmark> m_BookmarksByPlaceSignatures;
        /// <summary>
        /// Includes the predefined folders added by ensurePredefinedFoldersExist as well as the
        /// user's folders.
        /// </summary>
        private Dictionary<string, IxneVia.Client.BL.BrowserPlaces.BrowserBookmarkFolder> m_BookmarkFoldersByIds;
        private Dictionary<string, IxneVia.Client.BL.BrowserPlaces.BrowserBookmark> m_BookmarksByIds;
        /// <summary>
        /// Static so the static tryLoadBookmarkItem can read it while loading;
        /// initPredefinedFolders fills it before loading starts.
        /// </summary>
        private static Dictionary<string, string> m_PredefinedFoldersTitlesByIds;
        /// <summary>
        /// Set only at the end of initialize, so if initialize throws, the next EnsureInitialized
        /// call runs it again.
        /// </summary>
        private bool m_IsInitialized;

        public event EventHandler<BrowserBookmark> BookmarkAdded;
        /// <summary>
        /// Raised before the bookmark leaves its list and the maps, so handlers still see it in
        /// place.
        /// </summary>
        public event EventHandler<BrowserBookmark> BookmarkRemoving;
        public event EventHandler<BookmarkItemMovedEventArgs> BookmarkItemMoved;
        public event EventHandler<BrowserBookmarkFolder> BookmarkFolderAdded;
        public event EventHandler<BrowserBookmarkFolder> BookmarkFolderRemoving;
        /// <summary>
        /// Raised after every add, move and removal of a bookmark or folder; renames don't raise
        /// it.
        /// </summary>
        public event EventHandler BookmarksChanged;

        public void EnsureInitialized()
        {
            if (!m_IsInitialized)
            {
                initialize();
            }
        }

        /// <summary>
        /// History is trimmed first, so places that lose their last history record are removed
        /// before the icon sweep and their favicons count as unused.
        /// </summary>
        public void Cleanup()
        {
            removeOldHistory();
            removeUnusedIcons();
        }

        /// <summary>
        /// The bookmark tree is read and changed directly on the same settings page that
        /// saveToSettings saves, so only history and places are copied into it here.
        /// </summary>
        public void Save()
        {
            saveToSettings();
        }

        /// <summary>
        /// Repeated calls with URIs that produce the same signature return the same place object.
        /// </summary>
        public BrowserPlace GetOrCreateBrowserPlace(Uri i_Uri)
        {
            return getOrCreateBrowserPlace(i_Uri);
        }
        /// <summary>
        /// Never creates a place; returns null when the string is not an absolute URI or no place
        /// has its signature.
        /// </summary>
        public BrowserPlace GetPlaceByUrlOrDefault(string i_Url)
        {
            return getBrowserPlaceOrDefault(i_Url);
        }
        
        public IxneVia.Client.BL.BrowserPlaces.BrowserBookmark GetBookmarkById(string i_Id)
        {
            // The dictionary lookup throws ArgumentNullException on a null id; an unknown id
            // returns null.
            if (m_BookmarksByIds.TryGetValue(i_Id, out IxneVia.Client.BL.BrowserPlaces.BrowserBookmark result))
            {
                return result;
            }

            return null;
        }

        public IxneVia.Client.BL.BrowserPlaces.BrowserBookmark GetBookmarkByPlaceOrDefault(BrowserPlace i_BrowserPlace)
        {
            // The place must not be null, since its Signature is read directly.
            if (m_BookmarksByPlaceSignatures.TryGetValue(i_BrowserPlace.Signature, out IxneVia.Client.BL.BrowserPlaces.BrowserBookmark result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// A null place counts as not bookmarked, which lets GetIsUrlBookmarked pass through an
        /// unresolved URL.
        /// </summary>
        public bool GetIsPlaceBookmarked(BrowserPlace i_BrowserPlace)
        {
            if (i_BrowserPlace == null)
            {
                return false;
            }

            return m_BookmarksByPlaceSignatures.ContainsKey(i_BrowserPlace.Signature);
        }

        public bool GetIsUrlBookmarked(string i_Url)
        {
            if (i_Url == null)
            {
                return false;
            }

            // Unparseable or unknown URLs resolve to null, which GetIsPlaceBookmarked turns into
            // false.
            BrowserPlace place = getBrowserPlaceOrDefault(i_Url);
            return GetIsPlaceBookmarked(place);
        }

        public bool TryGetExistingBookmarkForPlace(BrowserPlace i_Place, out BrowserBookmark i_Bookmark)
        {
            // The out value is null on every false return.
            i_Bookmark = null;
            if (i_Place == null)
            {
                return false;
            }
            i_Bookmark = LoginSession.Instance.BrowserPlacesManager.GetBookmarkByPlaceOrDefault(i_Place);
            if (i_Bookmark == null)
            {
                return false;
            }
            return true;
        }

        public bool TryGetExistingBookmarkForUrl(string i_Url, out BrowserBookmark i_Bookmark)
        {
            i_Bookmark = null;
            if (i_Url == null)
            {
                return false;
            }
            BrowserPlace place = LoginSession.Instance.BrowserPlacesManager.GetPlaceByUrlOrDefault(i_Url);

            return TryGetExistingBookmarkForPlace(place, out i_Bookmark);
        }

        /// <summary>
        /// If the URI maps to the bookmark's current place, the bookmark keeps its id and is only
        /// moved and retitled; otherwise the old bookmark is removed and a new one with a fresh id
        /// is created for the new place.
        /// </summary>
        public IxneVia.Client.BL.BrowserPlaces.BrowserBookmark EditBookmark(string i_BookmarkId, string i_ParentFolderId, Uri i_Uri = null, string i_UserTitle =  null)
        {

            // The indexer throws KeyNotFoundException for an unknown bookmark id.
            BrowserBookmark bookmark = m_BookmarksByIds[i_BookmarkId];
            BrowserPlace placeToUse;

            if(i_Uri != null)
            {
                placeToUse = getOrCreateBrowserPlace(i_Uri);
            }
            else
            {
                placeToUse = bookmark.Place;
            }

            // Reference comparison works because getOrCreateBrowserPlace hands back the registered
            // object for a signature, so a URI with the same signature yields this same place.
            if(bookmark.Place == placeToUse)
            {
                if (!m_BookmarkFoldersByIds.TryGetValue(i_ParentFolderId, out BrowserBookmarkFolder parentFolder))
                {
                    throw new ArgumentException("Bookmark folder ID not found", "i_ParentFolderId");
                }
                moveBookmarkItem(i_ParentFolderId, bookmark);
                // The title is always overwritten, so passing null clears a custom title rather
                // than keeping it.
                bookmark.UserTitle = i_UserTitle;
                return bookmark;
            }
            // Removing first raises BookmarkRemoving and may drop the old place when it has no
            // history; the replacement then raises BookmarkAdded.
            Unbookmark(i_BookmarkId);
            return Bookmark(placeToUse, i_ParentFolderId, i_UserTitle);
        }

        public IxneVia.Client.BL.BrowserPlaces.BrowserBookmark Bookmark(Uri i_Uri, string i_ParentFolderId, string i_UserTitle = null)
        {
            if (i_Uri == null)
            {
                throw new ArgumentNullException("i_Url");
            }
            BrowserPlace place = getOrCreateBrowserPlace(i_Uri);
            return Bookmark(place, i_ParentFolderId, i_UserTitle);
        }

        public IxneVia.Client.BL.BrowserPlaces.BrowserBookmark Bookmark(BrowserPlace i_Place, string i_ParentFolderId, string i_UserTitle  =  null)
        {
            // The folder is checked before anything changes, so an unknown folder id leaves all
            // state untouched.
            if (!m_BookmarkFoldersByIds.TryGetValue(i_ParentFolderId, out BrowserBookmarkFolder parentFolder))
            {
                throw new ArgumentException("Bookmark folder ID not found", "i_ParentFolderId");
            }
            BrowserBookmark bookmark = null;
            // An already bookmarked place returns its existing bookmark as is: folder and title
            // arguments are ignored and no event is raised.
            if (m_BookmarksByPlaceSignatures.TryGetValue(i_Place.Signature, out bookmark))
            {
                return bookmark;
            }

            bookmark = new BrowserBookmark(i_Place, Guid.NewGuid().ToString(), i_UserTitle, DateTime.Now, parentFolder);
            
            m_BookmarksByPlaceSignatures.Add(i_Place.Signature, bookmark);
            m_BookmarksByIds.Add(bookmark.Id, bookmark);
            // parentFolder is non-null here, so this adds the bookmark at the end of that folder's
            // Children.
            getBookmarkItemParentOrRootList(bookmark).Add(bookmark);
            // Refreshing the folder's usage time puts it first in GetRecentBookmarkFolders, so it
            // becomes the default folder for the next bookmark.
            parentFolder.MarkAsJustUsed();
            notifyBookmarkAdded(bookmark);

            return bookmark;
        }

        /// <summary>
        /// Unlike the id overload, a place that is not bookmarked throws KeyNotFoundException here.
        /// </summary>
        public void Unbookmark(BrowserPlace i_Place)
        {
            if (i_Place == null)
            {
                throw new ArgumentNullException("i_Place");
            }
            if (!m_BookmarksByPlaceSignatures.TryGetValue(i_Place.Signature, out BrowserBookmark bookmark))
            {
                throw new KeyNotFoundException();
            }
            Unbookmark(bookmark.Id);
        }

        public void Unbookmark(string i_Id)
        {
            // An empty id is rejected with the same exception type as null.
            if (string.IsNullOrEmpty(i_Id))
            {
                throw new ArgumentNullException("i_Id");
            }

            // An unknown id is ignored without error, which RemoveBookmarkFolder-style callers and
            // EditBookmark rely on.
            if (!m_BookmarksByIds.TryGetValue(i_Id, out BrowserBookmark bookmarkToRemove))
            {
                return;
            }

            removeBookmark(bookmarkToRemove);
        }

        /// <summary>
        /// Only the title changes; no event is raised, so listeners of BookmarksChanged do not hear
        /// about renames.
        /// </summary>
        public void RenameBookmark(string i_BookmarkId, string i_NewUserTitle)
        {
            if (string.IsNullOrEmpty(i_BookmarkId))
            {
                throw new ArgumentNullException("i_BookmarkId");
            }

            if (!m_BookmarksByIds.TryGetValue(i_BookmarkId, out BrowserBookmark bookmark))
            {
                throw new ArgumentException("Bookmark ID not found", "i_BookmarkId");
            }

            bookmark.UserTitle = i_NewUserTitle;
        }

        /// <summary>
        /// A predefined folder's new title is replaced on the next load, because
        /// ensurePredefinedFoldersExist resets it.
        /// </summary>
        public void RenameFolder(string i_BookmarkFolderId, string i_NewUserTitle)
        {
            if (string.IsNullOrEmpty(i_BookmarkFolderId))
            {
                throw new ArgumentNullException("i_BookmarkFolderId");
            }

            if (!m_BookmarkFoldersByIds.TryGetValue(i_BookmarkFolderId, out BrowserBookmarkFolder bookmarkFolder))
            {
                throw new ArgumentException("Bookmark folder ID not found", "i_BookmarkFolderId");
            }

            bookmarkFolder.Title = i_NewUserTitle;
        }

        /// <summary>
        /// A null target folder id moves the bookmark to the root list of the tree.
        /// </summary>
        public void MoveBookmark(string i_BookmarkId, string i_NewParentFolderId)
        {
            if (string.IsNullOrEmpty(i_BookmarkId))
            {
                throw new ArgumentNullException("i_BookmarkId");
            }

            if (!m_BookmarksByIds.TryGetValue(i_BookmarkId, out BrowserBookmark bookmark))
            {
                throw new ArgumentException("Bookmark ID not found", "i_BookmarkId");
            }

            moveBookmarkItem(i_NewParentFolderId, bookmark);
        }

        public void MoveBookmarkFolder(string i_BookmarkFolderId, string i_NewParentFolderId)
        {
            if (string.IsNullOrEmpty(i_BookmarkFolderId))
            {
                throw new ArgumentNullException("i_BookmarkFolderId");
            }

            if (!m_BookmarkFoldersByIds.TryGetValue(i_BookmarkFolderId, out BrowserBookmarkFolder bookmarkFolder))
            {
                throw new ArgumentException("Bookmark folder ID not found", "i_BookmarkId");
            }

            moveBookmarkItem(i_NewParentFolderId, bookmarkFolder);
        }

        /// <summary>
        /// Shared by bookmark and folder moves; a null target id means the root list, while a
        /// non-null unknown id throws before anything changes.
        /// </summary>
        private void moveBookmarkItem(string i_NewParentFolderId, BrowserBookmarkItem i_BookmarkItem)
        {
            BrowserBookmarkFolder newParentFolder = null;
            if (i_NewParentFolderId != null && !m_BookmarkFoldersByIds.TryGetValue(i_NewParentFolderId, out newParentFolder))
            {
                throw new ArgumentException("Bookmark folder ID not found", "i_NewParentFolderId");
            }

            BrowserBookmarkFolder parentFolder = i_BookmarkItem.ParentFolder;
            // Staying in the same parent, including root to root with both null, is a no-op with
            // no event.
            if (parentFolder == newParentFolder)
            {
                return;
            }

            // The old list must be taken while ParentFolder still points at the old parent, since
            // getBookmarkItemParentOrRootList chooses the list from ParentFolder.
            List<BrowserBookmarkItem> oldBookmarkItemsList = getBookmarkItemParentOrRootList(i_BookmarkItem);
            oldBookmarkItemsList.Remove(i_BookmarkItem);

            i_BookmarkItem.ParentFolder = newParentFolder;

            List<BrowserBookmarkItem> newBookmarkItemsList = getBookmarkItemParentOrRootList(i_BookmarkItem);
            // The item is appended, so it ends up last in its new folder.
            newBookmarkItemsList.Add(i_BookmarkItem);
            if(newParentFolder != null)
            {
                newParentFolder.MarkAsJustUsed();
            }

            // The event arguments receive the origin folder before the target, in the opposite
            // order from this method's parameters.
            notifyBookmarkItemMoved(i_BookmarkItem, newParentFolder, parentFolder);
        }

        public IxneVia.Client.BL.BrowserPlaces.BrowserBookmarkFolder GetBookmarkFolderById(string i_Id)
        {
            // Unknown ids give null; a null id throws from the dictionary lookup.
            IxneVia.Client.BL.BrowserPlaces.BrowserBookmarkFolder result = null;
            m_BookmarkFoldersByIds.TryGetValue(i_Id, out result);
            return result;
        }

        public List<BrowserBookmarkItem> GetAllBookmarkItems()
        {
            // Returns the root-level list of the tree; items inside folders are reached through
            // each folder's Children.
            return BrowserBookmarksStructure;
        }

        public IxneVia.Client.BL.BrowserPlaces.BrowserBookmarkFolder GetBookmarksBarPredefinedFolder()
        {
            return GetBookmarkFolderById(k_BookmarksBarId);
        }

        public IxneVia.Client.BL.BrowserPlaces.BrowserBookmarkFolder GetOtherBookmarksPredefinedFolder()
        {
            return GetBookmarkFolderById(k_OtherBookmarksId);
        }

        /// <summary>
        /// returns the most recently used folder, or bookmarks bar if none exist
        /// </summary>
        public IxneVia.Client.BL.BrowserPlaces.BrowserBookmarkFolder GetDefaultFolderForNewBookmarks()
        {
            // Predefined folders are also in the folder map, so the fallback is reached only when
            // that map is empty.
            BrowserBookmarkFolder defaultFolder = GetRecentBookmarkFolders().FirstOrDefault();
            if(defaultFolder == null)
            {
                defaultFolder = GetBookmarksBarPredefinedFolder();
            }

            return defaultFolder;
        }

        public List<IxneVia.Client.BL.BrowserPlaces.BrowserBookmarkFolder> GetRecentBookmarkFolders()
        {
            const int numOfFolders = 7;
            // Sorted by LatestUsageDateTime newest first and cut to at most seven; with three
            // folders all three come back.
            return m_BookmarkFoldersByIds.Values.OrderByDescending(x => x.LatestUsageDateTime).Take(numOfFolders).ToList();
        }

        public BrowserBookmarkFolder CreateBookmarkFolder(string i_Title, string i_ParentFolderId = null)
        {
            BrowserBookmarkFolder parentFolder = null;
            // A null parent id creates the folder at the root of the tree; an unknown id throws
            // before anything changes.
            if (i_ParentFolderId != null && !m_BookmarkFoldersByIds.TryGetValue(i_ParentFolderId, out parentFolder))
            {
                throw new ArgumentException("Bookmark folder ID not found", "i_NewParentFolderId");
            }

            string id = Guid.NewGuid().ToString();
            // Passes false in the position where ensurePredefinedFoldersExist passes true for its
            // folders.
            BrowserBookmarkFolder newBookmarkFolder = new BrowserBookmarkFolder(id, i_Title, false, parentFolder, DateTime.Now);
            m_BookmarkFoldersByIds.Add(id, newBookmarkFolder);
            getBookmarkItemParentOrRootList(newBookmarkFolder).Add(newBookmarkFolder);

            notifyBookmarkFolderAdded(newBookmarkFolder);
            return newBookmarkFolder;
        }

        public void RemoveBookmarkFolder(string i_BookmarkFolderId)
        {
            // An unknown id is ignored, matching Unbookmark(string).
            if (!m_BookmarkFoldersByIds.TryGetValue(i_BookmarkFolderId, out BrowserBookmarkFolder bookmarkFolderToRemove))
            {
                return;
            }

            RemoveBookmarkFolder(bookmarkFolderToRemove);
        }

        public void RemoveBookmarkFolder(BrowserBookmarkFolder i_BookmarkFolder)
        {
            // Iterates over a copy because removeBookmark and the nested folder removals take
            // items out of this folder's Children, which would break a foreach over the live list.
            List<BrowserBookmarkItem> originalList = new List<BrowserBookmarkItem>(i_BookmarkFolder.Children);
            foreach (BrowserBookmarkItem bookmarkItem in originalList)
            {
                if(bookmarkItem is BrowserBookmarkFolder)
                {
                    // Recursion empties nested folders depth first, so handlers receive
                    // BookmarkRemoving for each bookmark before BookmarkFolderRemoving for its
                    // folder.
                    RemoveBookmarkFolder(((BrowserBookmarkFolder)bookmarkItem));
                }
                else if (bookmarkItem is BrowserBookmark)
                {
                    removeBookmark(((BrowserBookmark)bookmarkItem));
                }
                else
                {
                    // Only bookmarks and folders are handled; any other item type stops the
                    // removal with an exception.
                    throw new NotImplementedException();
                }
            }

            // Raised after the children are gone but while the folder is still in its parent's
            // list.
            BookmarkFolderRemoving?.Invoke(this, i_BookmarkFolder);
            List<BrowserBookmarkItem> oldBookmarkItemsList = getBookmarkItemParentOrRootList(i_BookmarkFolder);
            oldBookmarkItemsList.Remove(i_BookmarkFolder);
            m_BookmarkFoldersByIds.Remove(i_BookmarkFolder.Id);

            // BookmarksChanged fires here once per folder, in addition to the firings from every
            // removed bookmark.
            notifyBookmarksChanged();
        }

        public void ClearHistory()
        {
            // Keys are copied because removeHistoryRecord removes entries from the dictionary
            // being walked; bookmarked places survive, places only in history are dropped.
            List<string> allSignatures = new List<string>(m_HistoryByPlaceSignatures.Keys);
            foreach (var placeSignature in allSignatures)
            {
                removeHistoryRecord(placeSignature);
            }
        }

        public void AddHistoryRecord(Uri i_Uri, eVisitUrlType i_VisitUrlType)
        {
            if (i_Uri == null)
            {
                throw new ArgumentNullException("i_Uri");
            }

            // Creates the place on a first visit, so a visit also registers a new place.
            BrowserPlace place = getOrCreateBrowserPlace(i_Uri);
            addHistoryRecord(place, i_VisitUrlType);
        }

        public List<AutoCompleteResult> GetAutoCompletePlaces(string i_Query)
        {
            // Scoring and matching are done by BrowserAddressAutoComplete over all places, with
            // the bookmark map passed along so it can tell which places are bookmarked.
            return BrowserAddressAutoComplete.GetAutoCompleteResults(i_Query, m_PlacesBySignatures.Values, m_BookmarksByPlaceSignatures);
        }

        public void UpdateTitleForPlace(BrowserPlace i_Place, string i_Title)
        {
            if (i_Place == null)
            {
                throw new System.ArgumentNullException("i_Place");
            }

            i_Place.SetTitle(i_Title);
        }

        /// <summary>
        /// The cache file is written on a background copy of the bitmap; save errors are logged
        /// inside, so FaviconUrl is still set when the write fails.
        /// </summary>
        public async Task UpdateFaviconForPlaceAsync(BrowserPlace i_Place, string i_FaviconUrl, Bitmap i_Favicon)
        {
            if (i_Place == null)
            {
                throw new System.ArgumentNullException("i_Place");
            }
            if (i_FaviconUrl == null)
            {
                throw new System.ArgumentNullException("i_FaviconUrl");
            }
            if (i_Favicon == null)
            {
                throw new System.ArgumentNullException("i_Favicon");
            }

            await UpdateFaviconCacheForFaviconUrlAsync(i_FaviconUrl, i_Favicon);

            i_Place.FaviconUrl = i_FaviconUrl;
        }

        /// <summary>
        /// Blocking variant: a cached icon less than a day old wins, otherwise the icon is
        /// downloaded synchronously; a network fetch here is not written to the cache.
        /// </summary>
        public static bool TryFetchFaviconForUrl(string i_Url, out Bitmap i_Favicon)
        {
            if (i_Url == null)
            {
                i_Favicon = null;
                return false;
            }
            else if (tryFetchFaviconFromCache(i_Url, out i_Favicon))
            {
                return true;
            }
            else if (tryFetchFaviconFromNet(i_Url, out i_Favicon))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Async variant of TryFetchFaviconForUrl that also stores a downloaded icon in the cache
        /// file keyed by the same URL.
        /// </summary>
        public static async Task<Bitmap> FetchFaviconForUrlOrDefaultAsync(string i_Url)
        {
            if (i_Url == null)
            {
                return null;
            }
            if (tryFetchFaviconFromCache(i_Url, out Bitmap bitmap))
            {
                return bitmap;
            }

            bitmap = await fetchFaviconFromNetOrDefaultAsync(i_Url);
            if(bitmap != null)
            {
                UpdateFaviconCacheForFaviconUrlAsync(i_Url, bitmap);
            }
            return bitmap;
        }

        private void removeOldHistory()
        {
            // Keeps the 500 most recently visited places; with 650 records, 150 are removed,
            // oldest first.
            int numberOfItemsToStay = 500;
            // At or below 500 records this is zero or negative, and Take then yields nothing, so
            // nothing is removed.
            int numberOfItemsToRemove = m_HistoryByPlaceSignatures.Count - numberOfItemsToStay;
            if (m_HistoryByPlaceSignatures.Count > 0)
            {
                // OrderBy sorts by LatestVisitDate ascending, so the oldest visits come first and
                // are the ones taken.
                IEnumerable<BrowserHistory> descending = m_HistoryByPlaceSignatures.Values.OrderBy(x => x.LatestVisitDate);
                List<BrowserHistory> descendingList = descending.ToList();

                foreach (BrowserHistory history in descendingList.Take(numberOfItemsToRemove))
                {
                    removeHistoryRecord(history.PlaceSignature);
                }
            }
        }

        /// <summary>
        /// Deletes every file in the icon cache folder whose path is not the cache path of some
        /// place's FaviconUrl; a file that can't be deleted is logged and skipped.
        /// </summary>
        private void removeUnusedIcons()
        {
            if (!Directory.Exists(SettingsManager.BrowserIconCacheFolder))
            {
                //there is not cache yet
                return;
            }

            HashSet<string> usedIcons = new HashSet<string>();
            foreach(BrowserPlace place in m_PlacesBySignatures.Values)
            {
                if(place.FaviconUrl != null)
                {
                    // The path must be built the same way as in the cache writer so it compares
                    // equal to the file paths listed from the folder.
                    usedIcons.Add(getIconPathByUrl(place.FaviconUrl));
                }
            }

            // Directory.GetFiles returns paths joined with the same folder string that
            // getIconPathByUrl uses, so the set lookup compares like with like.
            string[] cachedFiles = Directory.GetFiles(SettingsManager.BrowserIconCacheFolder);
            foreach (string cachedFile in cachedFiles)
            {
                if(!usedIcons.Contains(cachedFile))
                {
                    try
                    {
                        File.Delete(cachedFile);
                    }
                    catch
                    {
                        s_Logger.LogWarning("Couldn't delete unused icon");
                    }
                }
            }
        }

        /// <summary>
        /// The tree's root list lives on the browser places settings page, so changes to it are
        /// saved with that page.
        /// </summary>
        private static List<BrowserBookmarkItem> BrowserBookmarksStructure
        {
            get { return IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticSettingsPageBrowserPlaces.BrowserBookmarksStructure.Value; }
        }

        /// <summary>
        /// Fixed ids let predefined folders be recognized on load; their titles come from
        /// m_PredefinedFoldersTitlesByIds and are reapplied each load.
        /// </summary>
        private const string k_BookmarksBarId = "BookmarksBar";
        private const string k_BookmarksBarTitle = "Bookmarks bar";
        private const string k_OtherBookmarksId = "OtherBookmarks";
        private const string k_OtherBookmarksTitle = "Other bookmarks";
        public const string k_NewFolderDefaultTitle = "New folder";


        /// <summary>
        /// Root-level items have a null ParentFolder, so their list is the tree's root list.
        /// </summary>
        private List<BrowserBookmarkItem> getBookmarkItemParentOrRootList(BrowserBookmarkItem i_BrowserBookmarkItem)
        {
            if (i_BrowserBookmarkItem.ParentFolder != null)
            {
                return i_BrowserBookmarkItem.ParentFolder.Children;
            }

            return BrowserBookmarksStructure;
        }

        private void initialize()
        {
            // Must run before loadFromSettings, because loading marks predefined folders and
            // ensures they exist by reading this map.
            initPredefinedFolders();
            loadFromSettings();
            if(importOldHistoryIfNecessary() || addDefaultBookmarksIfNecessary() || updatePlacesIfNecessary())
            {
                saveToSettings();
            }

            m_IsInitialized = true;
        }

        /// <summary>
        /// ensures that all BrowserPlaces in the collection are valid versions of BrowserPlace
        /// places that fails transformation will be deleted
        /// data loaded from the settings file may have place objects of old versions
        /// </summary>
        private bool updatePlacesIfNecessary()
        {
            bool anyUpdates = false;
            List<string> signaturesToUpdate = new List<string>();
            foreach (var place in m_PlacesBySignatures)
            {
                BrowserPlace browserPlace = place.Value;
                // check if place needs to be updated to the new signature 
                //(place would have the new DetailedUri property and a new signature format of masking sshmash username symbol '@')
                if (browserPlace.DetailedUri.Scheme == null || browserPlace.Signature.Split('|').Length < 4)
                {
                    signaturesToUpdate.Add(place.Key);
                }
            }

            foreach (string placeKey in signaturesToUpdate)
            {
                bool success;
                // Each place is updated on its own, so one failure is logged and the rest still go
                // through; a failed place keeps its old key.
                try
                {
                    success = updatePlaceSignature(placeKey);
                }
                catch
                {
                    s_Logger.LogWarning("Failed to update place signature", placeKey);
                    success = false;
                }

                // Any successful update makes initialize save the settings.
                if (success)
                {
                    anyUpdates = true;
                }
            }

            return anyUpdates;
        }

        /// <summary>
        /// construct DetailedUri from FullUrl property and update the signature
        /// </summary>
        private bool updatePlaceSignature(string i_PlaceSignatureKey)
        {
            // The key always comes from the dictionary's own keys, so this lookup finds a place.
            BrowserPlace browserPlace = m_PlacesBySignatures[i_PlaceSignatureKey];
            
            Uri newUri = null;
            // A FullUrl that can't be parsed leaves the place unchanged under its old key and
            // counts as not updated.
            if (!BrowserHelper.TryGetUriByText(browserPlace.FullUrl, out newUri, false))
            {
                s_Logger.LogWarning("Failed to update BrowserPlace to new format", browserPlace);
                return false;
            }
            string oldSignature = i_PlaceSignatureKey;
            // Details are replaced first because the new signature is computed from them.
            browserPlace.DetailedUri = new BrowserPlace.UriDetails(newUri);
            string newSignature = browserPlace.DetailedUri.GetUniqueSignature();
            browserPlace.Signature = newSignature;

            // An unchanged signature needs no rekeying but still reports success, which makes
            // initialize save.
            if (oldSignature == newSignature)
            {
                return true;
            }

            // The place, its bookmark and its history are each moved from the old key to the new
            // one, so all three maps still share one key per place.
            m_PlacesBySignatures.Remove(i_PlaceSignatureKey);
            m_PlacesBySignatures[newSignature] = browserPlace;

            BrowserBookmark existingBookmark;
            if (m_BookmarksByPlaceSignatures.TryGetValue(oldSignature, out existingBookmark))
            {
                m_BookmarksByPlaceSignatures.Remove(oldSignature);
                m_BookmarksByPlaceSignatures[newSignature] = existingBookmark;
                // Asks the bookmark to refresh its stored signature from its place, so the
                // bookmark matches its new key.
                existingBookmark.UpdatePlaceSignatureByPlace();
            }

            BrowserHistory matchingHistory;
            if (m_HistoryByPlaceSignatures.TryGetValue(oldSignature, out matchingHistory))
            {
                m_HistoryByPlaceSignatures.Remove(oldSignature);
                m_HistoryByPlaceSignatures[newSignature] = matchingHistory;
                matchingHistory.UpdatePlaceSignatureByPlace();
            }

            return true;
        }


        /// <summary>
        /// Runs once per settings store: the flag set at the end stops later runs, and it is saved
        /// with the same page by saveToSettings.
        /// </summary>
        private bool addDefaultBookmarksIfNecessary()
        {
            if (!Client.BL.Framework.Settings.SettingsBL.StaticSettingsPageBrowserPlaces.WereDefaultBookmarksAdded.Value)
            {
                BrowserBookmarkFolder bookmarksBarFolder = GetBookmarksBarPredefinedFolder();
                // The default bookmarks go into a new folder inside the bookmarks bar.
                BrowserBookmarkFolder ixneviaBdFolder = CreateBookmarkFolder("Ixnevia", bookmarksBarFolder.Id);
                BrowserPlace ixneviaChangelogPlace = getOrCreateBrowserPlace(new Uri("https://medium.com/ixnevia/tagged/releases"));
                BrowserPlace ixneviaSupportPlace = getOrCreateBrowserPlace(new Uri("https://support.vendor.example/"));
                BrowserPlace ixneviaFacebookPlace = getOrCreateBrowserPlace(new Uri("https://www.facebook.com/Ixnevia/"));
                BrowserPlace ixneviaTwitterPlace = getOrCreateBrowserPlace(new Uri("https://twitter.com/theixnevia"));
                BrowserPlace ixneviaRedditPlace = getOrCreateBrowserPlace(new Uri("https://www.reddit.com/r/Ixnevia"));

                // Favicon URLs are set up front so these bookmarks can show icons before the pages
                // are ever visited.
                ixneviaChangelogPlace.FaviconUrl = "https://www.vendor.example/favicon.ico";
                ixneviaSupportPlace.FaviconUrl = "https://www.vendor.example/favicon.png";
                ixneviaFacebookPlace.FaviconUrl = "https://www.facebook.com/rsrc.php/yl/r/H3nktOa7ZMg.ico";
                ixneviaTwitterPlace.FaviconUrl = "https://abs.twimg.com/favicons/favicon.ico";
                ixneviaRedditPlace.FaviconUrl = "https://www.redditstatic.com/favicon.ico";

                // Bookmark returns any existing bookmark unchanged, so a place the user already
                // bookmarked is not moved into this folder.
                Bookmark(ixneviaChangelogPlace, ixneviaBdFolder.Id, "Ixnevia | Release Notes");
                Bookmark(ixneviaSupportPlace, ixneviaBdFolder.Id, "Ixnevia | Support");
                Bookmark(ixneviaFacebookPlace, ixneviaBdFolder.Id, "Ixnevia | Facebook");
                Bookmark(ixneviaTwitterPlace, ixneviaBdFolder.Id, "Ixnevia | Twitter");
                Bookmark(ixneviaRedditPlace, ixneviaBdFolder.Id, "Ixnevia | Reddit");
                Client.BL.Framework.Settings.SettingsBL.StaticSettingsPageBrowserPlaces.WereDefaultBookmarksAdded.Value = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilt on every initialize; the dictionary holds the two predefined folder ids with
        /// their display titles.
        /// </summary>
        private static void initPredefinedFolders()
        {
            m_PredefinedFoldersTitlesByIds = new Dictionary<string, string>
            {
                { k_BookmarksBarId, k_BookmarksBarTitle},
                {k_OtherBookmarksId, k_OtherBookmarksTitle }
            };
        }

        /// <summary>
        /// Converts the old history list into places and history records, then clears the old list
        /// and saves it, so the import runs only once.
        /// </summary>
        private bool importOldHistoryIfNecessary()
        {
            bool hasChanges = false;

            // import history from old format if necessary
            SettingsBL.StaticSettingsPageBrowserHistory.ReloadSync();
            // A null list means there is nothing to import and no change is reported.
            if (SettingsBL.StaticSettingsPageBrowserHistory.LocalHistoryUrls.Value != null)
            {
                hasChanges = true;
                // import old history to new settings
                foreach (var history in SettingsBL.StaticSettingsPageBrowserHistory.LocalHistoryUrls.Value)
                {
                    string url = history.FullUrl;
                    // Old entries may lack a scheme; without one Uri.TryCreate with
                    // UriKind.Absolute would reject them.
                    addHttpToUrlIfNoProtocol(ref url);

                    Uri uri;
                    // Entries that still don't parse are logged and skipped, so one bad entry
                    // doesn't stop the import.
                    if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                    {
                        s_Logger.LogWarning("Invalid url: " + url);
                        continue;
                    }

                    BrowserPlace place = getOrCreateBrowserPlace(uri);
                    // The old title overwrites any title the place already had.
                    place.SetTitle(history.Title);

                    BrowserHistory browserHistory = null;
                    // Several old entries with the same signature share one history record.
                    if (!m_HistoryByPlaceSignatures.TryGetValue(place.Signature, out browserHistory))
                    {
                        browserHistory = new BrowserHistory(place);
                        m_HistoryByPlaceSignatures.Add(place.Signature, browserHistory);
                    }
                    place.AutoCompleteScore = history.LastCalculatedScore;
                    // Turns the old day count into a date; if DaysSince2010 is 5000 and
                    // LastCalculatedDate is 4990, the score is dated ten days before now.
                    place.LatestScoreCalculationDate = DateTime.Now - TimeSpan.FromDays(LocalHistoryUrl.DaysSince2010 - history.LastCalculatedDate);
                }

                SettingsBL.StaticSettingsPageBrowserHistory.LocalHistoryUrls.Value = null;
                SettingsBL.StaticSettingsPageBrowserHistory.SaveSync();
            }

            return hasChanges;
        }

        /// <summary>
        /// Changes the caller's string in place through ref.
        /// </summary>
        private static void addHttpToUrlIfNoProtocol(ref string i_url)
        {
            if (!s_ProtocolPattern.IsMatch(i_url))
            {
                i_url = "http://" + i_url;
            }
        }

        private void removeBookmark(BrowserBookmark i_BrowserBookmark)
        {
            // Handlers see the bookmark still in its list and maps.
            BookmarkRemoving?.Invoke(this, i_BrowserBookmark);
            List<BrowserBookmarkItem> oldBookmarkItemsList = getBookmarkItemParentOrRootList(i_BrowserBookmark);
            oldBookmarkItemsList.Remove(i_BrowserBookmark);
            m_BookmarksByIds.Remove(i_BrowserBookmark.Id);
            // The map entry must go before removePlaceIfUnused, which checks this map to decide
            // whether the place is still needed.
            m_BookmarksByPlaceSignatures.Remove(i_BrowserBookmark.PlaceSignature);
            // The place is kept if it still has a history record, so history and auto-complete
            // still find it.
            removePlaceIfUnused(i_BrowserBookmark.PlaceSignature);

            notifyBookmarksChanged();
        }

        /// <summary>
        /// Each notify method raises its specific event first and then BookmarksChanged, so general
        /// listeners run after specific ones.
        /// </summary>
        private void notifyBookmarkAdded(BrowserBookmark bookmark)
        {
            BookmarkAdded?.Invoke(this, bookmark);
            notifyBookmarksChanged();
        }

        private void notifyBookmarkItemMoved(BrowserBookmarkItem i_BookmarkItem, BrowserBookmarkFolder targetFolder, BrowserBookmarkFolder originFolder)
        {
            BookmarkItemMoved?.Invoke(this, new BookmarkItemMovedEventArgs(i_BookmarkItem, originFolder, targetFolder));
            notifyBookmarksChanged();
        }

        private void notifyBookmarkFolderAdded(BrowserBookmarkFolder newBrowserBookmarkFolder)
        {
            BookmarkFolderAdded?.Invoke(this, newBrowserBookmarkFolder);
            notifyBookmarksChanged();
        }

        private void notifyBookmarksChanged()
        {
            BookmarksChanged?.Invoke(this, EventArgs.Empty);
        }

        private void removePlaceIfUnused(string i_PlaceSignature)
        {
            // A place stays while a bookmark or a history record still uses its signature.
            if (!m_BookmarksByPlaceSignatures.ContainsKey(i_PlaceSignature)
                && !m_HistoryByPlaceSignatures.ContainsKey(i_PlaceSignature))
            {
                m_PlacesBySignatures.Remove(i_PlaceSignature);
            }
        }

        private void removeHistoryRecord(string i_HistoryPlaceSignature)
        {
            // Removing a signature that is not present is a no-op for the dictionary, but the
            // place check still runs.
            m_HistoryByPlaceSignatures.Remove(i_HistoryPlaceSignature);
            removePlaceIfUnused(i_HistoryPlaceSignature);
        }

        private BrowserPlace getOrCreateBrowserPlace(Uri i_Uri)
        {
            // The signature is computed from the same details object the new place is built from.
            BrowserPlace.UriDetails detailedUri = new BrowserPlace.UriDetails(i_Uri);
            string placeSignature = detailedUri.GetUniqueSignature();
            BrowserPlace place = null;
            if (!m_PlacesBySignatures.TryGetValue(placeSignature, out place))
            {
                place = new BrowserPlace(detailedUri);
                m_PlacesBySignatures.Add(placeSignature, place);
            }
            return place;
        }

        private BrowserPlace getBrowserPlaceOrDefault(string i_Url)
        {
            Uri uri;
            // Relative or malformed URLs give null rather than an exception.
            if (!Uri.TryCreate(i_Url, UriKind.Absolute, out uri))
            {
                return null;
            }

            return getBrowserPlaceOrDefault(uri);
        }

        private BrowserPlace getBrowserPlaceOrDefault(Uri i_Uri)
        {
            // Looks up only; unlike getOrCreateBrowserPlace, no place is added when none matches.
            string signature = BrowserPlace.UriDetails.GetUniqueSignatureForUri(i_Uri);
            m_PlacesBySignatures.TryGetValue(signature, out BrowserPlace place);
            return place;
        }

        private void addHistoryRecord(BrowserPlace i_Place, eVisitUrlType i_VisitUrlType)
        {
            BrowserHistory matchingHistory = null;
            // A first visit creates the record and starts the score from zero; a repeat visit
            // first ages the existing score with RefreshScoreAging before the bonus is added.
            if (!m_HistoryByPlaceSignatures.TryGetValue(i_Place.Signature, out matchingHistory))
            {
                matchingHistory = new BrowserHistory(i_Place);
                m_HistoryByPlaceSignatures.Add(i_Place.Signature, matchingHistory);
                i_Place.AutoCompleteScore = 0;
            }
            else
            {
                i_Place.RefreshScoreAging();
            }

            // The score date and visit date are both stamped with the current time, after the
            // bonus is applied.
            i_Place.AutoCompleteScore = calculateNewScoreAfterVisit(i_Place, i_VisitUrlType, i_Place.AutoCompleteScore);
            i_Place.LatestScoreCalculationDate = DateTime.Now;
            matchingHistory.LatestVisitDate = DateTime.Now;
        }

        /// <summary>
        /// Adds the visit bonus and then lifts bookmarked places to the floor; a bookmarked place
        /// at 50 visited by typing gets 50 + 140 = 190, raised to 1000, while an unbookmarked place
        /// at 300 accepted from auto-complete becomes 500.
        /// </summary>
        private double calculateNewScoreAfterVisit(BrowserPlace i_Place, eVisitUrlType i_VisitUrlType, double i_CurrentScore)
        {
            bool isBookmarked = m_BookmarksByPlaceSignatures.ContainsKey(i_Place.Signature);
            int visitBonus = getCurrentVisitBonusScore(i_VisitUrlType, isBookmarked);
            i_CurrentScore += visitBonus;
            // The floor is applied on every visit to a bookmarked place, so its score never stays
            // below 1000 after a visit.
            if (isBookmarked)
            {
                i_CurrentScore = Math.Max(i_CurrentScore, k_BookmarkMinimumScore);
            }

            return i_CurrentScore;
        }

        /// <summary>
        /// Typed and auto-complete visits earn points, with 20 extra when bookmarked; refreshes,
        /// link clicks and any other type earn nothing.
        /// </summary>
        private static int getCurrentVisitBonusScore(eVisitUrlType i_VisitUrlType, bool i_IsBookmarked)
        {
            int score = 0;
            switch(i_VisitUrlType)
            {
                case eVisitUrlType.TYPED_BY_USER:
                    score = 120;
                    if(i_IsBookmarked)
                    {
                        score += 20;
                    }
                    break;
                case eVisitUrlType.AUTO_COMPLETE_ACCEPT:
                    score = 200;
                    if (i_IsBookmarked)
                    {
                        score += 20;
                    }
                    break;
                case eVisitUrlType.REFRESH_URL:
                case eVisitUrlType.LINKED_ANCHOR:
                default:
                    score = 0;
                    break;
            }

            return score;
        }

        private void loadFromSettings()
        {
            // Reloads the page from storage so loading reads the stored values rather than
            // anything held in memory.
            SettingsBL.StaticSettingsPageBrowserPlaces.ReloadSync();

            // load places
            m_PlacesBySignatures = loadPlaces();

            // load history
            m_HistoryByPlaceSignatures = loadHistory(m_PlacesBySignatures);

            // load bookmarks
            loadBookmarks(m_PlacesBySignatures, out m_BookmarksByPlaceSignatures, out m_BookmarksByIds, out m_BookmarkFoldersByIds);
            // Runs after bookmarks load so existing predefined folders are found and only missing
            // ones are created.
            ensurePredefinedFoldersExist();
        }

        private void ensurePredefinedFoldersExist()
        {
            foreach (string id in m_PredefinedFoldersTitlesByIds.Keys)
            {
                BrowserBookmarkFolder folder = GetBookmarkFolderById(id);
                if(folder == null)
                {
                    // A missing predefined folder is recreated at the root of the tree, flagged as
                    // predefined, with its title from the map.
                    BrowserBookmarkFolder newFolder = new BrowserBookmarkFolder(id, m_PredefinedFoldersTitlesByIds[id], true, null, DateTime.Now);
                    m_BookmarkFoldersByIds.Add(id, newFolder);
                    getBookmarkItemParentOrRootList(newFolder).Add(newFolder);
                }
                else
                {
                    // ensure translated title
                    folder.Title = m_PredefinedFoldersTitlesByIds[id];
                }
            }
        }

        private void saveToSettings()
        {
            // History and places are copied into the page as new lists; the bookmark tree is
            // already on this page.
            Framework.Settings.SettingsBL.StaticSettingsPageBrowserPlaces.BrowserHistory.Value = m_HistoryByPlaceSignatures.Values.ToList();
            Framework.Settings.SettingsBL.StaticSettingsPageBrowserPlaces.BrowserPlaces.Value = m_PlacesBySignatures.Values.ToList();
            // Starts saving the whole page, which also holds the bookmark tree and the
            // default-bookmarks flag, and returns without waiting for the write to finish.
            Framework.Settings.SettingsBL.StaticSettingsPageBrowserPlaces.SaveAsync();
        }

        private static void loadBookmarks(Dictionary<string, BrowserPlace> i_BrowserPlacesBySignatures, out Dictionary<string, IxneVia.Client.BL.BrowserPlaces.BrowserBookmark> i_BrowserBookmarksByPlaceSignatures, out Dictionary<string, IxneVia.Client.BL.BrowserPlaces.BrowserBookmark> i_BrowserBookmarksByIds, out Dictionary<string, IxneVia.Client.BL.BrowserPlaces.BrowserBookmarkFolder> i_BookmarkFoldersByIds)
        {
            i_BrowserBookmarksByIds = new Dictionary<string, IxneVia.Client.BL.BrowserPlaces.BrowserBookmark>();
            i_BrowserBookmarksByPlaceSignatures = new Dictionary<string, IxneVia.Client.BL.BrowserPlaces.BrowserBookmark>();
            i_BookmarkFoldersByIds = new Dictionary<string, BrowserBookmarkFolder>();

            // The index moves only when an item is kept, so after RemoveAt the next item, which
            // slid into position i, is checked next.
            for (int i = 0; i < BrowserBookmarksStructure.Count;)
            {
                BrowserBookmarkItem bookmarkItem = BrowserBookmarksStructure[i];
                bool isStaleBookmarkItem = !tryLoadBookmarkItem(i_BrowserPlacesBySignatures, ref i_BrowserBookmarksByPlaceSignatures, ref i_BrowserBookmarksByIds, ref i_BookmarkFoldersByIds, bookmarkItem, null);

                if(isStaleBookmarkItem)
                {
                    BrowserBookmarksStructure.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Walks one item and its subtree, rebuilding parent links from the tree position and
        /// filling the three maps; false means the item should be removed from its list.
        /// </summary>
        private static bool tryLoadBookmarkItem(Dictionary<string, BrowserPlace> i_BrowserPlacesBySignatures, ref Dictionary<string, IxneVia.Client.BL.BrowserPlaces.BrowserBookmark> i_BrowserBookmarksByPlaceSignatures, ref Dictionary<string, IxneVia.Client.BL.BrowserPlaces.BrowserBookmark> i_BrowserBookmarksByIds, ref Dictionary<string, IxneVia.Client.BL.BrowserPlaces.BrowserBookmarkFolder> i_BookmarkFoldersByIds, BrowserBookmarkItem i_BookmarkItem, BrowserBookmarkFolder i_ParentFolder)
        {
            i_BookmarkItem.ParentFolder = i_ParentFolder;

            IxneVia.Client.BL.BrowserPlaces.BrowserBookmark browserBookmark = i_BookmarkItem as IxneVia.Client.BL.BrowserPlaces.BrowserBookmark;
            if (browserBookmark != null)
            {
                // A bookmark whose place is missing from the loaded places is dropped from the
                // tree.
                if(!i_BrowserPlacesBySignatures.TryGetValue(browserBookmark.PlaceSignature, out BrowserPlace browserPlace))
                {
                    s_Logger.LogWarning("Invalid bookmark - No matching place found for bookmark signature", browserBookmark.PlaceSignature);
                    return false;
                }
                else
                {
                    browserBookmark.Place = browserPlace;
                }
                // Add throws on a duplicate bookmark id, which stops loading.
                i_BrowserBookmarksByIds.Add(browserBookmark.Id, browserBookmark);
                // The indexer means that if two bookmarks share a place, the last one loaded is
                // the one found by signature.
                i_BrowserBookmarksByPlaceSignatures[browserBookmark.PlaceSignature] = browserBookmark;
            }
            else
            {
                BrowserBookmarkFolder browserBookmarkFolder = i_BookmarkItem as BrowserBookmarkFolder;
                if (browserBookmarkFolder != null)
                {
                    // Add throws on a duplicate folder id.
                    i_BookmarkFoldersByIds.Add(browserBookmarkFolder.Id                    , browserBookmarkFolder);
                    // Folders with a predefined id are flagged on load, so the flag follows the id
                    // and not a stored value.
                    if (m_PredefinedFoldersTitlesByIds.ContainsKey(browserBookmarkFolder.Id))
                    {
                        browserBookmarkFolder.IsPredefined = true;
                    }

                    // Same in-place removal loop as loadBookmarks, one level down; stale children
                    // of nested folders are removed recursively.
                    for (int i = 0; i < browserBookmarkFolder.Children.Count;)
                    {
                        BrowserBookmarkItem child = browserBookmarkFolder.Children[i];
                        bool isStaleBookmarkItem = !tryLoadBookmarkItem(i_BrowserPlacesBySignatures, ref i_BrowserBookmarksByPlaceSignatures, ref i_BrowserBookmarksByIds, ref i_BookmarkFoldersByIds, child, browserBookmarkFolder);
                        
                        if(isStaleBookmarkItem)
                        {
                            browserBookmarkFolder.Children.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
                else
                {
                    // An item that is neither a bookmark nor a folder is dropped from the tree.
                    s_Logger.LogWarning("Unrecognized bookmark item type");
                    return false;
                }
            }

            return true;
        }

        private static Dictionary<string, BrowserHistory> loadHistory(Dictionary<string, BrowserPlace> i_BrowserPlacesBySignatures)
        {
            Dictionary<string, BrowserHistory> result = new Dictionary<string, BrowserHistory>();
            foreach (var historyItem in Framework.Settings.SettingsBL.StaticSettingsPageBrowserPlaces.BrowserHistory.Value)
            {
                // History entries whose place is missing are logged and left out, so they are not
                // saved again.
                if(!i_BrowserPlacesBySignatures.TryGetValue(historyItem.PlaceSignature, out BrowserPlace placeBySignature))
                {
                    s_Logger.LogWarning("No matching place for PlaceSignature on BrowserHistory", historyItem);
                    continue;
                }
                else
                {
                    historyItem.Place = placeBySignature;
                }
                // Add throws if two history entries share a signature.
                result.Add(historyItem.Place.Signature, historyItem);
            }

            return result;
        }

        private static Dictionary<string, BrowserPlace> loadPlaces()
        {
            Dictionary<string, BrowserPlace> result = new Dictionary<string, BrowserPlace>();
            foreach (var place in Framework.Settings.SettingsBL.StaticSettingsPageBrowserPlaces.BrowserPlaces.Value)
            {
                // Add throws if two stored places share a signature.
                result.Add(place.Signature, place);
            }

            return result;
        }

        /// <summary>
        /// Any failure, whether network, HTTP status or image decoding, gives null instead of an
        /// exception.
        /// </summary>
        private static async Task<Bitmap> fetchFaviconFromNetOrDefaultAsync(string i_Url)
        {
            try
            {
                using (var responseStream = (await WebRequest.Create(i_Url).GetResponseAsync()).GetResponseStream())
                {
                    if (responseStream == null)
                    {
                        return null;
                    }
                    // The Bitmap keeps reading from its stream, so it gets an in-memory copy that
                    // stays open after the response stream is closed.
                    MemoryStream memoryStream = new MemoryStream();
                    await responseStream.CopyToAsync(memoryStream);
                    memoryStream.Position = 0;
                    // Position must be reset after the copy, or the Bitmap would start reading at
                    // the end of the stream.
                    return new Bitmap(memoryStream);
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Blocking counterpart of fetchFaviconFromNetOrDefaultAsync; any failure gives false with
        /// a null bitmap.
        /// </summary>
        private static bool tryFetchFaviconFromNet(string i_Url, out Bitmap i_Favicon)
        {
            i_Favicon = null;

            try
            {
                using (var responseStream = WebRequest.Create(i_Url).GetResponse().GetResponseStream())
                {
                    if (responseStream == null)
                    {
                        return false;
                    }
                    MemoryStream memoryStream = new MemoryStream();
                    responseStream.CopyTo(memoryStream);
                    // Rewinds the copy so the Bitmap reads from its start.
                    memoryStream.Position = 0;
                    i_Favicon = new Bitmap(memoryStream);
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Returns a cached icon only if its file was written less than a day ago; a file written
        /// 30 hours ago is 1.25 days old and is ignored, so callers fetch again.
        /// </summary>
        private static bool tryFetchFaviconFromCache(string i_Url, out Bitmap i_Favicon)
        {
            i_Favicon = null;

            try
            {
                // If the cache folder can't be created, the cache counts as empty.
                ensureBrowserIconCacheFolderExists();
            }
            catch
            {
                return false;
            }

            string filePath = getIconPathByUrl(i_Url);
            if (File.Exists(filePath))
            {
                if ((DateTime.Now - File.GetLastWriteTime(filePath)).TotalDays < 1)
                {
                    //we have data
                    try
                    {
                        // The bytes are read fully into memory, so the cache file is not held open
                        // by the Bitmap and can later be overwritten or deleted.
                        MemoryStream stream = new MemoryStream(File.ReadAllBytes(filePath));
                        i_Favicon = new Bitmap(stream);
                        return true;
                    }
                    catch
                    {
                        // An unreadable file is logged and treated as a cache miss.
                        s_Logger.LogWarning("Icon loading from HD failed");
                    }
                }
            }

            return false;
        }

        private static Task UpdateFaviconCacheForFaviconUrlAsync(string i_FaviconUrl, Bitmap i_Favicon)
        {
            // The clone is made on the calling thread before the background task starts, so the
            // save works on its own copy and not on the caller's bitmap.
            Bitmap faviClone = i_Favicon.Clone(new RectangleF(0, 0, i_Favicon.Width, i_Favicon.Height), i_Favicon.PixelFormat);
            return Task.Run(() => UpdateFaviconCacheForFaviconUrl(i_FaviconUrl, faviClone));
        }

        /// <summary>
        /// Writes the icon as PNG to its cache path; any failure, including folder creation, is
        /// logged and not passed on.
        /// </summary>
        private static void UpdateFaviconCacheForFaviconUrl(string i_FaviconUrl, Bitmap i_Favicon)
        {
            try
            {
                ensureBrowserIconCacheFolderExists();
                string filePath = getIconPathByUrl(i_FaviconUrl);
                i_Favicon.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to save browser icon:" + i_FaviconUrl);
            }
        }

        /// <summary>
        /// The file name is the MD5 hash of the URL plus ".png", so one URL always maps to one
        /// file, which both the cache lookups and the unused-icon sweep rely on.
        /// </summary>
        private static string getIconPathByUrl(string i_Url)
        {
            const string extension = ".png";
            string imageName = HashAlgorithmHelper.ComputeMD5Hash(i_Url, false) + extension;
            return Path.Combine(SettingsManager.BrowserIconCacheFolder, imageName);
        }

        /// <summary>
        /// Logs and rethrows a failed folder creation; both callers catch it.
        /// </summary>
        private static void ensureBrowserIconCacheFolderExists()
        {
            if (!Directory.Exists(SettingsManager.BrowserIconCacheFolder))
            {
                try
                {
                    Directory.CreateDirectory(SettingsManager.BrowserIconCacheFolder);
                }
                catch (Exception ex)
                {
                    s_Logger.HandleCatch(ex, "Unable to create browser icon cache folder");
                    throw ex;
                }
            }
        }
    }
}
