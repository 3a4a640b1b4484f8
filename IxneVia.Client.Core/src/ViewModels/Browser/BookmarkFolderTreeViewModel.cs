/*
 * Keeps a tree of folder items that mirrors the bookmark folders and ties it to one selected
 * folder. refreshBookmarkFolderTree builds the top-level items from the manager's folders, and
 * each item builds its own descendants. Refresh then marks the selected folder's item. Setting
 * SelectedFolder directly, by id, or when the selected folder is being removed runs a callback
 * that marks the matching item and expands its ancestors. Items report their own selection back
 * through SetSelectedFolderById, and clearing the tree disposes each top-level item, which
 * disposes its subtree.
 */
using IxneVia.Client.BL;
using IxneVia.Client.BL.BrowserPlaces;
using IxneVia.Client.Core.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace IxneVia.Client.Core.ViewModels.Browser
{
    public class BookmarkFolderTreeViewModel : DependencyObject, IBookmarkFolderTreeViewModel
    {
        /// <summary>
        /// Source of folder view models; every lookup by id goes through its
        /// BookmarkItemViewModelsById.
        /// </summary>
        protected BrowserBookmarksViewModel m_BrowserBookmarksViewModel;
        /// <summary>
        /// Supplied by the owner and called once for each tree item at construction to set that
        /// item's IsSelectable.
        /// </summary>
        private Func<string, bool> m_GetIsFolderSelectable;

        #region dependency properties

        public static readonly DependencyProperty FolderTreeViewModelsProperty = DependencyProperty.Register(
            "FolderTreeViewModels",
            typeof(ObservableCollection<BrowserBookmarkFolderTreeItemViewModel>),
            typeof(BookmarkFolderTreeViewModel));

        public ObservableCollection<BrowserBookmarkFolderTreeItemViewModel> FolderTreeViewModels
        {
            get { return (ObservableCollection<BrowserBookmarkFolderTreeItemViewModel>)GetValue(FolderTreeViewModelsProperty); }
            set { SetValue(FolderTreeViewModelsProperty, value); }
        }

        public static readonly DependencyProperty SelectedFolderProperty = DependencyProperty.Register(
            "SelectedFolder", 
            typeof(BrowserBookmarkFolderViewModel), 
            typeof(BookmarkFolderTreeViewModel),
            new PropertyMetadata(SelectedFolderChangedCallback));

        public BrowserBookmarkFolderViewModel SelectedFolder
        {
            get { return (BrowserBookmarkFolderViewModel)GetValue(SelectedFolderProperty); }
            set { SetValue(SelectedFolderProperty, value); }
        }

        /// <summary>
        /// WPF runs this only when the value actually changes. So when an item reports a selection
        /// that already matches, no second pass happens. It marks the item, then expands every
        /// ancestor so the item is visible.
        /// </summary>
        private static void SelectedFolderChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BookmarkFolderTreeViewModel bookmarkFolderTreeViewModel = (BookmarkFolderTreeViewModel)d;
            bookmarkFolderTreeViewModel.refreshIsSelectedBySelectedFolder(bookmarkFolderTreeViewModel.FolderTreeViewModels);
            bookmarkFolderTreeViewModel.expandToShowFolder(bookmarkFolderTreeViewModel.SelectedFolder);
        }

        #endregion

        /// <summary>
        /// Subscribes to the session-wide manager's BookmarkFolderRemoving event; the tree stays
        /// empty until Refresh.
        /// </summary>
        public BookmarkFolderTreeViewModel (
            BrowserBookmarksViewModel i_BrowserBookmarksViewModel,
            Func<string, bool> i_GetIsFolderSelectable)
        {
            m_BrowserBookmarksViewModel = i_BrowserBookmarksViewModel;
            m_GetIsFolderSelectable = i_GetIsFolderSelectable;

            this.FolderTreeViewModels = new ObservableCollection<BrowserBookmarkFolderTreeItemViewModel>();

            LoginSession.Instance.BrowserPlacesManager.BookmarkFolderRemoving += BrowserPlacesManager_BookmarkFolderRemoving;
        }

        public bool GetIsFolderSelectable(string i_BookmarkFolderId)
        {
            return m_GetIsFolderSelectable(i_BookmarkFolderId);
        }

        /// <summary>
        /// Rebuilds first, because new items start unselected, then marks the selected folder's
        /// item. It reads SelectedFolder.ModelId, so a folder is expected to be selected
        /// beforehand.
        /// </summary>
        internal void Refresh()
        {
            refreshBookmarkFolderTree();
            refreshIsSelectedBySelectedFolder(this.FolderTreeViewModels);
        }

        /// <summary>
        /// When the selected folder is the one being removed, the selection moves to its parent's
        /// view model. The change callback then marks and expands the parent.
        /// </summary>
        private void BrowserPlacesManager_BookmarkFolderRemoving(object sender, BrowserBookmarkFolder e)
        {
            if (this.SelectedFolder != null &&
                this.SelectedFolder.ModelId == e.Id)
            {
                SelectedFolder = m_BrowserBookmarksViewModel
                                    .BookmarkItemViewModelsById[e.ParentFolder.Id] as BrowserBookmarkFolderViewModel;
            }
        }

        /// <summary>
        /// Depth-first search for the item whose ModelId equals the selected folder's. The break
        /// only ends the loop at the level of the match, so sibling subtrees higher up are still
        /// searched. Setting IsSelected makes the item report back with the same folder, which
        /// leaves SelectedFolder unchanged.
        /// </summary>
        private void refreshIsSelectedBySelectedFolder(IEnumerable<BrowserBookmarkFolderTreeItemViewModel> i_FolderTreeViewModels)
        {
            foreach (BrowserBookmarkFolderTreeItemViewModel viewModel in i_FolderTreeViewModels)
            {
                if (viewModel.BookmarkFolderViewModel.ModelId == this.SelectedFolder.ModelId)
                {
                    viewModel.IsSelected = true;
                    break;
                }
                else
                {
                    refreshIsSelectedBySelectedFolder(viewModel.Children);
                }
            }
        }

        private void expandToShowFolder(BrowserBookmarkFolderViewModel i_Folder)
        {
            expandToShowFolder(this.FolderTreeViewModels, i_Folder);
        }

        /// <summary>
        /// Returns true when the folder is in this list or beneath it, and expands each item on the
        /// way back up, but not the found item itself. Example: A contains B, which contains C;
        /// searching for C matches in B's children, so B is expanded, then A's call returns true
        /// and A is expanded. Items are matched by view model reference, not by id.
        /// </summary>
        private bool expandToShowFolder(IEnumerable<BrowserBookmarkFolderTreeItemViewModel> i_FolderTreeViewModels, BrowserBookmarkFolderViewModel i_Folder)
        {
            foreach (BrowserBookmarkFolderTreeItemViewModel viewModel in i_FolderTreeViewModels)
            {
                if (viewModel.BookmarkFolderViewModel == i_Folder)
                {
                    return true;
                }
                if (expandToShowFolder(viewModel.Children, i_Folder))
                {
                    viewModel.IsExpanded = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Disposes the old items before replacing them, so their CollectionChanged handlers come
        /// off the folder view models.
        /// </summary>
        protected void refreshBookmarkFolderTree()
        {
            clearFolderTreeViewModels();

            List<BrowserBookmarkItem> bookmarkItems = LoginSession.Instance.BrowserPlacesManager.GetAllBookmarkItems();

            foreach (BrowserBookmarkFolderTreeItemViewModel viewModel in generateFolderTreeViewModels(bookmarkItems))
            {
                this.FolderTreeViewModels.Add(viewModel);   
            }
        }

        /// <summary>
        /// Collects the ids of every expanded item in the whole subtree, children before their
        /// parent; the set drops repeats.
        /// </summary>
        private HashSet<string> generateHashSetFromCurrentlyExpandedFoldersIds(IEnumerable<BrowserBookmarkFolderTreeItemViewModel> i_FolderTreeViewModels)
        {
            HashSet<string> result = new HashSet<string>();
            foreach (BrowserBookmarkFolderTreeItemViewModel viewModel in i_FolderTreeViewModels)
            {
                foreach (string folderId in generateHashSetFromCurrentlyExpandedFoldersIds(viewModel.Children))
                {
                    result.Add(folderId);
                }
                if (viewModel.IsExpanded)
                {
                    result.Add(viewModel.BookmarkFolderViewModel.ModelId);
                }
            }
            return result;
        }

        private void clearFolderTreeViewModels()
        {
            foreach (BrowserBookmarkFolderTreeItemViewModel viewModel in this.FolderTreeViewModels)
            {
                viewModel.Dispose();
            }
            this.FolderTreeViewModels.Clear();
        }

        /// <summary>
        /// Keeps only folders from the list and skips plain bookmarks. Each folder's view model is
        /// looked up by id, and the item constructor builds that folder's descendants.
        /// </summary>
        private ObservableCollection<BrowserBookmarkFolderTreeItemViewModel> generateFolderTreeViewModels(IEnumerable<BrowserBookmarkItem> i_BookmarkItems)
        {
            ObservableCollection<BrowserBookmarkFolderTreeItemViewModel> result = new ObservableCollection<BrowserBookmarkFolderTreeItemViewModel>();
            foreach (BrowserBookmarkItem bookmarkItem in i_BookmarkItems)
            {
                BrowserBookmarkFolder folder = bookmarkItem as BrowserBookmarkFolder;
                if (folder != null)
                {
                    BrowserBookmarkFolderTreeItemViewModel viewModel = new BrowserBookmarkFolderTreeItemViewModel(m_BrowserBookmarksViewModel
                                                                                                        .BookmarkItemViewModelsById[folder.Id] as BrowserBookmarkFolderViewModel,
                                                                                                    this);
                    result.Add(viewModel);
                }
            }
            return result;
        }

        #region folder controls

        /// <summary>
        /// Creates a child named "New folder" under the selected folder, then looks up its view
        /// model by the new id. The manager must therefore have added it to
        /// BookmarkItemViewModelsById by the time CreateBookmarkFolder returns. Selecting it
        /// expands the former selection so the new folder shows.
        /// </summary>
        public void MakeNewFolder()
        {
            BrowserBookmarkFolder newFolder =  LoginSession.Instance.BrowserPlacesManager.CreateBookmarkFolder("New folder", SelectedFolder.ModelId);
            BrowserBookmarkFolderViewModel newFolderViewModel = (BrowserBookmarkFolderViewModel)m_BrowserBookmarksViewModel.BookmarkItemViewModelsById[newFolder.Id];
            SelectedFolder = newFolderViewModel;
        }

        #endregion

        #region external API

        internal void ExpandToShowSelectedFolder()
        {
            expandToShowFolder(this.SelectedFolder);
        }

        /// <summary>
        /// The id must belong to a folder: an unknown id makes the dictionary throw, and a
        /// non-folder item fails the cast.
        /// </summary>
        public void SetSelectedFolderById(string i_BookmarkFolderId)
        {
            this.SelectedFolder = (BrowserBookmarkFolderViewModel)m_BrowserBookmarksViewModel.BookmarkItemViewModelsById[i_BookmarkFolderId];
        }

        #endregion

        #region Deactivation

        /// <summary>
        /// Disposes and removes the items but leaves SelectedFolder as it is, so a later Refresh
        /// can mark it again.
        /// </summary>
        internal void Deactivate()
        {
            clearFolderTreeViewModels();
        }

        #endregion
    }
}
