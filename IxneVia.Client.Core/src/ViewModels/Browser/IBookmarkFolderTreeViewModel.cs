/*
 * Contract for selecting a bookmark folder by id and for testing whether a folder can be selected.
 */
namespace IxneVia.Client.Core.ViewModels.Browser
{
    public interface IBookmarkFolderTreeViewModel
    {
        void SetSelectedFolderById(string i_BookmarkFolderId);
        bool GetIsFolderSelectable(string i_BookmarkFolderId);
    }
}
