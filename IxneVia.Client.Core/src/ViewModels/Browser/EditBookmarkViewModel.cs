using IxneVia.Client.BL;

namespace IxneVia.Client.Core.ViewModels.Browser
{
	public class EditBookmarkViewModel : BookmarkModalViewModel
	{
		private BrowserBookmarkViewModel m_TargetBookmarkViewModel = null;

		#region Constructors & Destructors

		public EditBookmarkViewModel(BrowserBookmarksViewModel i_BrowserBookmarksViewModel) :
				base(i_BrowserBookmarksViewModel)
		{
		}

		#endregion // Constructors & Destructors

		/// <summary>
		/// Setting the address here triggers parsing, so the confirm check reflects the loaded
		/// bookmark at once.
		/// </summary>
		public void SetParameters(
				BrowserBookmarkViewModel i_TargetBookmarkViewModel,
				BrowserBookmarkFolderViewModel i_ParentFolderViewModel)
		{
			m_TargetBookmarkViewModel = i_TargetBookmarkViewModel;
			InputUrl = BL.BrowserPlaces.BrowserHelper.GetCleanUrl(m_TargetBookmarkViewModel.FullUrl);
			InputName = m_TargetBookmarkViewModel.Title;

			FolderTreeViewModel.SelectedFolder = i_ParentFolderViewModel;
		}

		/// <summary>
		/// Confirm is only possible while the typed address parses.
		/// </summary>
		protected override bool ConfirmCanExecute()
		{
			return m_InputUri != null;
		}

		protected override void ConfirmExecuted()
		{
			LoginSession.Instance.BrowserPlacesManager.EditBookmark(
					m_TargetBookmarkViewModel.ModelId,
					FolderTreeViewModel.SelectedFolder.ModelId,
					m_InputUri,
					InputName);

			base.ConfirmExecuted();
		}
	}
}
