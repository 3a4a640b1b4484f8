using System;
using System.Windows;

using IxneVia.Client.BL;
using IxneVia.Client.BL.BrowserPlaces;

namespace IxneVia.Client.Core.ViewModels.Browser
{
	/// <summary>
	/// Dialog view model that renames a bookmark folder and moves it under another parent folder.
	/// </summary>
	public class EditFolderViewModel : BookmarkItemModalViewModel
	{
		static readonly Type s_ThisType = typeof(EditFolderViewModel);

		#region Dependency Properties

		public static readonly DependencyProperty TargetFolderViewModelProperty =
				DependencyProperty.Register(
						"TargetFolderViewModel",
						typeof(BrowserBookmarkFolderViewModel),
						s_ThisType);

		public BrowserBookmarkFolderViewModel TargetFolderViewModel
		{
			get { return (BrowserBookmarkFolderViewModel)GetValue(EditFolderViewModel.TargetFolderViewModelProperty); }
			set { SetValue(EditFolderViewModel.TargetFolderViewModelProperty, value); }
		}

		#endregion // Dependency Properties

		#region Constructors & Destructors

		public EditFolderViewModel(BrowserBookmarksViewModel i_BrowserBookmarksViewModel) :
				base(i_BrowserBookmarksViewModel)
		{
		}

		#endregion // Constructors & Destructors

		public void SetParameters(
				BrowserBookmarkFolderViewModel i_TargetFolderViewModel)
		{
			TargetFolderViewModel = i_TargetFolderViewModel;
		}

		/// <summary>
		/// Root folders are refused here because they have no parent to preselect or move under.
		/// </summary>
		public override void Prepare()
		{
			BrowserBookmarkFolder browserBookmarkFolder =
					LoginSession.Instance.BrowserPlacesManager.GetBookmarkFolderById(TargetFolderViewModel.ModelId);

			if (browserBookmarkFolder.ParentFolder == null)
			{
				throw new ArgumentException("Can't edit root bookmark folders - must have a parent",
						"i_BrowserBookmarkFolder");
			}

			InputName = TargetFolderViewModel.Title;

			// Preselects the current parent so that confirming without a new choice keeps the
			// folder where it is.
			FolderTreeViewModel.SetSelectedFolderById(browserBookmarkFolder.ParentFolder.Id);

			base.Prepare();
		}

		/// <summary>
		/// The folder being edited cannot be chosen as its own new parent; with no target set,
		/// every folder is selectable.
		/// </summary>
		protected override bool GetIsFolderSelectable(string i_FolderId)
		{
			return (TargetFolderViewModel == null) ||
					(i_FolderId != TargetFolderViewModel.ModelId);
		}

		protected override void ConfirmExecuted()
		{
			// Rename runs before the move; both use the same folder id, so the move still finds
			// the folder after renaming.
			LoginSession.Instance.BrowserPlacesManager.RenameFolder(
					TargetFolderViewModel.ModelId,
					InputName);

			LoginSession.Instance.BrowserPlacesManager.MoveBookmarkFolder(
					TargetFolderViewModel.ModelId,
					FolderTreeViewModel.SelectedFolder.ModelId);

			base.ConfirmExecuted();
		}
	}
}
