using System.Windows;
using System.Windows.Input;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BrowserPlaces;
using IxneVia.Client.Core.Commands;

namespace IxneVia.Client.Core.ViewModels.Browser
{
    /// <summary>
    /// View model of the browser window: the user's bookmarks and the bookmark dialog shown over
    /// the page (ModalViewModel, null while none is open).
    /// </summary>
    public class WindowBrowserViewModel : BaseWindowViewModel
    {
        public static readonly DependencyProperty ModalViewModelProperty =
            DependencyProperty.Register("ModalViewModel", typeof(BookmarkItemModalViewModel), typeof(WindowBrowserViewModel));

        private BrowserBookmarksViewModel m_Bookmarks;

        public WindowBrowserViewModel() : base("WindowBrowser")
        {
            ShowEditFolderModalViewCommand = new RelayCommand(i_Folder =>
            {
                var modal = new EditFolderViewModel(Bookmarks);
                modal.SetParameters((BrowserBookmarkFolderViewModel)i_Folder);
                showModal(modal);
            });

            // A new folder is made under the given one and opened for renaming and moving.
            ShowAddNewFolderModalViewCommand = new RelayCommand(i_Parent =>
            {
                BrowserBookmarkFolder folder = LoginSession.Instance.BrowserPlacesManager.CreateBookmarkFolder(
                    BrowserPlacesManager.k_NewFolderDefaultTitle, ((BrowserBookmarkFolderViewModel)i_Parent).ModelId);
                ShowEditFolderModalViewCommand.Execute(Bookmarks.BookmarkItemViewModelsById[folder.Id]);
            });
        }

        public BrowserBookmarksViewModel Bookmarks => m_Bookmarks ?? (m_Bookmarks = new BrowserBookmarksViewModel());

        public BookmarkItemModalViewModel ModalViewModel
        {
            get { return (BookmarkItemModalViewModel)GetValue(ModalViewModelProperty); }
            set { SetValue(ModalViewModelProperty, value); }
        }

        public ICommand ShowEditFolderModalViewCommand { get; }

        public ICommand ShowAddNewFolderModalViewCommand { get; }

        public void ShowEditBookmarkModalView(BrowserBookmarkViewModel i_Bookmark)
        {
            BrowserBookmark bookmark = LoginSession.Instance.BrowserPlacesManager.GetBookmarkById(i_Bookmark.ModelId);
            var modal = new EditBookmarkViewModel(Bookmarks);
            modal.SetParameters(i_Bookmark, (BrowserBookmarkFolderViewModel)Bookmarks.BookmarkItemViewModelsById[bookmark.ParentFolder.Id]);
            showModal(modal);
        }

        private void showModal(BookmarkItemModalViewModel i_Modal)
        {
            i_Modal.Prepare();
            i_Modal.Closed += (s, e) =>
            {
                if (ModalViewModel == i_Modal)
                {
                    ModalViewModel = null;
                }
            };
            ModalViewModel = i_Modal;
        }
    }
}
