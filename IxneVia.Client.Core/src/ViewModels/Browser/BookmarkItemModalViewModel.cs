using System;
using System.Windows;
using System.Windows.Input;
using IxneVia.Client.Core.Commands;

namespace IxneVia.Client.Core.ViewModels.Browser
{
    /// <summary>
    /// Base of the bookmark dialogs shown over the browser: a name, a folder picked in a folder
    /// tree, and Confirm/Cancel commands. Either command ends the dialog (Closed).
    /// </summary>
    public abstract class BookmarkItemModalViewModel : DependencyObject
    {
        static readonly Type s_ThisType = typeof(BookmarkItemModalViewModel);

        public static readonly DependencyProperty InputNameProperty =
                DependencyProperty.Register(
                        "InputName",
                        typeof(string),
                        s_ThisType,
                        new FrameworkPropertyMetadata
                        {
                            DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                            BindsTwoWayByDefault = true,
                        });

        public string InputName
        {
            get { return (string)GetValue(InputNameProperty); }
            set { SetValue(InputNameProperty, value); }
        }

        public BookmarkItemModalViewModel(BrowserBookmarksViewModel i_BrowserBookmarksViewModel)
        {
            FolderTreeViewModel = new BookmarkFolderTreeViewModel(i_BrowserBookmarksViewModel, GetIsFolderSelectable);
            ConfirmCommand = new RelayCommand(ConfirmExecuted, ConfirmCanExecute);
            CancelCommand = new RelayCommand(close);
        }

        public BookmarkFolderTreeViewModel FolderTreeViewModel { get; }

        public ICommand ConfirmCommand { get; }

        public ICommand CancelCommand { get; }

        public event EventHandler Closed;

        /// <summary>
        /// Builds the folder tree before the dialog shows; subclasses select the folder first.
        /// </summary>
        public virtual void Prepare()
        {
            FolderTreeViewModel.Refresh();
            if (FolderTreeViewModel.SelectedFolder != null)
            {
                FolderTreeViewModel.ExpandToShowSelectedFolder();
            }
        }

        protected virtual bool GetIsFolderSelectable(string i_FolderId)
        {
            return true;
        }

        protected virtual bool ConfirmCanExecute()
        {
            return true;
        }

        protected virtual void ConfirmExecuted()
        {
            close();
        }

        private void close()
        {
            FolderTreeViewModel.Deactivate();
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
