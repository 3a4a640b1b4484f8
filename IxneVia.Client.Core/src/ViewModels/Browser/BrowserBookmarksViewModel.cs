using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BrowserPlaces;

namespace IxneVia.Client.Core.ViewModels.Browser
{
    /// <summary>
    /// The view models of the user's bookmarks and bookmark folders, one per model item, kept in
    /// step with the browser places manager: an item added, removed or moved there is added to,
    /// removed from or moved between its folders' Children here before the manager's call returns.
    /// </summary>
    public class BrowserBookmarksViewModel : IDisposable
    {
        private readonly BrowserPlacesManager m_Manager;

        public BrowserBookmarksViewModel()
        {
            m_Manager = LoginSession.Instance.BrowserPlacesManager;
            BookmarkItemViewModelsById = new Dictionary<string, BrowserBookmarkItemViewModel>();
            RootItems = new ObservableCollection<BrowserBookmarkItemViewModel>(m_Manager.GetAllBookmarkItems().Select(create));

            m_Manager.BookmarkAdded += onItemAdded;
            m_Manager.BookmarkFolderAdded += onItemAdded;
            m_Manager.BookmarkRemoving += onItemRemoving;
            m_Manager.BookmarkFolderRemoving += onItemRemoving;
            m_Manager.BookmarkItemMoved += onItemMoved;
        }

        /// <summary>
        /// Every bookmark and folder view model, by the id of its model.
        /// </summary>
        public Dictionary<string, BrowserBookmarkItemViewModel> BookmarkItemViewModelsById { get; }

        /// <summary>
        /// The top-level items (the predefined folders).
        /// </summary>
        public ObservableCollection<BrowserBookmarkItemViewModel> RootItems { get; }

        /// <summary>
        /// The folder shown as the browser's bookmarks bar.
        /// </summary>
        public BrowserBookmarkFolderViewModel BookmarksBar =>
            BookmarkItemViewModelsById.TryGetValue(m_Manager.GetBookmarksBarPredefinedFolder()?.Id ?? string.Empty, out var bar) ? bar as BrowserBookmarkFolderViewModel : null;

        private BrowserBookmarkItemViewModel create(BrowserBookmarkItem i_Item)
        {
            BrowserBookmarkItemViewModel viewModel;
            if (i_Item is BrowserBookmarkFolder folder)
            {
                viewModel = new BrowserBookmarkFolderViewModel(folder, folder.Children.Select(create).ToList());
            }
            else
            {
                viewModel = new BrowserBookmarkViewModel((BrowserBookmark)i_Item);
            }

            BookmarkItemViewModelsById[i_Item.Id] = viewModel;
            return viewModel;
        }

        private ObservableCollection<BrowserBookmarkItemViewModel> siblingsOf(BrowserBookmarkFolder i_Parent)
        {
            if (i_Parent == null)
            {
                return RootItems;
            }

            return BookmarkItemViewModelsById.TryGetValue(i_Parent.Id, out var parent) ? (parent as BrowserBookmarkFolderViewModel)?.Children : null;
        }

        private void onItemAdded(object sender, BrowserBookmarkItem i_Item)
        {
            siblingsOf(i_Item.ParentFolder)?.Add(create(i_Item));
        }

        /// <summary>
        /// A folder's contents are removed (and reported) before the folder itself.
        /// </summary>
        private void onItemRemoving(object sender, BrowserBookmarkItem i_Item)
        {
            if (BookmarkItemViewModelsById.TryGetValue(i_Item.Id, out var viewModel))
            {
                siblingsOf(i_Item.ParentFolder)?.Remove(viewModel);
                BookmarkItemViewModelsById.Remove(i_Item.Id);
                viewModel.Dispose();
            }
        }

        private void onItemMoved(object sender, BookmarkItemMovedEventArgs e)
        {
            if (BookmarkItemViewModelsById.TryGetValue(e.Item.Id, out var viewModel))
            {
                siblingsOf(e.OriginFolder)?.Remove(viewModel);
                siblingsOf(e.TargetFolder)?.Add(viewModel);
            }
        }

        public void Dispose()
        {
            m_Manager.BookmarkAdded -= onItemAdded;
            m_Manager.BookmarkFolderAdded -= onItemAdded;
            m_Manager.BookmarkRemoving -= onItemRemoving;
            m_Manager.BookmarkFolderRemoving -= onItemRemoving;
            m_Manager.BookmarkItemMoved -= onItemMoved;

            foreach (BrowserBookmarkItemViewModel viewModel in BookmarkItemViewModelsById.Values)
            {
                viewModel.Dispose();
            }
            BookmarkItemViewModelsById.Clear();
        }
    }
}
