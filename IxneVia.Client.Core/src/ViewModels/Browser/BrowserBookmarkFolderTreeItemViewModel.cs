/*
 * Builds one node of the folder tree for a folder view model and keeps the node's children in step
 * with that folder's Children collection. The constructor copies the title, asks the owning tree
 * whether the folder is selectable, and recursively builds a node for every child folder, so
 * creating a top node builds its whole subtree. Later Add, Remove and Reset notifications update
 * the node's Children, ignoring plain bookmarks. Selection is passed up to the owning tree, title
 * edits go down to the folder view model, and Dispose unhooks the subtree's handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;

using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Browser;
using IxneVia.Client.BL.BrowserPlaces;
using System.Windows.Controls.Primitives;


namespace IxneVia.Client.Core.ViewModels.Browser
{
    public class BrowserBookmarkFolderTreeItemViewModel : DependencyObject, IDisposable
    {
        private ICommand m_RenameCommand;
        /// <summary>
        /// Stays false while the constructor assigns Title, so that first assignment is not taken
        /// as a user edit and no rename is sent.
        /// </summary>
        private bool m_WasInitialized = false;
        /// <summary>
        /// Maps each child folder view model to the node built for it, so a Remove notification can
        /// find the node to drop. DependencyObject keys compare by reference.
        /// </summary>
        Dictionary<BrowserBookmarkItemViewModel, BrowserBookmarkFolderTreeItemViewModel> m_ViewModelsToChildrenDictionary;

        /// <summary>
        /// The owning tree; every node of a subtree gets the same one, passed down through
        /// GenerateFolderTreeItemViewModel.
        /// </summary>
        private IBookmarkFolderTreeViewModel m_AncestorTreeViewModel;

        public ObservableCollection<BrowserBookmarkFolderTreeItemViewModel> Children { get; private set; }

        public BrowserBookmarkFolderViewModel BookmarkFolderViewModel { get; private set; }

        private static readonly Type s_ThisType = typeof(BrowserBookmarkFolderTreeItemViewModel);

        #region dependency properties

        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), s_ThisType);

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }


        public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.Register("IsSelectable", typeof(bool), s_ThisType);

        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }


        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), s_ThisType,
            new PropertyMetadata(IsSelectedChangedCallback));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Acts only when the value becomes true; deselection is not reported.
        /// </summary>
        static private void IsSelectedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ((BrowserBookmarkFolderTreeItemViewModel)d).onSelected();
            }
        }

        /// <summary>
        /// Hands the id to the owning tree, whose change callback then marks this node and expands
        /// its ancestors. IsSelected is already true here, so marking it again raises nothing.
        /// </summary>
        private void onSelected()
        {
            m_AncestorTreeViewModel.SetSelectedFolderById(this.BookmarkFolderViewModel.ModelId);
        }


        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), s_ThisType,
            new PropertyMetadata(TitleChangedCallback));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Edits made after construction go to onTitleEdited; the constructor's own assignment is
        /// skipped by the flag.
        /// </summary>
        static private void TitleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BrowserBookmarkFolderTreeItemViewModel itemViewModel = (BrowserBookmarkFolderTreeItemViewModel)d;

            if (itemViewModel.m_WasInitialized)
            {
                itemViewModel.onTitleEdited();
            }
        }


        public static readonly DependencyProperty IsRenamingProperty =
            DependencyProperty.Register("IsRenaming", typeof(bool), s_ThisType);

        public bool IsRenaming
        {
            get { return (bool)GetValue(IsRenamingProperty); }
            set { SetValue(IsRenamingProperty, value); }
        }


        public static readonly DependencyProperty ShouldStartEditingProperty =
            DependencyProperty.Register("ShouldStartEditing", typeof(bool), s_ThisType);

        public bool ShouldStartEditing
        {
            get { return (bool)GetValue(ShouldStartEditingProperty); }
            set { SetValue(ShouldStartEditingProperty, value); }
        }

        #endregion
        #region commands

        public ICommand RenameCommand
        {
            get
            {
                if (m_RenameCommand == null)
                {
                    m_RenameCommand = new RelayCommand(RenameExecuted, RenameCanExecute);
                }

                return m_RenameCommand;
            }
        }

        protected virtual bool RenameCanExecute()
        {
            return IsEditingEnabled;
        }

        /// <summary>
        /// Sets the flag to false, true, then false, so a bound view sees a rise to true on every
        /// run, even right after a previous one. The flag rests at false afterwards.
        /// </summary>
        protected virtual void RenameExecuted()
        {
            this.ShouldStartEditing = false;
            this.ShouldStartEditing = true;
            this.ShouldStartEditing = false;
        }

        #endregion

        /// <summary>
        /// Predefined folders are not editable, so this gates both the rename command and title
        /// edits.
        /// </summary>
        public bool IsEditingEnabled
        {
            get { return this.BookmarkFolderViewModel.IsEditable; }
        }

        /// <summary>
        /// Order matters: Title is set before m_WasInitialized turns true, and the children are
        /// built recursively before the constructor finishes.
        /// </summary>
        public BrowserBookmarkFolderTreeItemViewModel(BrowserBookmarkFolderViewModel i_BookmarkFolderViewModel,
                                                    IBookmarkFolderTreeViewModel i_AncestorTreeViewModel)
        {
            this.BookmarkFolderViewModel = i_BookmarkFolderViewModel;
            m_AncestorTreeViewModel = i_AncestorTreeViewModel;
            this.Title = this.BookmarkFolderViewModel.Title;
            this.IsSelectable = i_AncestorTreeViewModel.GetIsFolderSelectable(this.BookmarkFolderViewModel.ModelId);
            
            initChildren();

            m_WasInitialized = true;
        }

        /// <summary>
        /// The handler is attached after the first build, so the initial children come only from
        /// refreshAll.
        /// </summary>
        private void initChildren()
        {
            m_ViewModelsToChildrenDictionary = new Dictionary<BrowserBookmarkItemViewModel, BrowserBookmarkFolderTreeItemViewModel>();
            this.Children = new ObservableCollection<BrowserBookmarkFolderTreeItemViewModel>();

            refreshAll();


            this.BookmarkFolderViewModel.Children.CollectionChanged += Children_CollectionChanged;
        }

        private void refreshAll()
        {
            m_ViewModelsToChildrenDictionary = generateViewModelsToChildrenDictionary();
            refreshChildrenByDictionary(m_ViewModelsToChildrenDictionary);

        }

        /// <summary>
        /// Add appends new folder nodes at the end whatever the notified index. Remove drops the
        /// node found through the dictionary, and Reset rebuilds the list. Replace and Move leave
        /// the nodes as they are. Non-folder items are skipped in every case.
        /// </summary>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    refreshAll();
                    break;

                case NotifyCollectionChangedAction.Add:
                    foreach (BrowserBookmarkItemViewModel model in e.NewItems)
                    {
                        BrowserBookmarkFolderViewModel newChildModelViewModel = model as BrowserBookmarkFolderViewModel;
                        if (newChildModelViewModel != null)
                        {
                            m_ViewModelsToChildrenDictionary.Add(newChildModelViewModel, GenerateFolderTreeItemViewModel(newChildModelViewModel));
                            this.Children.Add(m_ViewModelsToChildrenDictionary[newChildModelViewModel]);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (BrowserBookmarkItemViewModel model in e.OldItems)
                    {
                        BrowserBookmarkFolderViewModel notifyingModelViewModel = model as BrowserBookmarkFolderViewModel;
                        if (notifyingModelViewModel != null)
                        {
                            this.Children.Remove(m_ViewModelsToChildrenDictionary[notifyingModelViewModel]);
                            m_ViewModelsToChildrenDictionary.Remove(notifyingModelViewModel);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a fresh node for each child folder in the folder's order; plain bookmarks get no
        /// node.
        /// </summary>
        private Dictionary<BrowserBookmarkItemViewModel, BrowserBookmarkFolderTreeItemViewModel> generateViewModelsToChildrenDictionary()
        {
            Dictionary<BrowserBookmarkItemViewModel, BrowserBookmarkFolderTreeItemViewModel> result = 
                       new Dictionary<BrowserBookmarkItemViewModel, BrowserBookmarkFolderTreeItemViewModel>();

            foreach (BrowserBookmarkItemViewModel childModelViewModel in this.BookmarkFolderViewModel.Children)
            {
                BrowserBookmarkFolderViewModel childFolderModel = childModelViewModel as BrowserBookmarkFolderViewModel;
                if (childFolderModel != null)
                {
                    BrowserBookmarkFolderTreeItemViewModel newTreeItemViewModel = GenerateFolderTreeItemViewModel(childFolderModel);
                    if (newTreeItemViewModel != null)
                    {
                        result.Add(childModelViewModel, newTreeItemViewModel);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Clears and refills the same collection rather than replacing it, so bindings to Children
        /// stay attached.
        /// </summary>
        private void refreshChildrenByDictionary(Dictionary<BrowserBookmarkItemViewModel, BrowserBookmarkFolderTreeItemViewModel> i_Dictionary)
        {
            this.Children.Clear();
            foreach (BrowserBookmarkFolderTreeItemViewModel child in i_Dictionary.Values)
            {
                this.Children.Add(child);
            }
        }

        private BrowserBookmarkFolderTreeItemViewModel GenerateFolderTreeItemViewModel(BrowserBookmarkFolderViewModel bookmarkFolderViewModel)
        {
            return new BrowserBookmarkFolderTreeItemViewModel(bookmarkFolderViewModel, m_AncestorTreeViewModel);
        }

        /// <summary>
        /// Editable folders get the new title through Rename. For predefined ones the title snaps
        /// back to the folder's; that assignment re-enters here, and setting the now-equal value
        /// again raises no further change.
        /// </summary>
        private void onTitleEdited()
        {
            if (IsEditingEnabled) { 
                this.BookmarkFolderViewModel.Rename(this.Title);
            }
            else
            {
                this.Title = this.BookmarkFolderViewModel.Title;
            }
        }

        /// <summary>
        /// Unhooks this node's handler, then disposes each child node, so the whole subtree stops
        /// listening.
        /// </summary>
        public void Dispose()
        {
            this.BookmarkFolderViewModel.Children.CollectionChanged -= Children_CollectionChanged;

            foreach (BrowserBookmarkFolderTreeItemViewModel childViewModel in this.Children)
            {
                childViewModel.Dispose();
            }
        }
    }
}
