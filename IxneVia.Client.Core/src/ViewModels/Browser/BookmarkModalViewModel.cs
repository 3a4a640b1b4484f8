using System;
using System.Windows;

using IxneVia.Client.BL.BrowserPlaces;

namespace IxneVia.Client.Core.ViewModels.Browser
{
	/// <summary>
	/// Base for bookmark dialogs that take an address; keeps the parsed address in step with the
	/// typed text.
	/// </summary>
	public abstract class BookmarkModalViewModel : BookmarkItemModalViewModel
	{
		static readonly Type s_ThisType = typeof(BookmarkModalViewModel);

		#region Dependency Properties

		/// <summary>
		/// Updates on every keystroke, so the address is checked and the invalid flag refreshed
		/// while the user types.
		/// </summary>
		public static readonly DependencyProperty InputUrlProperty =
				DependencyProperty.Register(
						"InputUrl",
						typeof(string),
						s_ThisType,
						new FrameworkPropertyMetadata(InputUrlChangedCallback)
						{
							DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
							BindsTwoWayByDefault = true,
						});

		public string InputUrl
		{
			get { return (string)GetValue(BookmarkModalViewModel.InputUrlProperty); }
			set { SetValue(BookmarkModalViewModel.InputUrlProperty, value); }
		}

		static void InputUrlChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BookmarkModalViewModel)d).onInputUrlChanged();
		}

		public static readonly DependencyProperty IsUrlInvalidProperty =
				DependencyProperty.Register(
						"IsUrlInvalid",
						typeof(bool),
						s_ThisType);

		public bool IsUrlInvalid
		{
			get { return (bool)GetValue(BookmarkModalViewModel.IsUrlInvalidProperty); }
			set { SetValue(BookmarkModalViewModel.IsUrlInvalidProperty, value); }
		}

		#endregion // Dependency Properties

		/// <summary>
		/// Holds the last successfully parsed address; null whenever the current text fails to
		/// parse.
		/// </summary>
		protected Uri m_InputUri = null;

		#region Constructors & Destructors

		public BookmarkModalViewModel(BrowserBookmarksViewModel i_BrowserBookmarksViewModel) :
				base(i_BrowserBookmarksViewModel)
		{
		}

		#endregion // Constructors & Destructors

		void onInputUrlChanged()
		{
			if (BrowserHelper.TryGetUriByText(InputUrl, out m_InputUri, true))
			{
				IsUrlInvalid = false;
			}
			else
			{
				// Cleared explicitly so a stale address from an earlier valid entry can never be
				// saved.
				m_InputUri = null;
				IsUrlInvalid = true;
			}
		}
	}
}
